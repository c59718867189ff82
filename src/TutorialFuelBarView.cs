/*
 * Shows the fuel bar hint, then hides it once the lander has left the platform with some fuel and
 * the view's animation has stopped.
 */
using UnityEngine;
using System.Collections;

public class TutorialFuelBarView : GuiView {

  public GuiButton Close;

  protected override void Start() {
    base.Start();

    if (Close != null) {
      Close.Click = HideAnimated;
    }
  }

  public void DoTutorial() {
    StartCoroutine(DoTutorialCoroutine());
  }

  private IEnumerator DoTutorialCoroutine() {
    ShowAnimated();
    Gui.Instance.UpdateFocus(Close);

    // Fuel compares exactly to 0, so any remaining fuel counts.
    while (Game.Instance.OnPlatform ||
        Game.Instance.CurrentLander.Fuel == 0 || IsPlaying) {
      yield return null;
    }

    if (Gui.Instance.FocusView == Close) {
      Gui.Instance.UpdateFocus(null);
    }

    if (Visible && !Hiding) {
      HideAnimated();
    }
  }
}
