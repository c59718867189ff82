/*
 * Shows a landing hint on the first of every four calls, unless the fuel bar tutorial is showing.
 * While the hint is up, the fuel bar is forced hidden and Game's FadeTime runs around it.
 */
using UnityEngine;
using System.Collections;

public class TutorialLandingView : GuiView {

  public GuiButton Close;

  protected override void Start() {
    base.Start();

    if (Close != null) {
      Close.Click = HideAnimated;
    }
  }

  private int useCount;

  public void DoTutorial() {
    if (Gui.Views.TutorialFuelBar.Visible) {
      return;
    }
    useCount++;
    // Counts 1, 5, 9 and so on pass this check. Calls blocked by the fuel bar view are not
    // counted.
    if (useCount % 4 != 1) {
      return;
    }
    StartCoroutine(DoTutorialCoroutine());
  }

  private IEnumerator DoTutorialCoroutine() {
    ShowAnimated();
    Gui.Instance.UpdateFocus(Close);

    Gui.Views.FuelBar.ForceHide = true;
   
    // Stepped to completion inside this coroutine before the wait, then run again with all 1.0
    // arguments afterward.
    var coroutine = Game.Instance.FadeTime(0.09f, 0.2f, 0.3f);
    while (coroutine.MoveNext()) {
      yield return null;
    }

    while (Visible && Game.Instance.CurrentLander.IsDead) {
      yield return null;
    }

    coroutine = Game.Instance.FadeTime(1.0f, 1.0f, 1.0f);
    while (coroutine.MoveNext()) {
      yield return null;
    }

    float startTime = Time.realtimeSinceStartup;
    // Gives the lander up to 0.2 seconds of real time to leave the platform before hiding.
    while (Game.Instance.OnPlatform &&
        Time.realtimeSinceStartup - startTime < 0.2f) {
      yield return null;
    }

    if (Visible) {
      HideAnimated();
      if (Gui.Instance.FocusView == Close) {
        Gui.Instance.UpdateFocus(null);
      }
    }

    Gui.Views.FuelBar.ForceHide = false;

  }
}
