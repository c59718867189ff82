/*
 * These xUnit tests drive the live game through Host, which steps the engine, and through GameRun,
 * which starts a new run. Each test starts a run with GameRun.Start, which can edit the save first
 * and put tools on the lander by name. It then polls with Until until the game reaches a state,
 * and fails on timeout. The game and save singletons are read through the Lander and Save
 * properties, so after a restart or character switch they refer to the current run's objects. The
 * tests cover the autopilots, float and coin placement, second-world visuals, course props and the
 * save-wipe gesture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Thrust = AutoLander2.Thrust;

/// <summary>J20 autopilots, J22 world looks, J24 scene life.</summary>
public class ToolTests
{
	/// <summary>
	/// Read on every access rather than cached, because each StartWith or LoadCharacter replaces
	/// the lander.
	/// </summary>
	static Lander Lander { get { return Game.Instance.CurrentLander; } }
	static SaveGame Save { get { return SaveGame.Instance; } }

	/// <summary>
	/// Host.RunUntil returns false when the condition is still unmet after the given seconds, and
	/// that fails the assertion with the optional message.
	/// </summary>
	static void Until(Func<bool> condition, float seconds, string message = null)
	{
		Assert.True(Host.RunUntil(condition, seconds), message);
	}

	/// <summary>The start with the named tools on the lander (they go on once the splash is gone).</summary>
	static void StartWith(Action<SaveGame> setup, params string[] tools)
	{
		// Entries after the first tool may be tool names or "Type.Member=Value" arguments, but
		// tools[0] must be a component type name.
		GameRun.Start(setup, tools);
		// Looks up tools[0] as a type in the game's assembly and waits up to one second until that
		// component is on the lander.
		Until(() => Lander.gameObject.GetComponent(typeof(Lander).Assembly.GetType(tools[0])) != null, 1);
	}

	static Platform PlatformAt(int index)
	{
		// Returns the Platform on the generator's instance for this course index; the tests only
		// ask for indices whose instance already exists.
		return WorldGenerator.Instance.PlatformGenerator.GetInstance(index).GetComponent<Platform>();
	}

	[Fact]
	public void AutoLander2LandsOnPlatforms2And3AndThePositionerPlacesCoinsAndFloatsAlongThePlan()
	{
		StartWith(null, "AutoLander2", "FloatCoinPositioner");
		// With FloatCoinPositioner present, the normal CoinGenerator is expected to be switched
		// off.
		Assert.False(UnityEngine.Object.FindObjectOfType<CoinGenerator>().enabled);
		// Leaving the platform means the autopilot has launched, so its flight plan exists and can
		// be read.
		Until(() => !Game.Instance.OnPlatform, 2);
		var plan = Lander.GetComponent<AutoLander2>().CurrentFlightPlan.Result;
		Host.Run(2);
		var coins = GameObject.Find("TempCoins").GetComponentsInChildren<Coin>();
		Assert.NotEmpty(coins);
		// Every coin must sit at least 2 units inside the plan's horizontal span, measured from
		// both its start and its target.
		Assert.All(coins, c => Assert.InRange(c.transform.position.x, plan.StartPosition.x + 2, plan.TargetPosition.x - 2));
		Assert.NotEmpty(GameObject.Find("TempFloats").GetComponentsInChildren<Bounce>());
		Until(() => Save.LanderPlatform == 3, 12);
		Assert.Equal(0, Save.Deaths);
	}

	[Fact]
	public void FloatsKeepClearOfTheReferencePlansPath()
	{
		StartWith(null, "AutoLander2", "FloatCoinPositioner");
		Until(() => !Game.Instance.OnPlatform, 2);
		var positioner = Lander.GetComponent<FloatCoinPositioner>();
		var plan = Lander.GetComponent<AutoLander2>().CurrentFlightPlan;
		// The clone, raised 1.5 units, becomes the reference plan passed as the last argument of
		// CreatePositions. Floats must avoid its path, not the real one.
		var shifted = plan.Result.Clone();
		shifted.StartPosition += Vector3.up * 1.5f;
		positioner.FloatCount = 10;
		var floats = new List<Vector3>();
		positioner.CreatePositions(plan, new List<Vector3>(), floats, new AutoLander2.FlightPlan { Thrusts = plan.Thrusts, Result = shifted });
		Assert.NotEmpty(floats);

		// The reference path's colliders, switched on again, touch no float.
		int test2 = LayerMask.NameToLayer("LanderTest2");
		// Passing true also returns inactive colliders. Only those on the LanderTest2 layer are
		// switched back on, so the probe sees the reference path alone.
		foreach (var c in GameObject.Find("TempColliders").GetComponentsInChildren<Collider>(true))
			if (c.gameObject.layer == test2) c.gameObject.SetActive(true);
		// The radius is the float prefab collider's half-width, scaled by FloatRadiusFactor. The 1
		// << test2 mask limits CheckSphere to the reference path's layer.
		float radius = positioner.FloatGenerator.Prefab.GetComponent<Collider>().bounds.extents.x * positioner.FloatRadiusFactor;
		Assert.All(floats, f => Assert.False(Physics.CheckSphere(f, radius, 1 << test2)));
	}

	[Fact]
	public void ToolArgumentsSetTheStrategyTheRecordedPlansFlyANewGameAndEvolveLands()
	{
		// The "AutoLander2.CurrentStrategy=PlayRecorded" entry sets that member instead of adding
		// a component, which is why no positioner appears.
		StartWith(null, "AutoLander2", "AutoLander2.CurrentStrategy=PlayRecorded");
		Assert.Null(Lander.GetComponent<FloatCoinPositioner>());
		Until(() => Save.LanderPlatform == 7, 60);
		Assert.Equal(0, Save.Deaths);

		// Restarting replaces the run, so this second flight starts from platform 2. The
		// MaxSteps=20 argument limits the evolving search.
		StartWith(s => { s.LanderPlatform = 2; s.MaxLanderPlatform = 2; }, "AutoLander2", "AutoLander2.CurrentStrategy=Evolve", "AutoLander2.CurrentMutation=AddThrust", "AutoLander2.MaxSteps=20");
		Assert.Equal(AutoLander2.Mutation.AddThrust, Lander.GetComponent<AutoLander2>().CurrentMutation);
		Until(() => Save.LanderPlatform == 3, 12);
		Assert.Equal(0, Save.Deaths);
	}

	[Fact]
	public void AutoLanderSearchesItsThrustAndLandsOnPlatform2()
	{
		StartWith(null, "AutoLander");
		var auto = Lander.GetComponent<AutoLander>();
		auto.DebugDraw = false;
		auto.FrameSkip = 4;
		Until(() => Save.LanderPlatform == 2, 8);
		Assert.Equal(0, Save.Deaths);
	}

	[Fact]
	public void AutoLander2CoroutineSpreadsItsSearchOverFramesThenLands()
	{
		StartWith(s => { s.LanderPlatform = 2; s.MaxLanderPlatform = 2; }, "AutoLander2Coroutine");
		Until(() => Save.LanderPlatform == 3, 12);
	}

	[Fact]
	public void ForwardLanderDrivesTheInvincibleLanderWhileTrajectoryDrawAndCameraPanRun()
	{
		StartWith(s => { s.LanderPlatform = 2; s.MaxLanderPlatform = 2; }, "ForwardLander", "TrajectoryDraw", "CameraPan");
		int exceptions = 0;
		// The callback counts only LogType.Exception entries, so the tool runs produce no
		// unhandled errors. It is removed in finally so later tests are not affected.
		Application.LogCallback count = (m, s, type) => { if (type == LogType.Exception) exceptions++; };
		Application.logMessageReceived += count;
		try
		{
			Assert.True(Lander.Invincible && Lander.CustomMovement && Game.Instance.MainCamera.CustomMovement);
			// Adding Game.Instance.Offset gives the lander's course position, so the check also
			// holds if the world is re-centred during the second.
			float x = Game.Instance.Offset + Lander.transform.position.x, t = Time.fixedTime;
			Host.RunSeconds(1);
			// The expected advance is 2 units per fixed step. For example, a 1 s run at a 0.02 s
			// step gives 50 steps and +100 units, checked to one decimal place.
			Assert.Equal(x + 2 * MathF.Round((Time.fixedTime - t) / Time.fixedDeltaTime), Game.Instance.Offset + Lander.transform.position.x, 1);
			Assert.False(Lander.IsDead);
			Assert.Equal(0, exceptions);
		}
		finally { Application.logMessageReceived -= count; }
	}

	[Fact]
	public void PlanCostThrustScheduleMutationsAndRecordedPlans()
	{
		// The autopilot is added by hand and kept disabled with Launch false, so the test can call
		// its planning methods without the lander flying.
		GameRun.Start();
		var auto = Lander.gameObject.AddComponent<AutoLander2>();
		auto.enabled = false;
		auto.Launch = false;
		auto.Init();
		var start = Lander.transform.position;
		var target = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(2) + auto.TargetOffset;
		// Scores a thrust list from the fixed start position against any target, so the same plan
		// can be measured against shifted targets.
		Func<Thrust[], Vector3, AutoLander2.FlightPlanResult> cost = (t, at) => auto.GetFlightPlanResult(Lander, start, new AutoLander2.FlightPlan { Thrusts = t }, at, null);

		// Fuel counts thrusting frames once, both thrusters or one; a long fall hits the ground too fast.
		Assert.Equal(17, cost(new[] { new Thrust(10, true, true), new Thrust(5, false, false), new Thrust(7, true, false) }, target).Fuel);
		var fall = cost(new[] { new Thrust(300, false, false) }, target);
		// A finite CollideTime means the falling lander hit something, and a positive Velocity
		// means it was still too fast on impact.
		Assert.True(fall.CollideTime < float.PositiveInfinity && fall.Velocity > 0 && fall.Fuel == 0);

		// The search lands within the tolerance; a horizontal miss beyond it costs 100 a unit.
		auto.Optimize(Lander, target, null);
		var best = auto.CurrentFlightPlan;
		Assert.True(best.Result.Distance == 0 && best.Result.Velocity == 0 && best.Result.CollideTime == float.PositiveInfinity);
		// Fuel equals the frame sum of all steps with either side on. In the cost check above, 10
		// + 7 = 17, while the 5 idle frames add nothing.
		Assert.Equal(best.Thrusts.Where(t => t.Left || t.Right).Sum(t => t.Frames), best.Result.Fuel);
		float miss10 = cost(best.Thrusts, target + Vector3.right * 10).Distance, miss11 = cost(best.Thrusts, target + Vector3.right * 11).Distance;
		// Measured against targets moved 10 and 11 units right, the miss cost falls in 810–1000
		// and rises by 100 for the extra unit.
		Assert.InRange(miss10, 810, 1000);
		Assert.Equal(100, miss11 - miss10, 1);

		// Mutations: direction steps keep each thrust's sides; adding thrusts leaves no empty one.
		var baseThrusts = best.Thrusts.Where(t => t.Frames > 0).ToArray();
		auto.BaseFlightPlans = new[] { new AutoLander2.FlightPlan { Thrusts = baseThrusts } };
		auto.MaxSteps = 20;
		foreach (var mutation in new[] { AutoLander2.Mutation.RandomDirection, AutoLander2.Mutation.RandomKeepDirection, AutoLander2.Mutation.AddThrust })
		{
			auto.CurrentMutation = mutation;
			auto.Optimize(Lander, target, null);
			var mutated = auto.CurrentFlightPlan.Thrusts;
			// AddThrust may change the step list but must leave no zero-frame step. The other
			// mutations must keep the (Left, Right) sequence exactly.
			if (mutation == AutoLander2.Mutation.AddThrust) Assert.All(mutated, t => Assert.True(t.Frames > 0));
			else Assert.Equal(baseThrusts.Select(t => (t.Left, t.Right)), mutated.Select(t => (t.Left, t.Right)));
			Assert.Equal(0, auto.CurrentFlightPlan.Result.Distance);
		}

		// Evaluating a set plan keeps it, and the fixed steps follow it: frame counting starts at 1.
		auto.CurrentStrategy = AutoLander2.Strategy.EvaluateCurrent;
		auto.CurrentFlightPlan = new AutoLander2.FlightPlan { Thrusts = new[] { new Thrust(2, true, false), new Thrust(3, false, true) } };
		auto.Optimize(Lander, target, null);
		Assert.Equal(5, auto.CurrentFlightPlan.Result.Fuel);
		Lander.Launch();
		auto.enabled = true;
		var seen = new List<string>();
		// Host.Step does not always advance fixed time, so input is only sampled when
		// Time.fixedTime changes, giving one entry per physics step.
		for (float last = Time.fixedTime; seen.Count < 7; Host.Step())
			if (Time.fixedTime != last)
			{
				last = Time.fixedTime;
				seen.Add(GameInput.Instance.Left ? "L" : GameInput.Instance.Right ? "R" : "-");
			}
		// The last seven samples must read L, L, R, R, R and then idle. This shows the 2-frame
		// left and 3-frame right steps start on the first fixed step and stop afterwards.
		Assert.Equal("LLRRR--", string.Concat(seen).Substring(seen.Count - 7));
	}

	[Fact]
	public void TheSecondWorldTurnsSkyStarsLightAndAmbientOffAndSwapsFlareAndTextures()
	{
		GameRun.Start();
		var dome = GameObject.Find("Game/SkyCamera/SkyDome");
		// A sky-dome part counts as shown when its first child is active.
		Func<string, bool> shows = part => dome.transform.Find(part).GetChild(0).gameObject.activeSelf;
		var light = GameObject.Find("Game/Light").GetComponent<Light>();
		var ambient = GameObject.Find("Game/Ambient").GetComponent<AudioSource>();
		var flare = UnityEngine.Object.FindObjectOfType<LensFlare>();
		Func<Texture> platformTexture = () => PlatformAt(2).GetComponent<Renderer>().sharedMaterial.GetTexture("_MainTex");
		Assert.True(shows("Clouds") && shows("Stars") && light.enabled && ambient.enabled);
		Assert.Same(Game.Instance.DefaultSunFlare, flare.flare);
		Assert.Same(Game.Instance.CurrentCustomizer.FrontPalette, platformTexture());

		// Loading the "Kite" character switches the customizer to World2. The wait also needs
		// platform 2 to be regenerated before the textures are compared.
		Game.Instance.LoadCharacter("Kite");
		Until(() => Game.Instance.CurrentCustomizer.name == "World2" && WorldGenerator.Instance.PlatformGenerator.GetInstance(2) != null, 3);
		var world2 = Game.Instance.CurrentCustomizer;
		Assert.False(shows("Clouds") || shows("Stars") || light.enabled || ambient.enabled);
		Assert.Same(world2.SunFlare, flare.flare);
		Assert.Same(world2.FrontPalette, platformTexture());
		Assert.Same(world2.SkyGradient, dome.transform.Find("MediaEsfera").GetComponent<Renderer>().sharedMaterial.GetTexture("_MainTex"));
		Assert.Same(world2.FrontPalette, Lander.MeshObject.GetComponent<Renderer>().sharedMaterial.GetTexture("_MainTex"));
	}

	[Fact]
	public void PlatformsSkyFloorAndPlantsLiveInTheCourse()
	{
		GameRun.Start(s => { s.LanderPlatform = 2; s.MaxLanderPlatform = 2; });
		// Lights show the loop count, one more on a reached platform; an antenna stays on (Android).
		Func<Platform, int> lit = p => Array.FindIndex(p.LightSequence, l => l.activeSelf);
		// FindIndex returns the first lit light, or -1 when none is lit. The reached platform 2
		// shows index 1 and platform 3 shows index 0.
		Assert.Equal((1, 0), (lit(PlatformAt(2)), lit(PlatformAt(3))));
		Assert.True(PlatformAt(3).transform.Find("Antenna").gameObject.activeSelf);

		// The sky scrolls with time; the sea's gradient follows the ground under the camera.
		Host.RunSeconds(1);
		var sky = GameObject.Find("Game/SkyCamera/SkyDome/MediaEsfera").GetComponent<Renderer>().material;
		// The offset advances 0.1 per second and wraps at 1. For example, at 12.3 s it is 1.23 % 1
		// = 0.23, checked to three decimals.
		Assert.Equal(Time.time * 0.1f % 1, sky.GetFloat("_Offset"), 3);
		var sea = UnityEngine.Object.FindObjectOfType<FloorGradientUpdate>();
		Assert.NotEqual(new Vector4(), sea.GetComponent<Renderer>().material.GetVector("_FloorReference"));

		// Each small plant shows one bush. Reused from the pool, a plant takes its berry's pose, and puts
		// the berry back there (held still) each time it is pooled again.
		var plant = UnityEngine.Object.FindObjectOfType<SmallPlantGenerator>().CurrentInstances[0].GetComponent<Chooser>();
		Assert.Single(plant.Options, o => o.activeSelf);
		var fruit = plant.transform.Find("Berry");
		// Deactivating and reactivating mimics a pool return and reuse; the berry's resting local
		// position is read after that cycle.
		plant.gameObject.SetActive(false);
		plant.gameObject.SetActive(true);
		var rest = fruit.localPosition;
		fruit.localPosition = rest + Vector3.down;
		// After the berry is moved down, pooling the plant again must restore that position and
		// make the Rigidbody kinematic. Reuse then lets it move again.
		plant.gameObject.SetActive(false);
		Assert.True(rest == fruit.localPosition && fruit.GetComponent<Rigidbody>().isKinematic);
		plant.gameObject.SetActive(true);
		Assert.False(fruit.GetComponent<Rigidbody>().isKinematic);

		// Falling fast onto platform 3: its alarm plays and its lights go out.
		Game.Instance.OnPlatform = false;
		// OnPlatform is cleared first and the lander is placed 20 units above platform 3. The fall
		// is then fast enough to set off that platform's alarm.
		Lander.transform.position = Lander.GetPositionInPlatform(3) + Vector3.up * 20;
		Until(() => PlatformAt(3).AlarmSequence.IsPlaying, 6);
		Assert.True(PlatformAt(3).AlarmSound.isPlaying);
		Host.Run(1);
		Assert.Equal(-1, lit(PlatformAt(3)));
	}

	[Fact]
	public void MilestonePropsAndTheOtherWorldsCreaturesRun()
	{
		GameRun.Start(s => { s.CurrentCharacter = "Kite"; s.SelfieTutorialDone = true; });
		// The milestone props are read from the first root object of the loaded Milestone1 scene.
		var milestone = SceneManager.GetSceneByName("Milestone1").GetRootGameObjects()[0].transform;
		var lamp = milestone.Find("Beacon").Find("Lamp").GetComponent<AudioSource>();
		Until(() => lamp.isPlaying, 10, "the beacon did not play");
		Until(() => milestone.Find("Cannon").GetComponent<PlaySoundOnParticleEmit>().AudioSource.isPlaying, 3, "no bang");
		// A ball is fired and goes once no camera sees it.
		AutoDestroyBall ball = null;
		// The lambda assigns ball as it polls, so the found instance is kept for the next wait.
		Until(() => (ball = UnityEngine.Object.FindObjectOfType<AutoDestroyBall>()) != null, 3);
		// Unity's overloaded equality makes a destroyed object compare equal to null, so this
		// waits for the ball to be destroyed.
		Until(() => ball == null, 1);

		// The owl looks at the next platform; the cloud row stays on its grid around the lander.
		var owl = UnityEngine.Object.FindObjectOfType<HeadTurner>();
		Assert.NotEqual(owl.startRotation, owl.Head.localRotation);
		var clouds = UnityEngine.Object.FindObjectOfType<CrossTracker>();
		Assert.InRange(clouds.transform.position.x - Lander.transform.position.x, -8, 8);

	}

	[Fact]
	public void SixQuickTapsInTheTopLeftCornerWipeTheSaveAndRestart()
	{
		GameRun.Start(s => { s.LanderPlatform = 5; s.MaxLanderPlatform = 5; });
		// Taps the screen point (50, 1050) n times, letting Host.Run(gap) pass after each tap.
		Action<int, int> taps = (n, gap) => { for (int i = 0; i < n; i++) { InputDevice.Tap(new Vector2(50, 1050)); Host.Run(gap); } };
		taps(5, 3);
		// The pause between the two groups of five breaks the sequence, so ten taps in total still
		// leave the save untouched.
		Host.Run(20);
		taps(5, 3);
		Assert.Equal(5, Save.LanderPlatform);
		// A sixth quick tap after five completes the gesture, which loads the Splash scene and
		// resets the lander platform to 1.
		taps(1, 3);
		Assert.True(SceneManager.GetSceneByName("Splash").IsValid());
		Until(() => Game.HasInstance() && Game.Instance.Ready, 10);
		Assert.Equal(1, Save.LanderPlatform);
	}
}
