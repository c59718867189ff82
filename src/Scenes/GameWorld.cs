/*
 * Builds the game world's objects in code: default and per-world prefabs, the "WorldGenerator"
 * hierarchy, the sky and lights, and each world scene's WorldCustomizer. Build makes the default
 * prefabs inside a Host.MakePrefabs callback, then the generators that place them: two driven by
 * text resources with fixed course positions, and three spread across the loop at seeded
 * intervals. BuildLooks must run with the Game root, and Build reads game.MainCamera, which
 * BuildScenes.Game assigns before calling either. Every prefab gets a TextureCustomizer that
 * points at the one shared `front` array, and each material comes from Look with blank 4x4
 * textures.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The world: the "WorldGenerator" root of the Game scene (base terrain, two background ranges,
/// the course's platforms, coins and floats from their text resources, plants, small
/// plants and cows), the prefabs it places, the sky and lights that follow the world's
/// customizer, and the world scenes whose first root holds the WorldCustomizer.
/// </summary>
public static class GameWorld
{
	/// <summary>
	/// The names of the text resources that PrePositions loads with Resources.Load; a missing asset
	/// makes Load return null, and reading .text then throws.
	/// </summary>
	public const string PlatformPositions = "PlatformPositions", CoinPositions = "CoinPositions", FloatPositions = "FloatPositions";
	/// <summary>
	/// One size drives the platform's art, its BoxCollider and the label's depth, so the visible
	/// box and the collision box stay equal.
	/// </summary>
	public static readonly Vector3 PlatformSize = new Vector3(2.4f, 0.4f, 1.6f);

	/// <summary>
	/// Every prefab's TextureCustomizer gets this same array instance: the front palette goes into
	/// _MainTex and the game ramp into _LightRamp.
	/// </summary>
	static readonly TextureCustomizer.TextureCustomize[] front = { new TextureCustomizer.TextureCustomize(TextureCustomizer.TextureClass.FrontPalette, "_MainTex"),
		new TextureCustomizer.TextureCustomize(TextureCustomizer.TextureClass.RampGame, "_LightRamp") };

	public static WorldGenerator Build(Game game)
	{
		// Declared outside the callback so the closure can hand the cow prefab back to the cows
		// generator.
		GameObject cow = null;
		Host.MakePrefabs(() =>
		{
			// All the default prefabs share this one "Props" material.
			var look = Look("Props");
			game.DefaultPlatform = Platform("Platform", look);
			game.DefaultCoin = Coin("Coin", look);
			game.DefaultFloat = Float("Float", look);
			game.DefaultPlant = Plant("Plant", null, look);
			game.DefaultSmallPlant = SmallPlant("SmallPlant", look);
			// Whatever the callback has stored here by then is what cows.Cow reads below; if it
			// has not run, the field stays null.
			cow = Cow(look);
		});

		var root = SceneKit.Obj("WorldGenerator");
		var world = root.AddComponent<WorldGenerator>();
		world.BaseTerrain = Terrain<TerrainGenerator>("BaseTerrain", root.transform, 0);
		var terrain = world.BaseTerrain.GetComponent<TerrainGenerator>();
		terrain.FloorMaterial = Look("Floor");
		terrain.TerrainMaterial = Look("Terrain");
		// Far enough back that the slanted faces' boxes stay behind the game plane (z 0).
		world.BackgroundGenerators = new[] { Background("Background1", root.transform, 60, 13, 0), Background("Background2", root.transform, 120, 24, -4) };

		var platforms = PrePositions<PlatformGenerator>("Platforms", root.transform, PlatformPositions);
		// ExtraBounds on the platform generator only; the coin and float generators keep their
		// defaults.
		platforms.ExtraBounds = 10;
		var coins = PrePositions<CoinGenerator>("Coins", root.transform, CoinPositions);
		var floats = PrePositions<FloatGenerator>("Floats", root.transform, FloatPositions);
		floats.MaxAngle = new Vector3(0, 0, 20);
		// Plants come every 4 to 12 units, pushed 1.5 behind the game plane in z. Each spread
		// generator gets its own seed: 1, 2, 3 here and 4 for the bunnies.
		var plants = Spread<PlantGenerator>("Plants", root.transform, 4, 12, new Vector3(0, 0, 1.5f), 1);
		plants.MaxAngle = new Vector3(0, 40, 6);
		plants.gameObject.AddComponent<PlantClearanceDebug>();
		var smallPlants = Spread<SmallPlantGenerator>("SmallPlants", root.transform, 2, 6, new Vector3(0, 0, -1), 2);
		// Raised 0.7, the Cow's pivot height, so the cows stand on the ground.
		var cows = Spread<CowGenerator>("Cows", root.transform, 40, 90, new Vector3(0, 0.7f, 0), 3);
		cows.Cow = cow;
		world.PlatformGenerator = platforms;
		// Platforms, coins and floats appear only in the full list. Only the spread decorations
		// are in ToClearOnPause.
		world.PrefabGenerators = new PrefabGenerator[] { platforms, coins, floats, plants, smallPlants, cows };
		world.ToClearOnPause = new PrefabGenerator[] { plants, smallPlants, cows };

		// The sea below the course: its gradient follows the ground under the camera.
		var sea = SceneKit.Obj("Sea", root.transform, new Vector3(0, -6, 20));
		// 4000 units wide and 200 deep, so the flat strip reaches far beyond the view on every
		// side.
		Paint(SceneKit.Art(sea, new Vector3(4000, 0.1f, 200)), Look("Sea"));
		// This stays null if Build runs before game.MainCamera is set.
		sea.AddComponent<FloorGradientUpdate>().Origin = game.MainCamera != null ? game.MainCamera.transform : null;
		return world;
	}

	/// <summary>
	/// What the world's customizer changes in the Game scene: the sky camera's dome (clouds, stars,
	/// sun), the sun flare that follows it, the light and the ambient sound.
	/// </summary>
	public static void BuildLooks(Transform gameRoot)
	{
		// Placed 2000 units up, far from the course. Depth -10 makes it render before the cameras
		// of higher depth, such as the GUI camera at 10, and it clears to a solid colour.
		var skyCamera = SceneKit.Obj<Camera>("SkyCamera", gameRoot, new Vector3(0, 2000, 0));
		skyCamera.depth = -10;
		skyCamera.clearFlags = CameraClearFlags.SolidColor;
		skyCamera.gameObject.AddComponent<SkyCamera>();
		var dome = SceneKit.Obj("SkyDome", skyCamera.transform);
		dome.AddComponent<SkyGradientAnimator>();
		dome.AddComponent<TextureCustomizer>().Textures = new[] { new TextureCustomizer.TextureCustomize(TextureCustomizer.TextureClass.SkyGradient, "_MainTex") };
		Paint(SceneKit.Art(SceneKit.Obj("MediaEsfera", dome.transform, new Vector3(0, 0, 300)), new Vector3(900, 500, 1)), SceneLife.Sky(Look("Sky")));
		// The moon's offset is local to the rotator dummy, so turning the dummy swings the moon
		// around the dome.
		var moon = SceneKit.Obj("MoonDummy", SceneKit.Obj("MOONRotator_Dummy1", dome.transform).transform, new Vector3(-60, 40, 250));
		Paint(SceneKit.Art(SceneKit.Obj("MaskPlanet", moon.transform), new Vector3(12, 12, 1)), SceneLife.Sky(Look("Moon")));
		var sun = SceneKit.Obj("Sun", dome.transform, new Vector3(50, 30, 250));
		// The sun's renderer is kept so the flare tracker below can follow it.
		var sunRenderer = Paint(SceneKit.Art(sun, new Vector3(10, 10, 1)), Look("Sun"));

		var clouds = SceneKit.Obj("Clouds", dome.transform);
		clouds.AddComponent<SkyEnableCustomizer>();
		for (int i = 0; i < 3; i++)
			Paint(SceneKit.Art(SceneKit.Obj("Cloud" + i, clouds.transform, new Vector3(-80 + 80 * i, 10 + 15 * i, 280)), new Vector3(40, 10, 1)), Look("Cloud"));
		var stars = SceneKit.Obj("Stars", dome.transform);
		stars.AddComponent<StarsEnableCustomizer>();
		for (int i = 0; i < 3; i++)
			Paint(SceneKit.Art(SceneKit.Obj("Star" + i, stars.transform, new Vector3(-100 + 90 * i, 90 - 10 * i, 290)), new Vector3(2, 2, 1)), Look("Star"));

		var flare = SceneKit.Obj("SunFlare", gameRoot);
		flare.AddComponent<LensFlare>();
		flare.AddComponent<FlareCustomizer>();
		var tracker = flare.AddComponent<FlareTracker>();
		// The tracker needs both the sun's renderer and the sky camera that sees it.
		tracker.Track = sunRenderer;
		tracker.SkyCamera = skyCamera;

		var light = SceneKit.Obj<Light>("Light", gameRoot);
		light.type = LightType.Directional;
		// A directional light, so only its rotation matters: 50 degrees down and 30 degrees around
		// y.
		light.transform.rotation = Quaternion.Euler(50, -30, 0);
		light.gameObject.AddComponent<LightEnableCustomizer>();

		var ambient = SceneKit.Sound("Ambient", gameRoot);
		// It loops and plays on awake, so the ambient sound runs as soon as the scene loads.
		ambient.loop = true;
		ambient.playOnAwake = true;
		ambient.gameObject.AddComponent<AmbientEnableCustomizer>();
	}

	/// <summary>
	/// A world scene: its first root holds the WorldCustomizer. "World" keeps every default;
	/// any other world has its own props, no sky, stars, light or ambient sound, its own flare and
	/// hopping bunnies for the lander to pick up.
	/// </summary>
	public static void BuildWorld(string name)
	{
		var root = SceneKit.Obj(name);
		var customizer = root.AddComponent<WorldCustomizer>();
		// Each texture is named after the world, for example "World2_FrontPalette", with the same
		// pattern for the other six.
		customizer.FrontPalette = Texture(name + "_FrontPalette");
		customizer.BackPalette = Texture(name + "_BackPalette");
		customizer.SkyGradient = Texture(name + "_SkyGradient");
		customizer.RampGame = Texture(name + "_RampGame");
		customizer.RampBack = Texture(name + "_RampBack");
		customizer.RampSelf = Texture(name + "_RampSelf");
		customizer.RampMilestone = Texture(name + "_RampMilestone");
		// Starts empty; only non-default worlds replace it with the bunnies generator.
		customizer.PrefabGenerators = new PrefabGenerator[0];
		// The default world stops here with its textures only, so every other setting keeps its
		// default.
		if (name == "World")
			return;

		// A chained assignment that sets all four flags to true.
		customizer.CustomSky = customizer.CustomLight = customizer.CustomAmbient = customizer.HideStars = true;
		customizer.SunFlare = new Flare { name = name + "_SunFlare" };
		var look = Look(name + "Props");
		GameObject bunny = null;
		// Same pattern as Build: bunny is filled by the callback and read when bunnies.Cow is
		// assigned.
		Host.MakePrefabs(() =>
		{
			customizer.Platform = Platform(name + "Platform", look);
			customizer.Coin = Coin(name + "Coin", look);
			customizer.Float = Float(name + "Float", look);
			customizer.SmallPlant = SmallPlant(name + "SmallPlant", look);
			bunny = Bunny(look);
		});
		// The plant is a scene object that the customizer switches off at its Start.
		customizer.Plant = Plant(name + "Plant", root.transform, look);
		// Bunnies are spread more densely than cows (25 to 60 units versus 40 to 90), at the same
		// 0.7 height, with seed 4.
		var bunnies = Spread<CowGenerator>("Bunnies", root.transform, 25, 60, new Vector3(0, 0.7f, 0), 4);
		bunnies.Cow = bunny;
		customizer.PrefabGenerators = new PrefabGenerator[] { bunnies };
		SceneLife.World(root.transform, look);
	}

	// ---- generators ----

	static BaseTerrainGenerator Terrain<T>(string name, Transform parent, float z) where T : TerrainGenerator
	{
		// Adds the concrete T first, then a BaseTerrainGenerator that points to it. Callers get T
		// back through GetComponent on the returned object.
		var go = SceneKit.Obj(name, parent, new Vector3(0, 0, z));
		var generator = go.AddComponent<T>();
		var baseTerrain = go.AddComponent<BaseTerrainGenerator>();
		baseTerrain.TerrainGenerator = generator;
		return baseTerrain;
	}

	static BaseTerrainGenerator Background(string name, Transform parent, float z, float height, float y)
	{
		// Build uses this twice: z 60 with height 13 and no offset, and z 120 with height 24 and a
		// y offset of -4.
		var baseTerrain = Terrain<BackgroundGenerator>(name, parent, z);
		var background = baseTerrain.GetComponent<BackgroundGenerator>();
		background.BackgroundMaterial = Look(name);
		background.HeightScale = height;
		background.Offset = new Vector3(0, y, 0);
		return baseTerrain;
	}

	/// <summary>
	/// A generator over the course positions of a text resource, one entry a line: "x y" for the
	/// platforms (line n is platform n), "platform x y" for coins and floats.
	/// </summary>
	static T PrePositions<T>(string name, Transform parent, string resource) where T : PrePositionsGenerator
	{
		var generator = SceneKit.Obj<T>(name, parent);
		// An empty Ranges array, because these generators take their positions from the resource
		// and not from ranges.
		generator.Ranges = new GenerationRange[0];
		// Blank lines are dropped. Each token is parsed with the invariant culture, so "12.5"
		// reads the same on any device locale.
		var lines = Resources.Load<TextAsset>(resource).text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		generator.PrePosition = ScriptableObject.CreateInstance<PrePosition>();
		generator.PrePosition.Values = new PrePosition.Value[lines.Length];
		for (int i = 0; i < lines.Length; i++)
		{
			var f = Array.ConvertAll(lines[i].Split(' '), v => float.Parse(v, CultureInfo.InvariantCulture));
			int n = f.Length - 2;
			generator.PrePosition.Values[i] = new PrePosition.Value { Position = new Vector3(f[n], f[n + 1]), Enabled = true, Platform = n > 0 ? (int)f[0] : i + 1 };
		}
		return generator;
	}

	/// <summary>A generator over the whole loop, one instance every min to max units.</summary>
	static T Spread<T>(string name, Transform parent, float min, float max, Vector3 offset, int seed) where T : PrefabGenerator
	{
		var generator = SceneKit.Obj<T>(name, parent);
		// A single range from LoopStart to LoopEnd, with a random gap between min and max.
		generator.Ranges = new[] { new GenerationRange { StartX = GameVars.LoopStart, EndX = GameVars.LoopEnd, Distance = new NumberRange { Min = min, Max = max } } };
		generator.Offset = offset;
		generator.Seed = seed;
		return generator;
	}

	// ---- prefabs ----

	/// <summary>The platform: its Platform sits on the root, which holds the collider, on layer Platform.</summary>
	static GameObject Platform(string name, Material look)
	{
		var go = SceneKit.Obj(name);
		go.layer = LayerMask.NameToLayer("Platform");
		Paint(SceneKit.Art(go, PlatformSize), look);
		go.AddComponent<BoxCollider>().size = PlatformSize;
		var platform = go.AddComponent<Platform>();
		// The label sits 0.01 in front of the platform's front face (z -0.8 - 0.01), so it is not
		// hidden inside the box.
		platform.Label = SceneKit.Text(go.transform, "Label", "1", new Vector3(0, 0, -PlatformSize.z / 2 - 0.01f));
		platform.AlarmSequence = SceneKit.Sequence(go.transform, "Alarm", 30);
		platform.AlarmSound = SceneKit.Sound("AlarmSound", go.transform);
		// The columns hang below the deck: the centre one is 3.5 tall and centred 1.95 down, the
		// side ones are 2.2 tall and 1.1 to either side.
		platform.VerticalColumn = Part("VerticalColumn", go.transform, new Vector3(0, -1.95f, 0), new Vector3(0.3f, 3.5f, 0.3f), look);
		platform.LeftColumn = Part("LeftColumn", go.transform, new Vector3(-1.1f, -1.2f, 0), new Vector3(0.3f, 2.2f, 0.3f), look);
		platform.RightColumn = Part("RightColumn", go.transform, new Vector3(1.1f, -1.2f, 0), new Vector3(0.3f, 2.2f, 0.3f), look);
		platform.Monitor = Part("Monitor", go.transform, new Vector3(-0.8f, 0.7f, 0.4f), new Vector3(0.8f, 0.6f, 0.1f), look);
		// The monitor and the supply box both start off.
		platform.Monitor.SetActive(false);
		Part("Antenna", go.transform, new Vector3(1, 0.5f, 0.6f), new Vector3(0.05f, 0.6f, 0.05f), look).AddComponent<PlatformEnable>();
		platform.SupplyBox = Part("SupplyBox", go.transform, new Vector3(0.7f, 0.55f, 0), new Vector3(0.6f, 0.6f, 0.6f), look);
		platform.SupplyBox.SetActive(false);

		var lights = SceneKit.Obj("Lights", go.transform, new Vector3(0, 0, -PlatformSize.z / 2));
		lights.AddComponent<TextureCustomizerIgnore>();
		platform.LightSequence = new GameObject[3];
		for (int i = 0; i < 3; i++)
			platform.LightSequence[i] = Part("Light" + i, lights.transform, new Vector3(-0.6f + 0.6f * i, 0, 0), new Vector3(0.2f, 0.1f, 0.05f), look);
		go.AddComponent<TextureCustomizer>().Textures = front;
		SceneLife.Platform(platform);
		return go;
	}

	/// <summary>A coin box: touched before a landing, then tapped on the main camera, it opens.</summary>
	public static GameObject CoinBox(Transform parent, Vector3 localPosition)
	{
		var box = SceneKit.Button(parent, "CoinBox", localPosition, new Vector2(0.7f, 0.7f));
		// Moved to layer 0 (Default), off the layer the button helper used.
		box.gameObject.layer = 0;
		var trigger = box.gameObject.AddComponent<BoxCollider>();
		// A trigger cube of the button's size, so contact is reported without pushing the lander.
		trigger.isTrigger = true;
		trigger.size = new Vector3(0.7f, 0.7f, 0.7f);
		var drop = box.gameObject.AddComponent<CoinDrop>();
		drop.Mesh = Part("Mesh", box.transform, Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), Look("CoinBox"));
		SceneKit.Sequence(box.transform, "OpenBox", 30);
		return box.gameObject;
	}

	static GameObject Coin(string name, Material look)
	{
		var go = SceneKit.Obj(name);
		go.layer = LayerMask.NameToLayer("Coin");
		var collider = go.AddComponent<SphereCollider>();
		collider.isTrigger = true;
		// The trigger radius is 0.5, a little larger than the 0.8-wide coin mesh's half width of
		// 0.4.
		collider.radius = 0.5f;
		var coin = go.AddComponent<Coin>();
		coin.Mesh = Part("Mesh", go.transform, Vector3.zero, new Vector3(0.8f, 0.8f, 0.15f), look);
		coin.GetSequence = SceneKit.Sequence(go.transform, "Get", 30);
		coin.CoinSFX = SceneKit.Sound("CoinSound", go.transform);
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	/// <summary>A float: a solid ball in the air that bounces the lander off.</summary>
	static GameObject Float(string name, Material look)
	{
		var go = SceneKit.Obj(name);
		Paint(SceneKit.Art(go, new Vector3(1.4f, 1.4f, 1.4f)), look);
		// The radius is 0.7, half the art's 1.4, so the solid ball matches what is drawn.
		go.AddComponent<SphereCollider>().radius = 0.7f;
		go.AddComponent<Bounce>();
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	static GameObject Plant(string name, Transform parent, Material look)
	{
		var go = SceneKit.Obj(name, parent);
		Part("Trunk", go.transform, new Vector3(0, 1, 0), new Vector3(0.3f, 2, 0.3f), look);
		Part("Crown", go.transform, new Vector3(0, 2.6f, 0), new Vector3(1.6f, 1.6f, 1.6f), look);
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	static GameObject SmallPlant(string name, Material look)
	{
		var go = SceneKit.Obj(name);
		Part("Bush", go.transform, new Vector3(0, 0.25f, 0), new Vector3(0.7f, 0.5f, 0.7f), look);
		SceneLife.SmallPlant(go, look);
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	/// <summary>A cow standing on the ground (its pivot 0.7 above its feet) for the lander to pick up.</summary>
	static GameObject Cow(Material look)
	{
		var go = SceneKit.Obj("Cow");
		// Scaling by 1.5 also scales the art and the collider. Worked: a 0.9-tall box becomes
		// 1.35, so its half height is about 0.68, close to the 0.7 offset the cows generator uses.
		go.transform.localScale = Vector3.one * 1.5f;
		Paint(SceneKit.Art(go, new Vector3(1.6f, 0.9f, 0.8f)), look);
		go.AddComponent<BoxCollider>().size = new Vector3(1.6f, 0.9f, 0.8f);
		go.AddComponent<Abductable>();
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	static GameObject Bunny(Material look)
	{
		var go = SceneKit.Obj("Bunny");
		Paint(SceneKit.Art(go, new Vector3(0.6f, 0.6f, 0.6f)), look);
		go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.6f);
		// Frozen in z and in rotation, so the bunny's physics keep it in the game plane and
		// upright.
		go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
		go.AddComponent<Bunny>();
		go.AddComponent<Abductable>();
		go.AddComponent<TextureCustomizer>().Textures = front;
		return go;
	}

	// ---- art ----

	public static GameObject Part(string name, Transform parent, Vector3 position, Vector3 size, Material look)
	{
		var go = SceneKit.Obj(name, parent, position);
		Paint(SceneKit.Art(go, size), look);
		return go;
	}

	static MeshRenderer Paint(MeshRenderer renderer, Material look)
	{
		// Returns the renderer so calls can be chained, as the sun and the parts do.
		renderer.sharedMaterial = look;
		return renderer;
	}

	/// <summary>A blank toon material with the texture slots the customizers fill.</summary>
	static Material Look(string name)
	{
		// Each material is named after its look. Its _MainTex is a blank texture named
		// "<look>_Palette", and _FogDepthTexture and _LightRamp start empty.
		var material = new Material(Shader.Find("Pomelo/ToonLighting")) { name = name };
		material.SetTexture("_MainTex", Texture(name + "_Palette"));
		material.SetTexture("_FogDepthTexture", null);
		material.SetTexture("_LightRamp", null);
		material.SetFloat("_Offset", 0);
		return material;
	}

	static Texture2D Texture(string name)
	{
		// A 4x4 texture that only carries the name; its pixels are not set.
		return new Texture2D(4, 4) { name = name };
	}
}
