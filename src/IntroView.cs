/*
 * Shows the localized Mars title, repeated once more per Loop and joined by colons (for example,
 * Loop 2 gives three copies). The view hides itself once the player leaves the platform or it
 * starts hiding. On Loop 0 only, the "Tap" hint plays after WaitForTap seconds.
 */
using UnityEngine;
using System.Collections;

public class IntroView : GuiView
{
    public TMPro.TextMeshPro Title;
    public TMPro.TextMeshPro Tap;

    public float WaitForTap = 4.0f;

    protected override void     Start ()
    {
        base.Start();
        Tap.text = I2.Loc.ScriptLocalization.Tap.Replace ("<sprite=0>",string.Empty);
    }

    public override void ShowAnimated ()
    {
        Title.text = I2.Loc.ScriptLocalization.Mars;
        for (int i = 0; i < SaveGame.Instance.Loop; i++)
            Title.text += ":" + I2.Loc.ScriptLocalization.Mars;
        base.ShowAnimated ();
        StartCoroutine(TapAndHide());
    }

    IEnumerator TapAndHide ()
    {
        float startTime = Time.time;
        yield return null;
        while (Game.Instance.OnPlatform && Visible && !Hiding) {
            if (Time.time - startTime > WaitForTap && SaveGame.Instance.Loop == 0 && !IsPlayingSequence ("Tap")) {
                Play ("Tap");
            }
            yield return null;
        }
        HideAnimated ();
    }
}
