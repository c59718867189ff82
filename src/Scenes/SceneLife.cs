using Flux;
using UnityEngine;

/// <summary>
/// The first commit's scene-life components where they stand: the Game root's debugging and
/// platform listeners, the platform's monitor colour and unlocalised label, the small plant's bush
/// choice and falling berry, the other world's head-turning owl and drifting cloud row, and each
/// milestone's beacon (a Flux sequence played now and then) and ball cannon.
/// </summary>
public static class SceneLife
{
	public static void Game(GameObject root)
	{
		root.AddComponent<Screenshooter>();
		root.AddComponent<iCloudEventListener>();
	}

	public static void Platform(Platform platform)
	{
		platform.Monitor.AddComponent<ColorDirector>();
		platform.Label.gameObject.AddComponent<DontLocalize>();
	}

	/// <summary>A second bush for the chooser, and a berry that falls and is put back when the plant is reused.</summary>
	public static void SmallPlant(GameObject plant, Material look)
	{
		var bush = plant.transform.Find("Bush").gameObject;
		var bush2 = GameWorld.Part("Bush2", plant.transform, bush.transform.localPosition, new Vector3(0.5f, 0.7f, 0.5f), look);
		plant.AddComponent<Chooser>().Options = new[] { bush, bush2 };
		var fruit = GameWorld.Part("Berry", plant.transform, new Vector3(0.3f, 0.6f, 0), new Vector3(0.3f, 0.3f, 0.3f), look);
		fruit.AddComponent<SphereCollider>().radius = 0.15f;
		fruit.AddComponent<Rigidbody>();
		plant.AddComponent<ResetRigidbodies>();
	}

	/// <summary>An owl on a post that looks at the next platform, and a row of clouds that drifts down around the lander.</summary>
	public static void World(Transform root, Material look)
	{
		var owl = GameWorld.Part("Owl", root, new Vector3(4, 3, 3), new Vector3(0.6f, 0.8f, 0.6f), look);
		owl.AddComponent<ReoffsetObject>();
		owl.AddComponent<HeadTurner>().Head = GameWorld.Part("Head", owl.transform, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.4f, 0.5f), look).transform;

		var clouds = SceneKit.Obj("CloudRow", root);
		var tracker = clouds.AddComponent<CrossTracker>();
		tracker.Offset = new Vector3(0, 0, 6);
		tracker.LowLeft = SceneKit.Obj("LowLeft", clouds.transform).transform;
		tracker.UpRight = SceneKit.Obj("UpRight", clouds.transform, new Vector3(8, 6, 0)).transform;
		for (int i = 0; i < 3; i++)
			GameWorld.Part("Cloud" + i, clouds.transform, new Vector3(-8 + 8 * i, 3, 0), new Vector3(3, 1, 0.2f), look);
	}

	/// <summary>
	/// A beacon whose blink sequence a SequencePlayer plays now and then (a lamp track sampling its
	/// clip and playing its beep, and the sign's text track), and a cannon behind the course that
	/// fires balls and bangs with its smoke.
	/// </summary>
	public static void Milestone(Transform root)
	{
		var beacon = SceneKit.Sequence(root, "Beacon", 30);
		beacon.transform.localPosition = new Vector3(-2, 1, 3);
		beacon.gameObject.AddComponent<SequencePlayer>().MaxTime = 4;
		var lamp = SceneKit.Sound("Lamp", beacon.transform);
		SceneKit.Art(lamp.gameObject, new Vector3(0.4f, 0.4f, 0.4f));
		var track = lamp.gameObject.AddComponent<FLegacyAnimationTrack>();
		track.Owner = lamp.transform;
		track.Add<FPlayLegacyAnimationEvent>(0, 30).Clip = new AnimationClip { name = "Blink", length = 0.5f };
		track.Add<FPlayAudioSourceEvent>(0, 60);
		var sign = SceneKit.Text(beacon.transform, "Sign", root.name, new Vector3(0, 1, 0));
		sign.gameObject.AddComponent<FTextMeshTrack>().Owner = sign.transform;

		GameObject ball = null;
		Host.MakePrefabs(() =>
		{
			ball = SceneKit.Obj("Ball");
			SceneKit.Art(ball, new Vector3(0.4f, 0.4f, 0.4f));
			ball.AddComponent<SphereCollider>().radius = 0.2f;
			ball.AddComponent<Rigidbody>().isKinematic = true;
		});
		var cannon = SceneKit.Obj<BallCannon>("Cannon", root, new Vector3(2, 1, 3));
		cannon.BallPrefab = ball;
		cannon.StartVelocity = new Vector3(0, 6, 0);
		cannon.Period = 2;
		var bang = cannon.gameObject.AddComponent<PlaySoundOnParticleEmit>();
		bang.ParticleSystem = cannon.gameObject.AddComponent<ParticleSystem>();
		var smoke = bang.ParticleSystem.emission;
		smoke.rateOverTime = 0.5f;
		bang.AudioSource = SceneKit.Sound("Bang", cannon.transform);
	}

	/// <summary>
	/// The sky's own shader for the dome's scrolling materials: the texture customizer then sets the
	/// world's gradient on the instance the sky animator scrolls, not on a shared toon material.
	/// </summary>
	public static Material Sky(Material look)
	{
		look.shader = Shader.Find("Pomelo/Sky");
		return look;
	}
}
