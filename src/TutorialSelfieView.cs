/*
 * Clicking Dismiss hides the view, and showing it moves focus to that button.
 */
using UnityEngine;

public class TutorialSelfieView : GuiView {

  public GuiTrack Track;

  public GuiButton Dismiss;

  protected override void Start() {
    base.Start();
    Dismiss.Click = HideAnimated;
  }

  public override void ShowAnimated() {
    base.ShowAnimated();
    Gui.Instance.UpdateFocus(Dismiss);
  }
}
