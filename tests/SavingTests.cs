/*
 * These tests cover the debug console's HTTP commands, the selfie download route, achievement and
 * leaderboard reports, and saving to local prefs and a cloud copy. Each test starts the game
 * through Boot, which gives the console server its own port. Get sends its request on a background
 * task and runs frames itself while it waits, because the answer only arrives during a frame. Run
 * wraps Get for console commands. Restart stands in for a new process, and LandOnNext moves play
 * on by one platform.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Play = GooglePlayGames.PlayGamesPlatform;

/// <summary>J17 achievements and leaderboard, J18 saving, J19 debug console.</summary>
public class SavingTests
{
	/// <summary>
	/// Boot overwrites this on every start, and Get builds every URL from it.
	/// </summary>
	static int Port;
	/// <summary>
	/// One client serves all requests in every test.
	/// </summary>
	static readonly HttpClient http = new HttpClient();

	/// <summary>Boots with the console server on a free port of its own.</summary>
	static void Boot(Action<SaveGame> setup = null)
	{
		// Binding to port 0 makes the OS pick an unused port. Reading it and then stopping the
		// listener leaves that port free for the console server.
		var free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		Port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		// The server learns its port only from CUDLR_PORT, so the variable must be set before
		// GameRun.Start.
		Environment.SetEnvironmentVariable("CUDLR_PORT", Port.ToString());
		GameRun.Start(setup);
	}

	/// <summary>Sends a request from a background task while the frames run (the server answers in its Update).</summary>
	static (int status, byte[] body) Get(string path)
	{
		var task = Task.Run(async () =>
		{
			var response = await http.GetAsync("http://127.0.0.1:" + Port + path);
			return ((int)response.StatusCode, await response.Content.ReadAsByteArrayAsync());
		});
		// Each round waits up to 5 ms and then runs one frame, for at most 2000 rounds, because
		// the task cannot finish until a frame lets the server reply.
		for (int i = 0; i < 2000 && !task.Wait(5); i++) Host.Run(1);
		Assert.True(task.IsCompleted, "no answer to " + path);
		return task.Result;
	}

	/// <summary>
	/// Escaping turns the space in a command such as "setcoins 120" into %20. Any status other than
	/// 200 fails the test.
	/// </summary>
	static void Run(string command) { Assert.Equal(200, Get("/console/run?command=" + Uri.EscapeDataString(command)).status); }

	/// <summary>A new process: the scenes, the engine's prefs and the save are read again from the files.</summary>
	static void Restart()
	{
		Host.Reset();
		Play.Reset();
		// Setting the private static keys field of PlayerPrefs to null by reflection drops the
		// engine's prefs, so they are read again like in a fresh process.
		typeof(PlayerPrefs).GetField("keys", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		SaveGame.Instance.Load();
		BuildScenes.Register();
		Host.LoadFirstScene();
		// The restart is done once a Game exists, reports Ready, and the Splash scene is gone. The
		// limit is 20.
		Assert.True(Host.RunUntil(() => Game.HasInstance() && Game.Instance.Ready && !SceneManager.GetSceneByName("Splash").IsValid(), 20));
	}

	/// <summary>
	/// Puts the lander 0.3 units over the next platform and clears OnPlatform. It then waits up to
	/// 3 for LanderPlatform to grow by one.
	/// </summary>
	static void LandOnNext()
	{
		var save = SaveGame.Instance;
		int next = save.LanderPlatform + 1;
		var lander = Game.Instance.CurrentLander;
		lander.transform.position = lander.GetPositionInPlatform(next) + Vector3.up * 0.3f;
		Game.Instance.OnPlatform = false;
		Assert.True(Host.RunUntil(() => save.LanderPlatform == next, 3), "no landing");
	}

	static string Cloud(string file) { return Path.Combine(Application.persistentDataPath, "PlayGames", file); }

	[Fact]
	public void ConsoleCommandsChangeWhatTheyNameAndAWrongArgumentChangesNothing()
	{
		// A non-number, a missing argument and a decimal must each leave the value unchanged.
		Boot(save => { save.LanderPlatform = 10; save.MaxLanderPlatform = 10; });
		var save = SaveGame.Instance;
		Run("setcoins 120");
		Assert.Equal(120, save.Coins);
		Run("setcoins abc");
		Run("setcoins");
		Run("setcoins 1.5");
		Assert.Equal(120, save.Coins);

		Run("setcombo 7");
		Assert.Equal(7, save.Combo);
		// Setting the combo also raises BestCombo.
		Assert.Equal(7, save.BestCombo);
		Run("setcombo x");
		Run("setcombo");
		Assert.Equal(7, save.Combo);

		Run("setplatform 15");
		Assert.Equal(15, save.LanderPlatform);
		Assert.Equal(15, save.MaxLanderPlatform);
		Run("setplatform 12");
		// A lower platform moves the current one back to 12 but keeps the maximum at 15.
		Assert.Equal((12, 15), (save.LanderPlatform, save.MaxLanderPlatform));
		Run("setplatform twelve");
		Run("setplatform");
		Assert.Equal(12, save.LanderPlatform);

		Run("toggleui");
		Assert.False(Gui.Views.gameObject.activeSelf);
		Run("toggleui");
		Assert.True(Gui.Views.gameObject.activeSelf);

		Run("showachievements");
		Run("showleaderboard");
		// Only the Play calls starting with "Show" are compared, in the order they were sent.
		Assert.Equal(new[] { "ShowAchievementsUI", "ShowLeaderboardUI LEADERBOARD_ID_PLACEHOLDER" }, Play.Sent.Where(s => s.StartsWith("Show")));
	}

	[Fact]
	public void SelfieRouteSendsATakenPhotoElse404()
	{
		Boot();
		Assert.Equal(404, Get("/selfies/Milestone1").status);
		var png = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
		File.WriteAllBytes(Selfies.GetPath("Milestone1"), png);
		Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "selfies", "sub"));
		File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "selfies", "sub", "Milestone1.png"), png);
		var (status, body) = Get("/selfies/Milestone1");
		Assert.Equal(200, status);
		Assert.Equal(png, body);
		// An encoded slash reaching a file that exists in a subfolder, an encoded "..", and an
		// empty name all get 404.
		Assert.Equal(404, Get("/selfies/sub%2FMilestone1").status);
		Assert.Equal(404, Get("/selfies/%2E%2E").status);
		Assert.Equal(404, Get("/selfies/").status);
	}

	[Fact]
	public void ScreenshotMilestonesTakesTheMilestoneSelfies()
	{
		Boot();
		Run("screenshotmilestones");
		var first = Milestones.List[0].SceneName;
		Assert.True(Host.RunUntil(() => Selfies.Exists(first), 30), "no selfie taken");
		// After the command, the GUI camera stays off.
		Assert.False(Gui.Instance.GuiCamera.enabled);
	}

	[Fact]
	public void AComboUnlockIsSavedAndReportedOnceAndCountedInTheMenu()
	{
		Boot(save => { save.LanderPlatform = 12; save.MaxLanderPlatform = 12; save.SupplyBoxCount = 1; save.Combo = 5;
			save.SupplyBoxLandingTime = DateTime.Now.AddDays(1); });
		LandOnNext();
		// A combo of 5 plus one landing gives 6.
		Assert.Equal(6, SaveGame.Instance.Combo);
		Assert.Contains("Achievement[Combo6]", PlayerPrefs.GetString("savegame"));
		Assert.Contains("ReportScore LEADERBOARD_ID_PLACEHOLDER 6", Play.Sent);
		GameRun.Tap(Gui.Views.ComboCounter.Button);
		Assert.Contains("ShowLeaderboardUI LEADERBOARD_ID_PLACEHOLDER", Play.Sent);
		Achievements.AchievementManager.Instance.Combo6();
		// Calling Combo6 again must not send a second report.
		Assert.Single(Play.Sent, "ReportProgress Combo6 100");
		Assert.Equal(1, Achievements.AchievementManager.Instance.AchievedCount);

		var menu = Gui.Views.MenuPlatform;
		Game.Instance.MainCamera.JumpToTarget();
		Assert.True(Host.RunUntil(() => menu.MenuButton.gameObject.activeInHierarchy, 3), "the menu did not show");
		GameRun.Tap(menu.MenuButton);
		// The menu shows one achieved out of its total.
		Assert.Equal("1/11", menu.AchievementText.text);
	}

	[Fact]
	public void ProgressSurvivesARestartAndTheCloudSaveWithMorePlayTimeWins()
	{
		Boot(save =>
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Cloud("savegame")));
			// The cloud save holds 500 seconds of play time. The first line of its meta file holds
			// the same time in ticks. Both are written before start so sign-in loads them.
			File.WriteAllText(Cloud("savegame"), "{\"landerPlatform\":20,\"maxLanderPlatform\":20,\"coins\":77,\"PlayTime\":500}");
			File.WriteAllText(Cloud("savegame.meta"), TimeSpan.FromSeconds(500).Ticks + "\n");
		});
		var save = SaveGame.Instance;
		Assert.True(GooglePlayManager.Instance.LoggedIn);
		Assert.Equal((20, 77), (save.LanderPlatform, save.Coins));

		Run("setcoins 120");
		LandOnNext();
		Run("setcombo 3");
		Restart();
		// After the restart, coins and the landed platform are kept, but the combo is 0.
		Assert.Equal((21, 120, 0), (save.LanderPlatform, save.Coins, save.Combo));
		Assert.Contains("\"coins\":120", File.ReadAllText(Cloud("savegame")));
		// The meta's first line, read as ticks, must now exceed 500 seconds.
		Assert.True(TimeSpan.FromTicks(long.Parse(File.ReadAllLines(Cloud("savegame.meta"))[0])).TotalSeconds > 500);

		// Only a cloud copy with strictly more play time replaces the local one.
		save.Load("{\"coins\":5,\"PlayTime\":" + save.PlayTime + "}");
		Assert.Equal(120, save.Coins);
		save.Load("{\"coins\":5,\"PlayTime\":" + (save.PlayTime + 1) + "}");
		Assert.Equal(5, save.Coins);

		// A reset while signed in: the reload loads no cloud copy, and the next save writes the cleared one.
		for (int i = 0; i < 6; i++) { InputDevice.Tap(new Vector2(50, 1050)); Host.Run(3); }
		// The reset reloads the scenes, so the test waits for the same ready state as Restart.
		Assert.True(Host.RunUntil(() => Game.HasInstance() && Game.Instance.Ready && !SceneManager.GetSceneByName("Splash").IsValid(), 20));
		Assert.Equal((1, 0), (save.LanderPlatform, save.Coins));
		// The reload leaves a single GooglePlayManager.
		Assert.Single(UnityEngine.Object.FindObjectsOfType<GooglePlayManager>());
		LandOnNext();
		Restart();
		// Landing once and restarting gives platform 2 with 0 coins, so the cleared save was
		// written and read back.
		Assert.Equal((2, 0), (save.LanderPlatform, save.Coins));
	}

	[Fact]
	public void AnUnreadableCloudSaveKeepsTheLocalOne()
	{
		Boot(save => save.Coins = 30);
		// Truncated JSON leaves the local 30 coins.
		SaveGame.Instance.Load("{\"coins\":");
		Assert.Equal(30, SaveGame.Instance.Coins);
	}

	[Fact]
	public void ACodeResultRaisesProgressAddsCoinsAndCharactersAndClearingResets()
	{
		Boot(save => { save.LanderPlatform = 20; save.MaxLanderPlatform = 20; save.Coins = 10; });
		var save = SaveGame.Instance;
		// The key is spelled "platfrom" as the command reads it. Coins add up: 10 + 50 + 40 = 100.
		// The second code's platform 5 does not lower the maximum of 30, and "not json" changes
		// nothing.
		global::Boot.Command("code {\"platfrom\":30, \"loop_number\":1, \"coins\":50, \"characters\":[\"Kite\",\"Dash\"]}");
		global::Boot.Command("code {\"platfrom\":5,\"coins\":40}");
		global::Boot.Command("code not json");
		Assert.Equal((30, 1, 100), (save.MaxLanderPlatform, save.MaxLoop, save.Coins));
		Assert.True(save.CharacterOwned("Kite") && save.CharacterOwned("Dash") && !save.CharacterOwned("Rocket"));
		Assert.Contains("\"coins\":100", PlayerPrefs.GetString("savegame"));

		// Clearing removes the prefs key and resets to platform 1 with no coins or characters.
		SaveGame.ClearSaveGame();
		Assert.False(PlayerPrefs.HasKey("savegame"));
		Assert.Equal((1, 1, 0), (save.LanderPlatform, save.MaxLanderPlatform, save.Coins));
		Assert.False(save.CharacterOwned("Kite"));
	}
}
