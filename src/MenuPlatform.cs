/*
 * Runs the platform menu: a menu button that opens a column of option buttons picked from save
 * state. The view itself is shown only on a platform when no view outside ConcurrentViews is
 * visible. Start records where each button in AllButtons sits as a numbered slot, hides all of
 * them, and wires their clicks. Open fills currentButtons in display order, and OpenCoroutine
 * moves each one into the next slot and animates it in. Close animates them out in reverse. Only
 * one open or close coroutine runs at a time, tracked in openCloseCoroutine and stopped before
 * another starts. Update also ticks the arrival timer and toggles the ticket hint.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class MenuPlatform : GuiView
{
    public GuiButton[]  AllButtons;
    public GuiButton    MenuButton;
    public GuiButton    CharacterButton;
    public GuiButton    TicketButton;
    public GuiButton    TicketToGoButton;
    public GuiButton    OnRouteButton;
    public GuiButton    SelfieButton;
    public GuiButton    BackButton;
    public GuiButton    GooglePlayButton;
    public GuiButton    SoundButton;
    public GuiButton    FacebookButton;
    public GuiButton    BackToPlatformButton;
    public GuiButton    AchievementsButton;
    public GuiButton    ExpandButton;
    public GuiButton LeaderboardButton;

    public GameObject  TicketParent;
    public GameObject  TicketHint;
    public GameObject  CreditCounter;
    public GameObject  TicketStuffParent;


    public TMPro.TextMeshPro CreditsToGoText;
    public TMPro.TextMeshPro ToGoText;
    public TMPro.TextMeshPro TimerText;
    public TMPro.TextMeshPro CharactersText;
    public TMPro.TextMeshPro SelfiesText;
    public TMPro.TextMeshPro BackToText;
    public TMPro.TextMeshPro AchievementText;
    public TMPro.TextMeshPro BestScoreText;


    private IEnumerator openCloseCoroutine;

    private TimeSpan   lastTime;

    IEnumerator     GoogleLogin ()
    {
        // Touch stays off for the whole login and load, so menu taps are ignored until the
        // coroutine finishes.
        TouchEnabled = false;
        yield return StartCoroutine(GooglePlayManager.Instance.LoginAndLoad());
        TouchEnabled = true;
    }
    protected override void Start ()
    {
        // Slots are captured before the buttons are deactivated. Slot i is the scene position of
        // AllButtons[i] and is given to whatever button is i-th in currentButtons, so
        // currentButtons must not hold more entries than AllButtons.
        buttonOrder = new List<Vector3>();
        foreach (GuiButton b in AllButtons)
            buttonOrder.Add (b.transform.localPosition);

        if (TicketStuffParent != null)
            TicketStuffParent.SetActive (false);

        base.Start();
        foreach (GuiButton b in AllButtons) {
            b.gameObject.SetActive (false);
            b.GetComponent<Collider2D>().enabled = false;
        }

        MenuButton.Click = Open;
        BackButton.Click = Close;
        CharacterButton.Click = () => {
            Gui.Views.CharacterSelect.ShowAnimated ();
            HideAnimated ();
        };
        TicketButton.Click = OnTicketButton;
        TicketToGoButton.Click = OnTicketButton;
        OnRouteButton.Click = OnTicketButton;
        SelfieButton.Click = () => {
            Play ("MenuOutro");
            Gui.Views.SelfieGallery.ShowAnimated ();
        };
        GooglePlayButton.Click = () => {
            if (GooglePlayManager.HasInstance())
                StartCoroutine(GoogleLogin());
        };
        BackToPlatformButton.Click = () => {
            // Moves the save to the furthest loop and platform reached, then restarts at once.
            SaveGame.Instance.Loop = SaveGame.Instance.MaxLoop;
            SaveGame.Instance.LanderPlatform = SaveGame.Instance.MaxLanderPlatform;
            Game.Instance.Replay (0.0f);
        };

        ExpandButton.Click = Expand;
        AchievementsButton.Click = () => {
            if (!GooglePlayManager.HasInstance())
                return;
            if (GooglePlayManager.Instance.LoggedIn)
                Achievements.AchievementManager.Instance.ShowAchievementUI (() => {});
            else
                StartCoroutine (GoogleLogin());
        };
        LeaderboardButton.Click = () => {
            if (!GooglePlayManager.HasInstance())
                return;
            if (GooglePlayManager.Instance.LoggedIn)
                GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
            else
                StartCoroutine (GoogleLogin());
        };

        // These are the views allowed to be visible without forcing this menu to hide. The list
        // includes this view itself.
        if (Gui.Views != null)
            ConcurrentViews = new List<GuiView>{Gui.Views.FuelBar,Gui.Views.SelfieArea,Gui.Views.CreditCounter,Gui.Views.ComboCounter,
                Gui.Views.ArrivalMessage,Gui.Views.TutorialTicket,Gui.Views.TutorialTicketAppleTV,
                Gui.Views.ArriveHurryMessage,Gui.Views.SuppliesArrivalMessage,Gui.Views.ArrivalHUD,Gui.Views.AchievementMessage, this};
        if (Gui.AppleTV)
            TicketButton.GetComponentInChildren<Animation>(true).playAutomatically = false;
        // For Japanese, the two "to go" texts swap places and both move up 0.2 units.
        if (LocalizeUtil.IsJapanese) {
            Vector3   pos = ToGoText.transform.localPosition;
            ToGoText.transform.localPosition = CreditsToGoText.transform.localPosition + new Vector3(0,0.2f,0);
            CreditsToGoText.transform.localPosition = pos + new Vector3(0,0.2f,0);
        }
    }

    /// <summary>
    /// The menu is hidden only when a target view was opened. Otherwise the tap does nothing.
    /// </summary>
    void    OnTicketButton ()
    {
        if (SaveGame.Instance.TicketAvailable) {
            Gui.Views.LaunchMenu.ShowAnimated();
            HideAnimated ();
        } else if (SaveGame.Instance.OnRoute) {
            Gui.Views.OnRouteMessage.ShowAnimated ();
            HideAnimated ();
        }
    }
    void    Open ()
    {
        // Add order is display order and slot order, and the character button always takes slot 0
        // and the initial focus.
        currentButtons.Clear();
        currentButtons.Add (CharacterButton);
        if (SaveGame.Instance.TicketAvailable)
            currentButtons.Add (TicketButton);
        else if (SaveGame.Instance.OnRoute)
            currentButtons.Add (OnRouteButton);
        else if (SaveGame.Instance.NeedsCoinsForTicket)
            currentButtons.Add (TicketToGoButton);
        if (!Gui.AppleTV)
            currentButtons.Add (SelfieButton);
        // The back button is offered only when the current platform or loop differs from the
        // furthest one reached.
        if (SaveGame.Instance.MaxLanderPlatform!=SaveGame.Instance.LanderPlatform || SaveGame.Instance.Loop != SaveGame.Instance.MaxLoop)
            currentButtons.Add (BackToPlatformButton);

        currentButtons.Add (AchievementsButton);
        currentButtons.Add (LeaderboardButton);
        if (GooglePlayManager.HasInstance() && !GooglePlayManager.Instance.LoggedIn)
            currentButtons.Add (GooglePlayButton);
        currentButtons.Add (SoundButton);

        GuiButton focus = CharacterButton;
        Play ("MenuIntro");

        CharactersText.text = CharactersText.sceneText.Replace ("{N}",Characters.OwnedCount.ToString ()).Replace ("{T}",Characters.Total.ToString ());
        if (!Gui.AppleTV)
            SelfiesText.text = SelfiesText.sceneText.Replace ("{N}",Selfies.TakenCount.ToString ()).Replace ("{T}",Selfies.Total.ToString ());
        BackToText.text = BackToText.sceneText.Replace ("{N}",SaveGame.Instance.MaxLanderPlatform.ToString ());

        if (Achievements.AchievementManager.HasInstance())
            AchievementText.text = AchievementText.sceneText.Replace ("{N}",Achievements.AchievementManager.Instance.AchievedCount.ToString ()).Replace ("{T}",Achievements.AchievementManager.Instance.Total.ToString ());
        BestScoreText.text = BestScoreText.sceneText.Replace ("{R}", SaveGame.Instance.BestCombo.ToString ());

        // For example, a cost of 100 with 70 coins shows 30.
        CreditsToGoText.text = CreditsToGoText.sceneText.Replace ("{C}", (GameVars.StandardLaunchCost - SaveGame.Instance.Coins).ToString());

        // Stopping the running coroutine keeps open and close staggers from interleaving on the
        // same list.
        if (openCloseCoroutine != null)
            StopCoroutine(openCloseCoroutine);
        StartCoroutine (openCloseCoroutine = OpenCoroutine (focus));
    }

    IEnumerator     OpenCoroutine (GuiButton focus)
    {
        WaitForSeconds  wait = new WaitForSeconds (0.04f);

        for (int i=0;i<currentButtons.Count;++i) {
            currentButtons[i].transform.localPosition = buttonOrder[i];
            currentButtons[i].Collider2D.enabled = true;
            currentButtons[i].gameObject.SetActive (true);
            // Buttons that are already visible are moved without a delay. Focus is set once the
            // loop reaches the focus button, after it is shown.
            if (!currentButtons[i].Visible) {
                currentButtons[i].ShowAnimated();
                yield return wait;
            }
            if (currentButtons[i]==focus)
                Gui.Instance.UpdateFocus (focus);
        }
    }

    void    Close ()
    {
        if (openCloseCoroutine != null)
            StopCoroutine(openCloseCoroutine);
        StartCoroutine (openCloseCoroutine = CloseCoroutine ());
        // Focus is cleared immediately, even though the buttons leave over several frames.
        Gui.Instance.UpdateFocus (null);
    }

    IEnumerator     CloseCoroutine ()
    {
        WaitForSeconds  wait = new WaitForSeconds (0.02f);

        // Buttons hide from last to first, 0.02 s apart. The list is cleared and the outro played
        // only after all have been hidden.
        for (int i=currentButtons.Count-1;i>=0;--i) {
            currentButtons[i].Collider2D.enabled = false;
            currentButtons[i].HideAnimated();
            yield return wait;
        }
        currentButtons.Clear();
        Play ("MenuOutro");
    }

    public override void Show ()
    {
        base.Show ();
    }

    private List<Vector3>   buttonOrder;
    private List<GuiView>   ConcurrentViews;
    private List<GuiButton>     currentButtons = new List<GuiButton>();
    private List<GuiButton>     expandButtons = new List<GuiButton>();
    protected override void     Update ()
    {
        base.Update ();
        if (!Game.HasInstance() || !Game.Instance.Ready)
            return;
        // The menu also requires the arrival HUD button to be inactive and either LanderPlatform
        // of at least 10 or a supply box.
        bool    show = Game.Instance.OnPlatform && OnlyVisibleViews (ConcurrentViews) && Gui.Instance.OnlyTouchView==null && !Gui.Views.ArrivalHUD.Button.gameObject.activeInHierarchy && (SaveGame.Instance.LanderPlatform >= 10 || SaveGame.Instance.SupplyBoxCount>0);
        if ( show && !Visible) {
            ShowAnimated ();
            Gui.Instance.UpdateFocus (null);
        } else if (!show && Visible && !Hiding) {
            HideAnimated ();
        }
        if (TimerText != null && TimerText.gameObject.activeInHierarchy) {
            TimeSpan    time = SaveGame.Instance.LaunchArrivalTime - DateTime.Now;
            // Truncates to whole seconds so the text changes once per second, and lastTime stops
            // it being rewritten every frame. For example, 1:02:03.7 shows 01:02:03, and negative
            // values show zero.
            time = new TimeSpan (Mathf.FloorToInt ((float)time.TotalSeconds)*TimeSpan.TicksPerSecond);
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;
            if (time != lastTime) {
                TimerText.text = TimerText.sceneText.Replace ("{T}", time.ToString ());
                lastTime = time;
            }
        }
        bool    showTicketHint = SaveGame.Instance.TicketAvailable || SaveGame.Instance.ArriveNowAvailable;
        // SetActive is called only on a change, not every frame.
        if (showTicketHint != TicketHint.activeSelf)
            TicketHint.SetActive (showTicketHint);
    }

    private bool    OnlyVisibleViews (List<GuiView> views)
    {
        // Any visible view not in the list vetoes showing the menu.
        for (int i=0;i<Gui.Views.All.Length;++i) {
            GuiView v = Gui.Views.All[i];
            if (v.Visible && !views.Contains (v))
                return false;
        }
        return true;
    }

    public override bool    OnMenuButton ()
    {
        // Back opens the menu when it is closed and closes it when it is open. Returning true
        // means the back press is always consumed.
        if (MenuButton.gameObject.activeInHierarchy)
            MenuButton.Click ();
        else if (BackButton.gameObject.activeInHierarchy)
            BackButton.Click ();
        return true;
    }

    public override bool    HandlesMenuButton ()
    {
        return true;
    }

    public override void    HideAnimated ()
    {
        // Unlike Close, this hides every current button at once, without a stagger, and drops the
        // running coroutine.
        if (openCloseCoroutine != null)
            StopCoroutine(openCloseCoroutine);
        openCloseCoroutine = null;
        for (int i=0;i<currentButtons.Count;++i) {
            currentButtons[i].HideAnimated();
            currentButtons[i].Collider2D.enabled = false;
        }
        currentButtons.Clear();
        base.HideAnimated ();
        Gui.Instance.UpdateTVAllowExit ();
    }

    public override void    ShowAnimated ()
    {
        base.ShowAnimated ();
        Gui.Instance.UpdateTVAllowExit ();
    }

    /// <summary>
    /// Replaces the last entry of currentButtons with the queued expandButtons and hides
    /// ExpandButton. It then reruns OpenCoroutine focused on the first added button. Buttons that
    /// are already visible only get their slots reassigned.
    /// </summary>
    private void    Expand ()
    {
        if (expandButtons.Count==0)
            return;
        GuiButton   focus = expandButtons[0];
        currentButtons.RemoveAt (currentButtons.Count-1);
        currentButtons.AddRange (expandButtons);
        ExpandButton.Collider2D.enabled = false;
        ExpandButton.HideAnimated();
        expandButtons.Clear();

        if (openCloseCoroutine != null)
            StopCoroutine(openCloseCoroutine);
        StartCoroutine (openCloseCoroutine = OpenCoroutine(focus));
    }
}
