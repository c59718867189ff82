/*
 * Fills the scene text's {Text} placeholder with one of three localized messages and plays the
 * view's show animation; the platform message also puts the saved lander platform count into {N}.
 */
using UnityEngine;

public class AchievementMessage : GuiView
{
    public TMPro.TextMeshPro Text;

    public void ShowSkipOver()
    {
        Text.text = Text.sceneText.Replace("{Text}", I2.Loc.ScriptLocalization.SkipOver);
        ShowAnimated();
    }

    public void ShowThankYou()
    {
        Text.text = Text.sceneText.Replace("{Text}", I2.Loc.ScriptLocalization.ThankYou);
        ShowAnimated();
    }

    public void ShowPlatforms()
    {
        Text.text = Text.sceneText.Replace("{Text}", I2.Loc.ScriptLocalization.PlatformCount.Replace("{N}", SaveGame.Instance.LanderPlatform.ToString()));
        ShowAnimated();
    }
}
