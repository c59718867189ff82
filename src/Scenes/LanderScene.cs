using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A character's lander scene: its first root holds the Lander (or the kind the character flies),
/// with a rigid body, a box collider, a skinned placeholder mesh of two bones that the bone
/// exploder breaks, thruster and explosion particles, and its sounds.
/// </summary>
public static class LanderScene
{
	static readonly string[] Kinds = { "Dash:LanderDiscrete", "Kite:LanderKite", "Rocket:LanderRotateRocket", "Wobble:LanderUnstable" };

	public static void Build(Character character)
	{
		var kind = typeof(Lander);
		foreach (var k in Kinds)
			if (k.StartsWith(character.Name + ":")) kind = Type.GetType(k.Substring(k.IndexOf(':') + 1));

		var root = SceneKit.Obj("Lander" + character.Name);
		root.layer = LayerMask.NameToLayer("Lander");
		var body = root.AddComponent<Rigidbody>();
		// The rocket and the unstable lander turn in the game plane; the others stay upright.
		bool turns = kind == typeof(LanderRotateRocket) || kind == typeof(LanderUnstable);
		body.constraints = RigidbodyConstraints.FreezePositionZ | (turns ? RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY : RigidbodyConstraints.FreezeRotation);
		var capsule = root.AddComponent<CapsuleCollider>();
		capsule.radius = 0.4f;
		capsule.height = 0.8f;
		// Air drag: the autopilots' closed-form trajectories need it non-zero (Trajectory divides by it).
		body.drag = 0.7f;
		var lander = (Lander)root.AddComponent(kind);
		lander.Rigidbody = body;
		lander.WorldCustomizer = character.World;

		var mesh = SceneKit.Obj("Mesh", root.transform);
		lander.MeshObject = mesh;
		lander.Animator = mesh.AddComponent<Animator>();
		lander.Animator.runtimeAnimatorController = new RuntimeAnimatorController("Base Layer");
		var skin = mesh.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMaterial = new Material(Shader.Find("Pomelo/ToonLighting"));
		skin.sharedMaterial.mainTexture = new Texture2D(4, 4);
		var shape = SceneKit.BoxMesh(new Vector3(0.8f, 0.8f, 0.8f));
		var vertices = shape.vertices;
		var weights = new BoneWeight[vertices.Length];
		for (int i = 0; i < vertices.Length; i++) weights[i] = new BoneWeight { boneIndex0 = vertices[i].x < 0 ? 0 : 1, weight0 = 1 };
		shape.boneWeights = weights;
		shape.bindposes = new[] { Matrix4x4.identity, Matrix4x4.identity };
		skin.sharedMesh = shape;
		skin.bones = new[] { SceneKit.Obj("Bone0", mesh.transform).transform, SceneKit.Obj("Bone1", mesh.transform).transform };
		root.AddComponent<BoneExploder>();
		root.AddComponent<TextureCustomizer>().Textures = new[] { new TextureCustomizer.TextureCustomize(TextureCustomizer.TextureClass.FrontPalette, "_MainTex") };

		lander.LeftParticles = SceneKit.Obj<ParticleSystem>("LeftParticles", root.transform, new Vector3(0.4f, -0.4f, 0));
		lander.RightParticles = SceneKit.Obj<ParticleSystem>("RightParticles", root.transform, new Vector3(-0.4f, -0.4f, 0));
		lander.Explosion = SceneKit.Obj<ParticleSystem>("Explosion", root.transform);
		lander.LaunchExplosion = SceneKit.Obj<ParticleSystem>("LaunchExplosion", root.transform);
		var group = Game.Instance.Mixer.FindMatchingGroups("Master")[0];
		Func<string, AudioSource> sound = name => { var source = SceneKit.Sound(name, root.transform); source.outputAudioMixerGroup = group; return source; };
		lander.LaunchSound = sound("LaunchSound");
		lander.ExplosionSound = sound("ExplosionSound");
		lander.LandSound = sound("LandSound");
		lander.TapSound = sound("TapSound");
		root.AddComponent<LanderLoopAudio>().Loop = sound("Loop");
		root.AddComponent<LanderThrusterAudio>().Loop = sound("ThrusterLoop");
		root.GetComponent<LanderThrusterAudio>().Loop.loop = root.GetComponent<LanderLoopAudio>().Loop.loop = true;
		root.AddComponent<CowPicker>().PickSFX = sound("PickSound");

		// The kite swings in degrees a second and pulls in units a second squared: a hold to the right after the
		// launch carries a hop from platform 2 onto 3, and one to the left back onto 2.
		if (lander is LanderKite)
		{
			var kite = (LanderKite)lander;
			kite.Kite = SceneKit.Obj("Kite", root.transform, new Vector3(0, 1.5f, 0)).transform;
			kite.KiteAcceleration = 60;
			kite.MaxKiteSpeed = 30;
			kite.ThrustFactor = 1.5f;
		}
		if (lander is LanderRotateRocket) ((LanderRotateRocket)lander).RocketParticles = SceneKit.Obj<ParticleSystem>("RocketParticles", root.transform);

		if (BuildScenes.Tools.Length > 0) Game.Instance.StartCoroutine(MountTools(root));
	}

	/// <summary>
	/// The named tools go on once the game is ready and the splash is gone, as in the editor: they
	/// start with the world's customizer set, and the objects they make land in a scene that stays.
	/// An argument "Tool.Field=Value" sets a public field of a tool named before it, as the inspector would.
	/// </summary>
	static IEnumerator MountTools(GameObject root)
	{
		while (!Game.Instance.Ready || SceneManager.GetSceneByName("Splash").IsValid()) yield return null;
		if (root == null) yield break;
		foreach (var tool in BuildScenes.Tools)
		{
			int dot = tool.IndexOf('.'), equals = tool.IndexOf('=');
			if (equals > dot && dot > 0)
			{
				var component = root.GetComponent(Type.GetType(tool.Substring(0, dot), true, true));
				var field = component.GetType().GetField(tool.Substring(dot + 1, equals - dot - 1));
				var value = tool.Substring(equals + 1);
				field.SetValue(component, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, value) : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
				continue;
			}
			var added = root.AddComponent(Type.GetType(tool, true, true));
			if (added is AutoLander2) ((AutoLander2)added).RecordedFlightPlans = Resources.Load<FlightPlans>("FlightPlans");
			// Floats keep clear of the plan by their whole box: the physics stand-in's sphere collider.
			if (added is FloatCoinPositioner) ((FloatCoinPositioner)added).FloatRadiusFactor = 1.6f;
		}
	}
}
