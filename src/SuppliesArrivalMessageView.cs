/*
 * Shows the view, plays Intro, then switches to the Loop animation.
 */
using UnityEngine;

public class SuppliesArrivalMessageView : GuiView {

  public GuiTrack Track;

  public override void ShowAnimated() {
    Show();

    Play("Intro", () => {
      Play("Loop");
    });
  }
}
