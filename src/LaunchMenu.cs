/*
 * Presents a launch offer showing the current coins, the standard cost and the travel time. On
 * confirm it spends the coins, records departure and arrival times in the save, and saves. Travel
 * time is picked from GameVars.LaunchTime by launch count, and InstantArrival forces it to zero.
 */
using UnityEngine;
using System;

public class LaunchMenu : GuiView
{
    public GuiButton StandardLaunch;
    public GuiButton Close;

    public TMPro.TextMeshPro StandardCost;
    public TMPro.TextMeshPro StandardTime;
    public TMPro.TextMeshPro CurrentCoins;

    public override void ShowAnimated ()
    {
        base.ShowAnimated ();
        CurrentCoins.text = CurrentCoins.sceneText.Replace ("{C}",SaveGame.Instance.Coins.ToString());
        StandardCost.text = StandardCost.sceneText.Replace ("{C}",GameVars.StandardLaunchCost.ToString());
        // The index is clamped to the last entry. For example, with a table of 3 and 5 launches,
        // it uses index 2.
        TimeSpan    launchTime = GameVars.LaunchTime[Mathf.Min(SaveGame.Instance.Launches,GameVars.LaunchTime.Length-1)];
        if (SaveGame.Instance.InstantArrival)
          launchTime = TimeSpan.Zero;
        StandardTime.text = TimeToText (launchTime);
        StandardLaunch.Click = () => {
            Launch(launchTime,GameVars.StandardLaunchCost);
        };
        Close.Click = HideAnimated;
        Gui.Instance.UpdateFocus (StandardLaunch);
    }
    private string TimeToText (TimeSpan time)
    {
        if (time == TimeSpan.Zero)
            return I2.Loc.ScriptLocalization.NOW;
        // Whole minutes are shown below one hour and whole hours otherwise, both truncated. For
        // example, 45m30s shows 45, and 90 minutes shows 1.
        if (time < TimeSpan.FromHours (1))
            return I2.Loc.ScriptLocalization.MinutesArrivalTime.Replace ("{Time}", ((int)time.TotalMinutes).ToString ());
        return I2.Loc.ScriptLocalization.HoursArrivalTime.Replace ("{Time}", ((int)time.TotalHours).ToString ());
    }

    private void    Launch (TimeSpan time, int cost)
    {
        // With too few coins, it returns silently and the menu stays open.
        if (cost > SaveGame.Instance.Coins)
            return;
        Analytics.LogLaunch (time == TimeSpan.Zero ? "insta" : "standard" );
        SaveGame.Instance.Coins -= cost;
        SaveGame.Instance.LaunchTime = DateTime.Now;
        SaveGame.Instance.LaunchArrivalTime = DateTime.Now + time;
        SaveGame.Instance.WaitingArrival = true;
        SaveGame.Instance.Launches++;
        SaveGame.Instance.Save ();
        HideAnimated ();
        // Only timed launches show the on-route message and reschedule notifications.
        if (time > TimeSpan.Zero) {
            Gui.Views.OnRouteMessage.ShowAnimated ();
          LocalNotifications.Instance.ReScheduleAll ();
        }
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
