/*
 * Sets the prompt label to the localized click wording when Gui.AppleTV is true, and to the tap
 * wording otherwise.
 */
using UnityEngine;

public class ArrivalHUDView : GuiView
{
    public GuiButton Button;
    public GuiTrack Track;
    public TMPro.TextMeshPro TapText;

    protected override void Start()
    {
        base.Start();
        if (Gui.AppleTV)
        {
            TapText.text = I2.Loc.ScriptLocalization.Click;
        }
        else
        {
            TapText.text = I2.Loc.ScriptLocalization.Tap;
        }
    }

}
