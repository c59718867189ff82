/*
 * Shows the player's coin total, and when tapped on a platform opens either the launch menu or the
 * on-route message. Update rewrites the number whenever the saved coin count changes, unless
 * AnimateCount is running, and plays "TapLoop" while a ticket or arrive-now is available. Count
 * plays an intro first if the view is hidden and then calls itself again, after which it plays
 * "Count" and, for a positive count, rolls the shown number up over half a second.
 */
using UnityEngine;
using System.Collections;

public class CreditCounterView : GuiView
{
    public TMPro.TextMeshPro CreditText;
    public GuiButton     Button;

    protected override void     Start ()
    {
        base.Start();
        // Taps off the platform are ignored. A tap is also ignored when neither a ticket nor a
        // route applies.
        Button.Click = () => {
            if (!Game.Instance.OnPlatform)
                return;
            if (SaveGame.Instance.TicketAvailable)
                Gui.Views.LaunchMenu.ShowAnimated();
            else if (SaveGame.Instance.OnRoute)
                Gui.Views.OnRouteMessage.ShowAnimated ();

        };
    }
    protected override void     Update ()
    {
        base.Update ();
        // lastCredits starts at -1, so the first Update always writes the text. The animating
        // check keeps Update from overwriting the rolling number.
        if (lastCredits != SaveGame.Instance.Coins && !animating) {
            lastCredits = SaveGame.Instance.Coins;
            CreditText.text = CreditText.sceneText.Replace ("{C}", lastCredits.ToString ());
        }
        bool    tap = (SaveGame.Instance.TicketAvailable || SaveGame.Instance.ArriveNowAvailable);
        if (!IsPlayingSingle ("TapLoop") && tap) {
            PlaySingle ("TapLoop");
        } else if (IsPlayingSingle ("TapLoop") && !tap) {
            StopSingle ("TapLoop");
        }
    }

    private bool animating;
    private int lastCredits = -1;
    public void Count (int count = 0)
    {
        if (!Visible) {
            Show ();
            // The callback runs after the intro, when Visible is true, so the recursive call takes
            // the else branch with the same count.
            Play ("Intro", () => {
                Count(count);
            });
        } else {
            Play ("Count");
            if (count > 0)
                StartCoroutine (AnimateCount (count));
        }
    }

    IEnumerator AnimateCount (int count)
    {
        animating = true;
        float startTime = Time.time;
        float   length = 0.5f;
        while (Time.time - startTime < length) {
            float   t = (Time.time - startTime) / length;
            // The count rolls from the total before the gain up to the current total. For example,
            // with count 50 and 200 coins, t = 0.5 gives Lerp(150, 200) = 175.
            int     coins = Mathf.RoundToInt (Mathf.Lerp (SaveGame.Instance.Coins - count, SaveGame.Instance.Coins, t));
            if (coins != lastCredits) {
                lastCredits = coins;
                CreditText.text = CreditText.sceneText.Replace ("{C}", lastCredits.ToString ());
            }
            yield return null;
        }
        // If the last frame stops short of the total, the next Update writes the exact total,
        // because lastCredits still differs from Coins.
        animating = false;
    }
}
