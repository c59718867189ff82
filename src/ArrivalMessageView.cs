/*
 * Shows the arrival message with the saved arrival platform filled in, plays the intro and then
 * the loop, and restarts the info intro. The dismiss button, or a three-second timer when
 * Gui.AppleTV is set, plays the info outro.
 */
using UnityEngine;
using System.Collections;

public class ArrivalMessageView : GuiView
{
    public TMPro.TextMeshPro MessageText;
    public GuiButton DismissButton;

    protected override void Start()
    {
        base.Start();
        DismissButton.Click = Dismiss;
    }

    public override void ShowAnimated()
    {
        MessageText.text = MessageText.sceneText.Replace("{Platform}", SaveGame.Instance.ArrivalPlatform.ToString());
        base.Show();
        Play("Intro", () =>
        {
            Play("Loop");
        });

        // Stopping both info sequences first lets the intro restart even if one of them is still
        // playing.
        StopSingle("InfoOutro");
        StopSingle("InfoIntro");
        PlaySingle("InfoIntro");

        if(Gui.AppleTV)
        {
            StartCoroutine(DismissIn(3));
        }
    }

    IEnumerator DismissIn(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Dismiss();
    }
    
    void Dismiss()
    {
        StopSingle("InfoIntro");
        PlaySingle("InfoOutro");
    }
}
