using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The build's scene list, in order: "Splash" (0), "Game", each character's lander scene, each
/// world scene, each milestone scene. Each builder makes the shortest set of objects that the
/// game's code dereferences, with blank placeholder art.
/// </summary>
public static class BuildScenes
{
	public static readonly string[] Worlds = { "World", "World2" };

	/// <summary>Tool components named as start arguments go on the player's lander.</summary>
	public static string[] Tools = new string[0];

	public static void Register(params string[] tools)
	{
		Tools = tools;
		// The project's physics settings: the gravity the landers and the autopilots' flight plans are made for,
		// and a lander that passes through the pieces of its last crash.
		Physics.gravity = new Vector3(0, -4, 0);
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Lander"), LayerMask.NameToLayer("ExplodedCharacter"));
		Host.RegisterScene("Splash", Splash);
		Host.RegisterScene("Game", Game);
		foreach (var character in Characters.Instance.SerializeList)
		{
			var c = character;
			Host.RegisterScene(c.SceneName, () => LanderScene.Build(c));
		}
		foreach (var world in Worlds)
		{
			var w = world;
			Host.RegisterScene(w, () => GameWorld.BuildWorld(w));
		}
		foreach (var milestone in Milestones.List)
		{
			var m = milestone;
			Host.RegisterScene(m.SceneName, () => MilestoneScene.Build(m));
		}
	}

	static void Splash()
	{
		var splash = SceneKit.Obj<Splash>("Splash");
		var camera = SceneKit.Obj<Camera>("SplashCamera", splash.transform, new Vector3(0, 0, -10));
		camera.orthographic = true;
		SceneKit.Art(SceneKit.Obj("Logo", splash.transform), new Vector3(17.8f, 10, 0.1f));
	}

	static void Game()
	{
		var root = SceneKit.Obj("Game");
		var game = root.AddComponent<Game>();
		foreach (var type in new[] { typeof(Jobs), typeof(GameInput), typeof(LocalNotifications), typeof(Achievements.AchievementManager),
			typeof(SupersonicManager), typeof(Purchaser), typeof(Arrival), typeof(CUDLR.Server), typeof(ResetTrigger) })
			root.AddComponent(type);
		SceneLife.Game(root);

		game.Mixer = new AudioMixer();
		game.Mixer.SetFloat("masterPitch", 1);
		game.Mixer.SetFloat("thrusterVolume", -6);
		game.DefaultSunFlare = new Flare();
		game.StartPosition = SceneKit.Obj("StartPosition", root.transform).transform;
		game.Bounce = SceneKit.Sound("BounceSound", root.transform);

		var rig = SceneKit.Obj("MainCamera", root.transform, new Vector3(0, 3, -12));
		rig.tag = "MainCamera";
		var camera = rig.AddComponent<Camera>();
		camera.fieldOfView = 40;
		camera.farClipPlane = 1000;
		rig.AddComponent<CameraHorizontalFov>();
		rig.AddComponent<FlareLayer>();
		rig.AddComponent<AudioListener>();
		var shake = rig.AddComponent<Animation>();
		foreach (var clip in new[] { "shake1", "shake2", "shake3" })
			shake.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
		game.MainCamera = rig.AddComponent<MainCamera>();
		// The course's platforms stand from y 1.3 up: the view's bottom may go as low as on the last platform.
		game.MainCamera.MinY = game.MainCamera.LastPlatformMinY;

		var compose = SceneKit.Obj<Camera>("ComposeCamera", root.transform);
		var background = SceneKit.Obj("Background", compose.transform);
		SceneKit.Art(background, new Vector3(4, 3, 0.1f));
		background.AddComponent<MoveToCameraCorner>().Camera = compose;
		game.ComposeCamera = compose;

		var inset = SceneKit.Obj<Camera>("CharacterCamera", root.transform, new Vector3(0, 0, -10));
		inset.enabled = false;
		inset.rect = new Rect(0.75f, 0.7f, 0.2f, 0.25f);
		var characterCamera = inset.gameObject.AddComponent<CharacterCamera>();
		characterCamera.Camera = inset;
		characterCamera.Arrow = SceneKit.Obj("Arrow", root.transform, Vector3.zero, false).transform;
		game.CharacterCamera = inset;

		GameWorld.BuildLooks(root.transform);
		GameWorld.Build(game);
		GameGui.Build(camera);
	}
}
