/*
 * Displays the per-ad coin amount and, when shown, plays its intro before moving focus to the
 * watch button, so focus lands only after the animation.
 */
using UnityEngine;

public class AdRewardView : GuiView
{
    public GuiTrack Track;
    public GuiButton WatchButton;
    public GuiButton DismissButton;
    public TMPro.TextMeshPro AmountText;

    protected override void Start()
    {
        base.Start();
        AmountText.text = AmountText.sceneText.Replace("{C}", GameVars.CoinsPerAd.ToString());
    }

    public override void ShowAnimated()
    {
        Show();
        Play("Intro", () =>
        {
            Gui.Instance.UpdateFocus(WatchButton);
        });
    }
}
