/*
 * Shows the in-flight screen: a countdown to LaunchArrivalTime, a ship marker placed along a line
 * by trip progress, and arrive-now offers. OnRouteAd chooses whether the ad offer container or the
 * coins-only container is shown. Paying with coins sets the arrival time to now, saves, and closes
 * the view.
 */
using UnityEngine;
using System;

public class OnRouteMessageView : GuiView
{
    public GameObject CreditsContainer;
    public GameObject CreditsOrAdContainer;

    public GuiButton[] Close;
    public GuiButton[] ArriveNowCredits;
    public GuiButton   ArriveNowAd;

    public TMPro.TextMeshPro[] ArriveNowText;
    public TMPro.TextMeshPro TimerText;
    public TMPro.TextMeshPro CoinsText;

    public Transform StartShip;
    public Transform EndShip;
    public Transform CurrentShip;

    private TimeSpan    lastTime;

    protected override void Start ()
    {
        base.Start ();
        foreach (var b in Close) {
            b.Click = HideAnimated;
        }
        foreach (var b in ArriveNowCredits) {
            // Each closure captures its own button, so "Error" plays on the button that was
            // pressed.
            GuiButton button = b;
            b.Click = () => ArriveNowMethod (button);
        }
        ArriveNowAd.Click = ArriveNowAdMethod;
    }

    public override void ShowAnimated ()
    {
        Show ();
        Play ("Intro",() => Gui.Instance.UpdateFocus(Close[0]));
        this.CoinsText.text = CoinsText.sceneText.Replace ("{C}",SaveGame.Instance.Coins.ToString ());
        // Resetting lastTime makes the next Update redraw, unless the remaining time is exactly
        // zero.
        lastTime = TimeSpan.Zero;
        bool    ad = SaveGame.Instance.OnRouteAd;
        CreditsOrAdContainer.SetActive (ad);
        CreditsContainer.SetActive (!ad);
    }

    protected override void Update ()
    {
        base.Update ();
        if (TimerText.gameObject.activeInHierarchy) {
            TimeSpan    time = SaveGame.Instance.LaunchArrivalTime - DateTime.Now;
            // The time is truncated to whole seconds. The ship and the cost labels refresh only
            // when the shown second changes.
            time = new TimeSpan (Mathf.FloorToInt ((float)time.TotalSeconds)*TimeSpan.TicksPerSecond);
            if (time != lastTime) {
                TimerText.text = TimerText.sceneText.Replace ("{Timer}",time.ToString ());
                // Vector3.Lerp clamps OnRouteTrip to 0–1, so 0 puts the marker at StartShip and
                // 0.5 halfway to EndShip.
                CurrentShip.transform.position = Vector3.Lerp (StartShip.transform.position,EndShip.transform.position,SaveGame.Instance.OnRouteTrip);
                for (int i=0;i<ArriveNowText.Length;++i)
                    ArriveNowText[i].text = ArriveNowText[i].sceneText.Replace ("{C}",SaveGame.Instance.OnRouteCost.ToString ());
                lastTime = time;
            }
        }
    }

    private void    ArriveNowMethod (GuiButton button)
    {
        // With too few coins, nothing is spent and the view stays open.
        if (SaveGame.Instance.Coins >= SaveGame.Instance.OnRouteCost) {
            SaveGame.Instance.Coins -= SaveGame.Instance.OnRouteCost;
            SaveGame.Instance.LaunchArrivalTime = DateTime.Now;
            SaveGame.Instance.Save ();
            HideAnimated ();
        } else {
            button.Play ("Error");
        }
    }

    private void    ArriveNowAdMethod ()
    {
        Game.Instance.ShowAdForArriveNow ();
    }

    public override bool OnMenuButton ()
    {
        if (Visible && !Hiding) {
            HideAnimated ();
            return true;
        }
        return false;
    }

    public override bool HandlesMenuButton ()
    {
        return Visible && !Hiding;
    }
}
