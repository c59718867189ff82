/*
 * Debug console commands and one HTTP route, registered through CUDLR attributes. The integer
 * commands write the parsed first argument into SaveGame and do nothing when it is missing or not
 * an integer. The route serves PNGs from the selfie folder by file name. The milestone coroutine
 * loads every milestone scene not yet loaded, then for each character visits each milestone's
 * platform and drives each selfie trigger there to a finished picture. It is started on
 * Jobs.Instance because Commands is not a MonoBehaviour.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CUDLR;
using Achievements;
using UnityEngine.SceneManagement;
using System.Linq;
using System.IO;

/*
 * A debug console command collection.
 */
public class Commands
{
	[Command("setcombo", "", true)]
	public static void SetCombo(string[] args)
	{
		int combo = 0;
		if (args.Length <= 0)
			return;
		if (!int.TryParse(args[0], out combo))
			return;
		SaveGame.Instance.Combo = combo;
	}

	[Command("toggleui", "", true)]
	public static void ToggleUi()
	{
		Gui.Views.gameObject.SetActive(!Gui.Views.gameObject.activeSelf);
	}

	[Command("showachievements", "", true)]
	public static void ShowAchievementsUI()
	{
		AchievementManager.Instance.ShowAchievementUI(() => { });
	}

	[Command("screenshotmilestones", "", true)]
	public static void ScreenshotMilestonesCommand()
	{
		Jobs.Instance.StartCoroutine(ScreenshotMilestones());
	}

	[Command("setplatform", "", true)]
	public static void SetPlatform(string[] args)
	{
		int platform = 0;
		if (args.Length <= 0)
			return;
		if (!int.TryParse(args[0], out platform))
			return;

		SaveGame.Instance.LanderPlatform = platform;
		// Only ever raises the maximum: with max 3, setplatform 5 makes it 5, while setplatform 2
		// leaves it 3.
		if (SaveGame.Instance.MaxLanderPlatform < SaveGame.Instance.LanderPlatform)
			SaveGame.Instance.MaxLanderPlatform = SaveGame.Instance.LanderPlatform;
	}

	[Command("setcoins", "", true)]
	public static void SetCoins(string[] args)
	{
		int coins = 0;
		if (args.Length <= 0)
			return;
		if (!int.TryParse(args[0], out coins))
			return;
		SaveGame.Instance.Coins = coins;
	}

	[Route("^/selfies/(.*)$", "(GET|HEAD)", true)]
	public static void downloadSelfie(RequestContext context)
	{
		var name = context.match.Groups[1].ToString();
		// Rejects a name with any directory part or a dot entry, so only a file directly inside
		// the selfie folder can be named; for example, ../x.png gets a 404.
		if (name != Path.GetFileName(name) || name == "." || name == "..")
		{
			context.Response.StatusCode = 404;
			return;
		}
		context.Response.WriteFile(Selfies.GetPath(name), "image/png", true);
	}

	public static IEnumerator ScreenshotMilestones()
	{
		Milestones.Reload();
		Characters.Reload();

		var operations = new List<AsyncOperation>();
		foreach (var milestone in Milestones.List)
		{
			// Each such scene is loaded additively once and flagged, so a later run does not load
			// it again.
			if (!milestone.Loaded)
			{
				var operation = SceneManager.LoadSceneAsync(milestone.SceneName, LoadSceneMode.Additive);
				if (operations != null && operation != null)
				{
					operations.Add(operation);
				}
				milestone.Loaded = true;
			}
		}
		// wait for scenes to load
		while (operations != null && operations.Find((o) => !o.isDone) != null)
		{
			yield return null;
		}

		// The GUI camera stays off for the whole capture and is turned back on after the last
		// character.
		Gui.Instance.GuiCamera.enabled = false;
		foreach (var character in Characters.List)
		{
			Game.Instance.LoadCharacter(character.Name);
			yield return new WaitForSeconds(1);
			var milestoneIndex = 1;
			foreach (var milestone in Milestones.List)
			{
				Game.Instance.CurrentLander.Animator.SetBool("flying", true);
				var scene = SceneManager.GetSceneByName(milestone.SceneName);
				// Selfie triggers are gathered from the first root object of the milestone scene
				// and everything below it.
				var selfies = scene.GetRootGameObjects()[0].GetComponentsInChildren<SelfieTrigger>().ToList();

				var platformIndex = milestone.Platform;
				// The platform is written before the lander reset and reoffset, so they run with
				// this milestone's platform.
				SaveGame.Instance.LanderPlatform = platformIndex;
				Debug.Log(platformIndex);

				Game.Instance.CurrentLander.Reset();
				Game.Instance.Reoffset();
				Game.Instance.MainCamera.JumpToTarget();
				Game.Instance.CurrentLander.CustomMovement = true;
				var time = Time.realtimeSinceStartup;
				// Keeps the camera on the lander for at least one real-time second, and longer
				// until the base terrain is ready and the platform generator has this platform's
				// instance.
				while (Time.realtimeSinceStartup - time < 1 ||
						!WorldGenerator.Instance.BaseTerrain.Ready() ||
					   WorldGenerator.Instance.PlatformGenerator.GetInstance(platformIndex) == null)
				{
					Game.Instance.MainCamera.JumpToTarget();
					yield return null;
				}
				Game.Instance.CurrentLander.CustomMovement = false;
				yield return null;
				foreach (var selfie in selfies)
				{
					if (selfie.SelfieArea != null)
					{
						selfie.SelfieArea.Hide();
					}
					Game.Instance.CurrentLander.Animator.SetBool("flying", true);
					var coroutine = selfie.SelfieMoment();
					// Steps the selfie coroutine by hand once per frame, pressing the picture
					// button whenever it has a handler, until the selfie view is visible.
					while (!Gui.Views.Selfie.Visible)
					{
						if (Gui.Views.SelfieCamera.TakePictureButton.Click != null)
						{
							Gui.Views.SelfieCamera.TakePictureButton.Click();
						}
						coroutine.MoveNext();
						yield return null;
					}
					// Then runs the coroutine to its end, hiding the selfie view on every
					// remaining step.
					while (coroutine.MoveNext())
					{
						Gui.Views.Selfie.Hide();
						yield return null;
					}
				}
				milestoneIndex++;
			}
		}
		Gui.Instance.GuiCamera.enabled = true;
	}
}
