/*
 * Runs the whole game session from a persistent singleton: it loads the character (lander) and
 * world scenes additively, tracks landings, combos, coins and loops, and handles deaths, revives
 * and ads. Position along the course is kept as an integer Offset plus the lander's local x, and
 * Reoffset and LoopReoffset shift that split so the lander stays near the origin. Load runs once
 * from Awake and sets Ready only when the character, nearby milestone scenes and the saved
 * platform all exist. OnLand and ReplayCoroutine are the two points where per-attempt state
 * (combo, picked-up coins, land tries) is committed or rolled back, and both persist it through
 * SaveGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using LogType = UnityEngine.LogType;
using Random = UnityEngine.Random;

public class Game : SingletonMonoBehaviour<Game>
{
    /// <summary>
    /// Distance from the origin, in world units, that the lander may drift before Reoffset shifts
    /// the world back.
    /// </summary>
    public const int ReoffsetThreshold = 1;
    public Lander CurrentLander;
    private WorldCustomizer currentCustomizer;
    public GameObject DefaultPlatform;
    public GameObject DefaultCoin;
    public GameObject DefaultFloat;
    public GameObject DefaultPlant;
    public GameObject DefaultSmallPlant;
    public MainCamera MainCamera;
    public Transform StartPosition;
    public Flare DefaultSunFlare;
    public Camera CurrentSelfieCamera;
    public Camera ComposeCamera;
    public Camera CharacterCamera;
    public UnityEngine.Audio.AudioMixer Mixer;

    /// <summary>
    /// Coins grabbed since the last landing. ReplayCoroutine refunds and resets them on death, and
    /// OnLand clears the list so coins collected before a landing are kept.
    /// </summary>
    [NonSerialized] public List<Coin> coinsPickedUp = new List<Coin>(100);

    private Scene CurrentLanderScene;

    private Scene CurrentWorldScene;

    [HideInInspector] public bool OnPlatform;

    [NonSerialized] public bool Ready;

    [NonSerialized] public bool TicketTutorial;

    [NonSerialized] public bool ArriveNowTutorial;

    [NonSerialized] public string OneSignalId;

    /// <summary>
    /// Setting the customizer reapplies every PropertyCustomizer, so assigning it is what switches
    /// the look of the world.
    /// </summary>
    public WorldCustomizer CurrentCustomizer
    {
        get { return currentCustomizer; }
        set
        {
            currentCustomizer = value;

            PropertyCustomizer.CustomizeAll();
        }
    }

    public AudioSource Bounce;
    protected override void Awake()
    {
        // The handler is attached before any other setup so errors logged by the rest of Awake are
        // also reported.
        Application.logMessageReceived += ApplicationLog;

        base.Awake();
        OneSignal.Init("", "", HandleNotification);
        StartCoroutine(Load());

        Application.targetFrameRate = 60;
        GameTime.originalFixedDelta = Time.fixedDeltaTime;
        QualitySettings.antiAliasing = 4;

        UpdateSoundSetting();

        Gui.RunOnInstance(this, () => { });

        ComposeCamera.gameObject.SetActive(false);
    }

    /// <summary>
    /// Forwards every logged error and exception to Crashlytics as a custom exception, carrying the
    /// message and stack trace.
    /// </summary>
    private static void ApplicationLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception)
        {
            Crashlytics.RecordCustomException("LogError", logString, stackTrace);
        }
    }

    /// <summary>
    /// Failed attempts since the last landing. ReplayCoroutine increments it, and OnLand reports it
    /// with analytics before resetting it.
    /// </summary>
    private int landTries;

    /// <summary>
    /// Ascending combo milestones. OnLand moves TargetCombo to the first entry above the current
    /// target.
    /// </summary>
    private int[] comboTargets = new[] {6, 12, 24, 60, 120, 360};

    protected override void Start()
    {
        base.Start();

        Offset = Game.Instance.Offset;

        UpdateSoundSetting();
    }

    private void OnApplicationPause(bool paused)
    {
        // Only acts on resume, not when the app is paused.
        if (!paused)
        {
            if (SaveGame.Instance.Coins > GameVars.StandardLaunchCost)
            {
                Analytics.LogEvent("ticket.gotfunds");
            }

            WorldGenerator.Instance.ClearOnPause();
        }
    }

    /// <summary>
    /// Builds a log line from the push payload and handles a "character" key: that character is
    /// marked owned and saved. Ownership is read before it is set, so the reveal view can tell a
    /// repeat grant from a new one.
    /// </summary>
    private void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
        var text = "Received notification\n";
        text += message + "\n";
        text += "isActive=" + isActive + "\n";

        foreach (KeyValuePair<string, object> pair in additionalData)
        {
            text += string.Format("( {0}, {1} )", pair.Key, pair.Value);

            if (pair.Key == "character")
            {
                if (pair.Value is string)
                {
                    var name = (string) pair.Value;

                    var alreadyOwned = SaveGame.Instance.CharacterOwned(name);

                    SaveGame.Instance.SetCharacterOwned(name, true);
                    SaveGame.Instance.Save();

                    Gui.Views.CharacterGet.ShowAnimated(name, alreadyOwned);
                }
            }
        }

        Debug.Log(text);
    }

    /// <summary>
    /// Startup sequence. Each nested coroutine is stepped with MoveNext and a null yield per step,
    /// so its frames run inside this coroutine. This works because the nested coroutines only yield
    /// null or finish.
    /// </summary>
    private IEnumerator Load()
    {
        // In the editor, a lander or world scene may already be open. The first frame is skipped
        // so those objects exist before they are searched for.
        if (Application.isEditor)
        {
            yield return null;

            CurrentLander = FindObjectOfType<Lander>();
            CurrentCustomizer = FindObjectOfType<WorldCustomizer>();

            if (CurrentLander != null) CurrentLanderScene = CurrentLander.gameObject.scene;
            if (CurrentCustomizer != null) CurrentWorldScene = CurrentCustomizer.gameObject.scene;
        }

        string characterName = SaveGame.Instance.CurrentCharacter;

        if (CurrentLanderScene.IsValid())
        {
            // The character name is the scene name with the "Character" prefix removed, so
            // "CharacterRobot" gives "Robot".
            characterName = CurrentLanderScene.name.Substring("Character".Length);
        }

        var loadCharacterCoroutine = LoadCharacterCoroutine(characterName);

        while (loadCharacterCoroutine.MoveNext())
        {
            yield return null;
        }

        // Load initial milestones
        foreach (var milestone in Milestones.List)
        {
            // Milestone scenes that are already open are flagged so LoadMilestonesCoroutine does
            // not load them a second time.
            milestone.Loaded = SceneManager.GetSceneByName(milestone.SceneName).isLoaded;
        }

        var loadMilestones = LoadMilestonesCoroutine(true);
        while (loadMilestones.MoveNext())
        {
            yield return null;
        }

        // Blocks until the world generator has built the saved platform. Until then there is
        // nothing to stand on, so Ready stays false.
        while (WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null)
        {
            Debug.Log("Waiting...  " + SaveGame.Instance.LanderPlatform);
            yield return null;
        }

        OnPlatform = true;
        Ready = true;
    }

    private bool IsLoadedScene(string name)
    {
        for (var i = 0; i < SceneManager.sceneCount; i++)
        {
            if (SceneManager.GetSceneAt(i).name == name)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Called when the lander settles on a platform. Combo, analytics and progress only advance
    /// when the platform's index is above the saved one.
    /// </summary>
    public void OnLand(Platform platform)
    {
        if (SaveGame.Instance.LanderPlatform < platform.Index)
        {
            Analytics.LogLandPlatform(platform.Index, landTries);

            // A combo only counts while at least one supply box is owned.
            if (SaveGame.Instance.SupplyBoxCount > 0)
            {
                if (SaveGame.Instance.Combo + 1 > SaveGame.Instance.BestCombo)
                {
                    // The high-score animation plays once per run, the first time the best combo
                    // is passed, and only if that best is at least 5. Later passes in the same
                    // run, or a best below 5, use the plain counter.
                    Gui.Views.ComboCounter.Play(SaveGame.Instance.BestedCombo || SaveGame.Instance.BestCombo < 5 ? "Count" : "HighScoreCount", null);
                    SaveGame.Instance.BestedCombo = true;
                }

                SaveGame.Instance.Combo++;

                if (SaveGame.Instance.Combo == SaveGame.Instance.TargetCombo)
                {
                    // Example: reaching a target of 12 moves the target to 24. At 360 no entry is
                    // larger, so the target stays equal to the combo and the next check doubles it
                    // to 720, then 1440, and so on.
                    for (var i = 0; i < comboTargets.Length; i++)
                    {
                        if (comboTargets[i] > SaveGame.Instance.TargetCombo)
                        {
                            SaveGame.Instance.TargetCombo = comboTargets[i];
                            break;
                        }
                    }

                    if (SaveGame.Instance.Combo == SaveGame.Instance.TargetCombo)
                    {
                        SaveGame.Instance.TargetCombo *= 2;
                    }

                    SaveGame.Instance.TargetStartCombo = SaveGame.Instance.Combo;

                    Gui.Views.ComboCounter.Play("AchievementCount", null);
                    StartCoroutine(ComboAchievementCoins());
                }

                if (SaveGame.Instance.Combo == 6)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo6();
                }
                else if (SaveGame.Instance.Combo == 12)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo12();
                }
                else if (SaveGame.Instance.Combo == 24)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo24();
                }
                else if (SaveGame.Instance.Combo == 60)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo60();
                }
                else if (SaveGame.Instance.Combo == 120)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo120();
                }
                else if (SaveGame.Instance.Combo == 360)
                {
                    SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.Combo360();
                }

                Leaderboard.PostComboScore(SaveGame.Instance.Combo);
            }
        }

        landTries = 0;

        // Landing more than one platform ahead of the saved one counts as skipping over a
        // platform.
        if (platform.Index > SaveGame.Instance.LanderPlatform + 1)
        {
            Gui.Views.AchievementMessage.ShowSkipOver();
            SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.SkipOver();
        }

        if (CurrentLander.BounceCount > 0)
        {
            SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.BounceAndLand();
        }

        SaveGame.Instance.LanderPlatform = platform.Index;
		
        // The loop flag is set by Update when the lander wraps past LoopEnd. Progress to the next
        // loop is therefore counted only once the lander lands after wrapping.
        if (loop)
        {
            SaveGame.Instance.Loop++;
            loop = false;

            SingletonMonoBehaviour<Achievements.AchievementManager>.Instance.WinGame();

            SaveGame.Instance.LastAdRewardPlatform = 1;
        }

        // Best progress is ordered by loop first, then platform. Loop 2 platform 3 beats loop 1
        // platform 400, and within the same loop a higher platform wins.
        if (SaveGame.Instance.Loop > SaveGame.Instance.MaxLoop || SaveGame.Instance.Loop == SaveGame.Instance.MaxLoop && SaveGame.Instance.LanderPlatform > SaveGame.Instance.MaxLanderPlatform)
        {
            SaveGame.Instance.MaxLanderPlatform = SaveGame.Instance.LanderPlatform;
            SaveGame.Instance.MaxLoop = SaveGame.Instance.Loop;

            // The platforms message appears each time the best platform is a multiple of 100.
            if (SaveGame.Instance.MaxLanderPlatform % 100 == 0)
            {
                Gui.Views.AchievementMessage.ShowPlatforms();
            }
        }

        if (SaveGame.Instance.LanderPlatform == 1)
        {
            Gui.Views.Intro.ShowAnimated();
        }

        OnPlatform = true;

        // Progress is saved before the arrival and platform callbacks run.
        SaveGame.Instance.Save();

        Arrival.Instance.OnLand(platform);
        platform.OnLand();

        // Clearing this list makes the coins from the flight that just ended permanent, since
        // ReplayCoroutine only refunds coins still in it.
        coinsPickedUp.Clear();

        // Re-centres the world on the landed lander, then requests milestone scenes near the new
        // position without waiting for them to load.
        Reoffset();

        StartCoroutine(LoadMilestonesCoroutine(false));

        CurrentLander.InfiniteFuel = platform.Index == GameVars.LastPlatform;

        DoTicketTutorial();
    }

    /// <summary>
    /// Pays the combo-target bonus 1.3 seconds after the achievement animation starts. The coin
    /// total is not saved here but with the next Save.
    /// </summary>
    private IEnumerator ComboAchievementCoins()
    {
        yield return new WaitForSeconds(1.3f);
        SaveGame.Instance.Coins += GameVars.CoinsPerComboTarget;
        Gui.Views.CreditCounter.Count(GameVars.CoinsPerComboTarget);
    }

    /// <summary>
    /// Each tutorial flag is a one-shot request: both are cleared whether or not a tutorial was
    /// shown. The ticket tutorial takes precedence over the arrive-now one.
    /// </summary>
    public void DoTicketTutorial()
    {
        if (TicketTutorial && !SaveGame.Instance.OnRoute && SaveGame.Instance.TicketAvailable)
        {
            if (Gui.AppleTV)
            {
                Gui.Views.TutorialTicketAppleTV.DoTutorial();
            }
            else
            {
                Gui.Views.TutorialTicket.DoTutorial();
            }
        }
        else if (ArriveNowTutorial && SaveGame.Instance.ArriveNowAvailable)
        {
            Gui.Views.ArriveHurryMessage.DoTutorial();
        }

        ArriveNowTutorial = TicketTutorial = false;
    }

    public void OnLaunch()
    {
        Game.Instance.OnPlatform = false;

        // The start tutorial is only shown when launching from platform 1 on the first loop.
        if (SaveGame.Instance.LanderPlatform == 1 && SaveGame.Instance.Loop == 0)
        {
            Gui.RunOnInstance(this, () =>
            {
                if (Gui.AppleTV)
                {
                    Gui.Views.StartTutorialAppleTV.DoTutorial();
                }
                else
                {
                    Gui.Views.StartTutorial.DoTutorial();
                }
            });
        }

        if (Gui.Views.AdReward.Visible)
        {
            Gui.Views.AdReward.HideAnimated();
        }
    }

    public void Replay(float wait)
    {
        StartCoroutine(ReplayCoroutine(wait));
    }

    /// <summary>
    /// Death handling. A positive wait means a real crash, which may offer a revive.
    /// GoBackToPlatform passes 0, which skips the revive logic and restarts at once.
    /// </summary>
    private IEnumerator ReplayCoroutine(float wait)
    {
        if (wait > 0)
        {
            // A revive is offered when the best combo is at least 8 and the current combo is at
            // least min(12, best/2), using integer division. With a best of 20 the threshold is
            // 10; with a best of 30 it is 12.
            if (SaveGame.Instance.BestCombo >= 8 && SaveGame.Instance.Combo >= Mathf.Min(12, SaveGame.Instance.BestCombo / 2) && SaveGame.Instance.CanRevive && !Gui.Views.ReviveMessage.Visible && !Gui.AppleTV && SupersonicManager.Instance.VRAvailable)
            {
                Gui.Views.ReviveMessage.DoReviveMessage();
                SaveGame.Instance.CanRevive = false;
                SaveGame.Instance.Save();
            }
            else
            {
                // A death that does not qualify re-arms the offer. After an offer is shown,
                // CanRevive stays false until such a death.
                SaveGame.Instance.CanRevive = true;
            }
        }

        yield return new WaitForSeconds(wait);

        landTries++;
        SaveGame.Instance.Deaths++;

        if (SaveGame.Instance.Combo > 1)
        {
            Analytics.LogCombo(SaveGame.Instance.Combo);
        }

        // recoverCombo is nonzero only if RecoverCombo was called while flying. The combo is
        // restored to that value and then consumed, and the target start is dropped if it lies
        // above the restored combo.
        if (SaveGame.Instance.TargetStartCombo > recoverCombo)
        {
            SaveGame.Instance.TargetStartCombo = 0;
        }

        SaveGame.Instance.BestedCombo = false;
        SaveGame.Instance.Combo = recoverCombo;
        recoverCombo = 0;

        // Each coin from the failed flight is put back in the world and its CoinsPerGrab reward is
        // removed, undoing PickedUpCoin.
        foreach (var coin in coinsPickedUp)
        {
            coin.Reset();
            SaveGame.Instance.Coins -= GameVars.CoinsPerGrab;
        }

        coinsPickedUp.Clear();

        SaveGame.Instance.Save();

        // If the camera is over 100 units from its target, or the restart platform is not
        // generated, the scene fades out, the lander and camera are placed, and the fade waits for
        // the platform and terrain. Otherwise the lander is reset in place.
        if (Vector3.Distance(MainCamera.Target(), MainCamera.transform.position) > 100 || WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null)
        {
            // CustomMovement on both objects holds them still during the fade. The camera is
            // released after its jump, and the lander only once the fade-in finishes.
            CurrentLander.CustomMovement = true;
            MainCamera.CustomMovement = true;

            Gui.Views.Fade.ShowAnimated();

            while (Gui.Views.Fade.IsPlaying)
            {
                yield return null;
            }

            CurrentLander.Reset();
            MainCamera.JumpToTarget();

            MainCamera.CustomMovement = false;

            while (WorldGenerator.Instance.PlatformGenerator.GetInstance(SaveGame.Instance.LanderPlatform) == null || !WorldGenerator.Instance.TerrainReady())
            {
                yield return null;
            }

            Gui.Views.Fade.HideAnimated();

            while (Gui.Views.Fade.IsPlaying)
            {
                yield return null;
            }

            CurrentLander.CustomMovement = false;
        }
        else
        {
            CurrentLander.Reset();
        }
    }

    /// <summary>
    /// Combo to restore at the next death, set by RecoverCombo when it is called while not on a
    /// platform.
    /// </summary>
    private int recoverCombo;

    public void PickedUpCoin(Coin coin)
    {
        SaveGame.Instance.Coins += GameVars.CoinsPerGrab;
        coinsPickedUp.Add(coin);

        // Counting 0 refreshes the coin display without the bonus animation amount.
        Gui.Views.CreditCounter.Count(0);
    }

    public void PickedUpCow()
    {
        SaveGame.Instance.Cows++;
    }

    public void LoadCharacter(string name)
    {
        StartCoroutine(LoadCharacterCoroutine(name));
    }

    /// <summary>
    /// Requests every milestone scene near the lander that is not yet loaded. With waitForLoad the
    /// coroutine finishes only when all of those loads are done; otherwise operations stays null
    /// and it finishes after the first pass.
    /// </summary>
    private IEnumerator LoadMilestonesCoroutine(bool waitForLoad)
    {
        List<AsyncOperation> operations = null;

        if (waitForLoad) operations = new List<AsyncOperation>();

        foreach (var milestone in Milestones.List)
        {
            // Offset is subtracted from the milestone's position, so dist is measured from the
            // lander in the current local frame.
            var dist = milestone.Bounds.center.x - Offset - CurrentLander.transform.position.x;
			int loopDistance = GameVars.LoopEnd - GameVars.LoopStart;

            if (!milestone.Loaded)
            {
                // A milestone is loaded if it lies between 500 units behind and 2000 ahead, either
                // directly or one loop length further on. The second test catches milestones near
                // LoopStart when the lander approaches LoopEnd.
                if (dist == Mathf.Clamp(dist, -500f, 2000) || dist + loopDistance == Mathf.Clamp(dist + loopDistance, -500f, 2000))
                {
                    var operation = SceneManager.LoadSceneAsync(milestone.SceneName, LoadSceneMode.Additive);

                    if (operations != null && operation != null)
                    {
                        operations.Add(operation);
                    }

                    // The flag is set when the load is requested, so later calls never request the
                    // same scene again while it is loading.
                    milestone.Loaded = true;
                }
            }
        }

        while (operations != null)
        {
            if (operations.Find(o => !o.isDone) == null)
                break;

            yield return null;
        }
    }

    /// <summary>
    /// Swaps the lander and world scenes to match the named character, then places the lander on
    /// the saved platform. Input is disabled for the whole swap.
    /// </summary>
    private IEnumerator LoadCharacterCoroutine(string name)
    {
        GameInput.Instance.Enabled = false;

        var character = Characters.ByName(name);

        if (character == null)
        {
            Debug.LogError("Character " + name + " not found");

            // In the editor, with the lander's own scene open under an unknown name, a temporary
            // character is built from that scene so it can still be played with the default
            // character's world.
            if (Application.isEditor && CurrentLanderScene.IsValid() && CurrentLander != null && CurrentLanderScene.name == CurrentLander.gameObject.scene.name)
            {
                character = new Character
                {
                    Name = Characters.ByName(Characters.Instance.DefaultCharacter).Name,
                    Scene = CurrentLander.gameObject.scene.name,
                    World = Characters.ByName(Characters.Instance.DefaultCharacter).World,
                    Enabled = true,
                };
            }
            else
            {
                character = Characters.ByName(Characters.Instance.DefaultCharacter);
            }
        }
	
		Analytics.LogCharacterLoad(name);
		
        SaveGame.Instance.CurrentCharacter = character.Name;

        var scenename = character.SceneName;

        if (!CurrentLanderScene.IsValid() || CurrentLanderScene.name != scenename)
        {
            if (!IsLoadedScene(scenename))
            {
                // Scenes loaded additively with LoadScene only become available the following
                // frame, so one frame passes before the scene is looked up.
                SceneManager.LoadScene(scenename, LoadSceneMode.Additive);
                yield return null;
            }

            if (CurrentLander != null)
            {
                if (CurrentLanderScene.IsValid())
                {
                    SceneManager.UnloadScene(CurrentLanderScene.name);
                }

                CurrentLanderScene = SceneManager.GetSceneByName(scenename);
                // The lander is expected as a Lander component on the first root object of its
                // scene. The world scene likewise holds the WorldCustomizer on its first root
                // object.
                CurrentLander = CurrentLanderScene.GetRootGameObjects()[0].GetComponent<Lander>();
            }
            else
            {
                CurrentLanderScene = SceneManager.GetSceneByName(scenename);
                CurrentLander = CurrentLanderScene.GetRootGameObjects()[0].GetComponent<Lander>();
            }
        }

        // The world is only swapped when the new character's world differs from the current one.
        // Prefabs are cleared after the new customizer is assigned, so the generator rebuilds them
        // for that world.
        if (CurrentCustomizer == null || CurrentCustomizer.gameObject.scene.name != character.World)
        {
            if (!IsLoadedScene(character.World))
            {
                SceneManager.LoadScene(character.World, LoadSceneMode.Additive);
            }

            yield return null;

            if (CurrentWorldScene.IsValid())
            {
                SceneManager.UnloadScene(CurrentWorldScene.name);
            }

            CurrentWorldScene = SceneManager.GetSceneByName(character.World);
            CurrentCustomizer = CurrentWorldScene.GetRootGameObjects()[0].GetComponent<WorldCustomizer>();

            Debug.Log("Load customizer " + CurrentCustomizer);

            WorldGenerator.Instance.ClearPrefabs();
        }

        // The lander is placed on the saved platform with zero velocity, and the camera snaps to
        // it instead of travelling there.
        CurrentLander.transform.position = CurrentLander.GetPositionInPlatform(SaveGame.Instance.LanderPlatform);
        CurrentLander.Rigidbody.velocity = Vector3.zero;
        MainCamera.JumpToTarget();

        GameInput.Instance.Enabled = true;
    }

    /// <summary>
    /// Floating origin: when the lander is more than ReoffsetThreshold from 0 on x, its rounded x
    /// moves into Offset and everything is shifted back by that amount. For example, at x = 37.6,
    /// Offset grows by 38 and the camera, generator and every registered ReoffsetObject move by 38.
    /// </summary>
    public void Reoffset()
    {
        if (Mathf.Abs(CurrentLander.transform.position.x) > ReoffsetThreshold)
        {
            var reoffset_position = Mathf.RoundToInt(CurrentLander.transform.position.x);

            Offset += reoffset_position;

            MainCamera.transform.AbsoluteTranslate(-reoffset_position, 0, 0);

            WorldGenerator.Instance.Reoffset(reoffset_position);
            foreach (var reoffsetObject in ReoffsetObject.ReoffsetObjects)
            {
                reoffsetObject.Reoffset(reoffset_position);
            }
        }
    }

    /// <summary>
    /// Wraps the course by changing Offset by a full loop length. Only registered ReoffsetObjects
    /// are shifted; the camera and world generator are not.
    /// </summary>
    private void LoopReoffset(int delta)
    {
        Offset += delta;

        foreach (var reoffsetObject in ReoffsetObject.ReoffsetObjects)
        {
            reoffsetObject.Reoffset(delta);
        }
    }
	
	private void Update () {
		SaveGame.Instance.Update();
		
        // Handles a finished ticket journey. Once the arrival time has passed and the lander is on
        // a platform, a character is chosen to wait at MaxLanderPlatform + ArrivalPlatformsAhead.
        if (SaveGame.Instance.WaitingArrival && DateTime.Now > SaveGame.Instance.LaunchArrivalTime && OnPlatform)
        {
            var newcharacter = ChooseRandomCharacter();

            SaveGame.Instance.ArrivalCharacter = newcharacter.Name;
            SaveGame.Instance.ArrivalPlatform = SaveGame.Instance.MaxLanderPlatform + GameVars.ArrivalPlatformsAhead;
            // Arrival platforms past the last platform wrap to the start. With LastPlatform 500, a
            // target of 505 becomes 5.
            if (SaveGame.Instance.ArrivalPlatform > GameVars.LastPlatform)
            {
                SaveGame.Instance.ArrivalPlatform -= GameVars.LastPlatform;
            }

            SaveGame.Instance.WaitingArrival = false;
            LocalNotifications.Instance.ReScheduleAll();
            if (Gui.Views.OnRouteMessage.Visible && !Gui.Views.OnRouteMessage.Hiding)
            {
                Gui.Views.OnRouteMessage.HideAnimated();
            }

            SaveGame.Instance.Save();

            Analytics.LogEvent("ticket.arrive");
        }

        if (CurrentLander != null)
        {
            // Passing LoopEnd in absolute position wraps the lander back by one loop length and
            // marks a loop for OnLand to count.
            if (Offset + CurrentLander.transform.position.x >= GameVars.LoopEnd)
            {
                LoopReoffset(GameVars.LoopStart - GameVars.LoopEnd);
				loop = true;
            }
        }

        if (CurrentLander != null)
        {
            // Going back below LoopStart wraps forward and cancels the pending loop. The five-unit
            // margin leaves a lander just behind LoopStart unwrapped.
            if (Offset + CurrentLander.transform.position.x < GameVars.LoopStart - 5)
            {
                LoopReoffset(GameVars.LoopEnd - GameVars.LoopStart);
				loop = false;
            }
        }
	}
	
    private bool loop;

    /// <summary>
    /// Absolute course position is Offset plus the lander's local x.
    /// </summary>
    public int Offset;

    /// <summary>
    /// Reused on every call so the candidate list is not reallocated.
    /// </summary>
    private List<Character> choosableCharacters;

    /// <summary>
    /// Picks the character for a ticket arrival. Candidates are every non-special, non-default
    /// character whose MinPreviousCharacters is at most the number owned.
    /// </summary>
    public Character ChooseRandomCharacter()
    {
        var count = Characters.List.Count(c => SaveGame.Instance.CharacterOwned(c.Name));

        if (choosableCharacters == null) choosableCharacters = new List<Character>();
        choosableCharacters.Clear();
        foreach (var c in Characters.List)
        {
            if (!Characters.IsSpecial(c.Name) && 
                c.Name != Characters.Instance.DefaultCharacter && 
                c.MinPreviousCharacters <= count)
            {
                choosableCharacters.Add(c);
            }
        }

        // Whether an already owned character may be chosen. It needs more than 5 owned, and the
        // allowed repeat streak grows with the collection: at most 1 up to 10 owned, 3 up to 20, 4
        // up to 30, and never over 6. For example, 15 owned with a streak of 2 allows it; 8 owned
        // with a streak of 2 does not.
        var allowOwned = count > 5 && (count > 10 || SaveGame.Instance.CharacterRepeatStreak <= 1) && (count > 20 || SaveGame.Instance.CharacterRepeatStreak <= 3) &&
                          (count > 30 || SaveGame.Instance.CharacterRepeatStreak <= 4) && SaveGame.Instance.CharacterRepeatStreak <= 6;

        // Makes up to ten random draws per candidate. Each draw must use a different scene than
        // the current lander, respect allowOwned, and avoid the double-coin and instant-arrival
        // characters.
        for (var i = 0; i < choosableCharacters.Count * 10; i++)
        {
            var character = choosableCharacters[Random.Range(0, choosableCharacters.Count)];

            if (character.SceneName != CurrentLanderScene.name)
            {
                if (allowOwned || !SaveGame.Instance.CharacterOwned(character.Name))
                {
                    if (character.Name != Characters.Instance.DoubleCoinCharacter && character.Name != Characters.Instance.InstantArrivalCharacter)
                    {
                        return character;
                    }
                }
            }
        }

        // If no draw passes, any candidate is returned without those filters.
        return choosableCharacters[Random.Range(0, choosableCharacters.Count)];
    }

    public void GoBackToPlatform(int platform)
    {
        // Jumping to a higher platform number means going back across the loop start, so one
        // completed loop is taken away, though never below zero.
        if (platform > SaveGame.Instance.LanderPlatform)
        {
            if (SaveGame.Instance.Loop > 0)
            {
                SaveGame.Instance.Loop--;
            }
        }

        SaveGame.Instance.LanderPlatform = platform;

        foreach (var selfietrigger in FindObjectsOfType<SelfieTrigger>())
        {
            selfietrigger.Reset();
        }
        // Replaying with no wait restarts at the chosen platform at once and skips the revive
        // offer.
        Game.Instance.Replay(0);
    }

    public void ShowAd()
    {
        StartCoroutine(ShowAdCoroutine());
    }

    public void ShowAdForArriveNow()
    {
        StartCoroutine(ShowAdForArriveNowCoroutine());
    }

    private IEnumerator ShowAdCoroutine()
    {
        Gui.Views.StoreProcessing.ShowAnimated();
        var video = SupersonicManager.Instance.ShowVideo();
        // The video coroutine is stepped one frame at a time. GotReward is only read after it
        // ends.
        while (video.MoveNext())
        {
            yield return null;
        }
        Gui.Views.AdReward.HideAnimated();
        Gui.Views.StoreProcessing.HideAnimated();
        if (SupersonicManager.Instance.GotReward)
        {
            Gui.Views.AdRewardSuccess.ShowAnimated();
        }
    }

    private IEnumerator ShowAdForArriveNowCoroutine()
    {
        var video = SupersonicManager.Instance.ShowVideo();
        while (video.MoveNext())
        {
            yield return null;
        }
        Gui.Views.OnRouteMessage.HideAnimated();
        if (SupersonicManager.Instance.GotReward)
        {
            // Moving the arrival time to now lets Update complete the arrival on the next frame
            // spent on a platform.
            SaveGame.Instance.LaunchArrivalTime = DateTime.Now;
            SaveGame.Instance.Save();
        }
    }

    public void UpdateSoundSetting()
    {
        // 0 dB plays at full volume, and -100 dB effectively silences the master group.
        Mixer.SetFloat("masterVolume", SaveGame.Instance.SoundSetting ? 0 : -100);
    }

    /// <summary>
    /// Eases time scale and master pitch from their current values to the targets over length
    /// seconds. Progress uses real time, so it keeps going while the time scale is being slowed.
    /// </summary>
    public IEnumerator FadeTime(float targetTimeScale, float targetPitch, float length)
    {
        var mixer = Game.Instance.CurrentLander.ExplosionSound.outputAudioMixerGroup.audioMixer;
        var startTime = Time.realtimeSinceStartup;
        var startPitch = 1f;
        mixer.GetFloat("masterPitch", out startPitch);
        var startTimeScale = GameTime.GetTimeScale(SlowMoPriority.Tutorial);
        while (Time.realtimeSinceStartup - startTime < length)
        {
            var progress = (Time.realtimeSinceStartup - startTime) / length;
            progress = Tween.CubicEaseInOut(progress, 0, 1, 1);
            GameTime.Slow(Mathf.Lerp(startTimeScale, targetTimeScale, progress), SlowMoPriority.Tutorial);
            mixer.SetFloat("masterPitch", Mathf.Lerp(startPitch, targetPitch, progress));
            yield return null;
        }
        // The targets are set exactly after the loop, since the last eased step is usually short
        // of them.
        GameTime.Slow(targetTimeScale, SlowMoPriority.Tutorial);
        mixer.SetFloat("masterPitch", targetPitch);
    }

    /// <summary>
    /// Restores a combo after a revive. On a platform it applies at once; while flying it is stored
    /// and applied by ReplayCoroutine at the next death.
    /// </summary>
    public void RecoverCombo(int combo)
    {
        if (OnPlatform)
        {
            SaveGame.Instance.Combo = combo;
        }
        else
        {
            recoverCombo = combo;
        }
        SaveGame.Instance.CanRevive = false;
        SaveGame.Instance.Save();
    }

    public void FadeAmbient(float start, float end, float time)
    {
        if (Mixer == null) return;

        StartCoroutine(FadeAmbientCoroutine(start, end, time));
    }

    /// <summary>
    /// Linearly interpolates the mixer's ambient volume, in the mixer's own units, once per physics
    /// step. With a time of zero the loop is skipped and the end value is set at once.
    /// </summary>
    public IEnumerator FadeAmbientCoroutine(float start, float end, float time)
    {
        var startTime = Time.time;
        while (Time.time - startTime < time)
        {
            var volume = start + (end - start) * (Time.time - startTime) / time;
            Mixer.SetFloat("ambientVolume", volume);
            yield return new WaitForFixedUpdate();
        }
        Mixer.SetFloat("ambientVolume", end);
    }
}
