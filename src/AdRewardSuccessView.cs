/*
 * Shows how many coins an ad reward grants. Dismissing the view credits those coins to the save,
 * saves it, animates the credit counter and then hides the view.
 */
using UnityEngine;

public class AdRewardSuccessView : GuiView
{
    public GuiButton DismissButton;
    public TMPro.TextMeshPro Text;

    protected override void Start()
    {
        base.Start();
        Text.text = Text.sceneText.Replace("{C}", GameVars.CoinsPerAd.ToString());
        DismissButton.Click = () =>
        {
            SaveGame.Instance.Coins += GameVars.CoinsPerAd;
            SaveGame.Instance.Save();
            Gui.Views.CreditCounter.Count(GameVars.CoinsPerAd);
            HideAnimated();
        };

    }

    public override void ShowAnimated()
    {
        base.ShowAnimated();
        Gui.Instance.UpdateFocus(DismissButton);
    }
}
