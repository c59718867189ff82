/*
 * Waits for the supply box view to close, then shows this view with the credit and combo counters.
 */
using UnityEngine;
using System.Collections;

public class TutorialTicketView : GuiView {

  public void DoTutorial() {
    StartCoroutine(DoTutorialCoroutine());
  }

  private IEnumerator DoTutorialCoroutine() {
    while (Gui.Views.SupplyBoxGet.Visible) {
      yield return null;
    }

    ShowAnimated();

    if (!Gui.Views.CreditCounter.Visible) {
      Gui.Views.CreditCounter.ShowAnimated();
    }
    if (!Gui.Views.ComboCounter.Visible) {
      Gui.Views.ComboCounter.ShowAnimated();
    }

    // On the first launch, touch is limited to the credit counter button until it goes inactive or
    // the launch menu opens.
    if (SaveGame.Instance.Launches == 0 && !Gui.AppleTV) {
      Gui.Instance.OnlyTouchView = Gui.Views.CreditCounter.Button;
      while (Gui.Views.CreditCounter.Button.gameObject.activeInHierarchy && !Gui.Views.LaunchMenu.Visible) {
        yield return null;
      }
      Gui.Instance.OnlyTouchView = null;
    } else {
      float startTime = Time.time;
      // Otherwise it waits at least 5 seconds, or while on the platform, until the button goes
      // inactive, the on-route message shows, or the launch menu opens.
      while ((Game.Instance.OnPlatform || Time.time - startTime < 5) &&
          Gui.Views.CreditCounter.Button.gameObject.activeInHierarchy &&
          !Gui.Views.OnRouteMessage.Visible &&
          !Gui.Views.LaunchMenu.Visible) {
        yield return null;
      }
    }

    HideAnimated();
  }
}
