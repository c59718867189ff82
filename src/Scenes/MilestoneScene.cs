using UnityEngine;

/// <summary>
/// A milestone scene: its first root holds the Milestone, placed at the course position of its
/// bounds, and one selfie zone (a trigger with its selfie camera, whose child holds the lander
/// for the photo) for each selfie it counts, with the selfie tutorial's zone, or else a coin box.
/// </summary>
public static class MilestoneScene
{
	public static void Build(MilestoneDef def)
	{
		var root = SceneKit.Obj(def.SceneName, null, new Vector3(def.Bounds.center.x, 0, 0));
		root.AddComponent<ReoffsetObject>();
		root.AddComponent<Milestone>().Bounds = def.Bounds;
		for (int i = 0; i < def.SelfieCount; i++)
		{
			var zone = SceneKit.Obj("SelfieTrigger" + i, root.transform, new Vector3(-def.Bounds.extents.x + (i + 0.5f) * def.Bounds.size.x / def.SelfieCount, def.Bounds.center.y, 0));
			var trigger = zone.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.size = new Vector3(2, 2, 2);
			var camera = SceneKit.Obj<Camera>("SelfieCamera", zone.transform, new Vector3(0, 0, -9));
			SceneKit.Obj("LanderHolder", camera.transform, new Vector3(0.52f, -0.39f, 9.15f));
			zone.AddComponent<SelfieTrigger>().SelfieCamera = camera;
		}
		SceneLife.Milestone(root.transform);
		// A milestone without selfies holds a coin box over its platform, where a landing passes.
		if (def.SelfieCount == 0)
		{
			var platform = WorldGenerator.Instance.PlatformGenerator.PrePosition.Values[def.Platform - 1].Position;
			GameWorld.CoinBox(root.transform, platform - root.transform.position + new Vector3(0, 1.6f, 0));
			return;
		}
		// The selfie tutorial's zone covers the milestone's bounds: its platform and the first selfie zone.
		var tutorial = SceneKit.Obj("SelfieTutorial", root.transform, new Vector3(0, def.Bounds.center.y, 0));
		var box = tutorial.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = def.Bounds.size;
		tutorial.AddComponent<SelfieTutorial>().SelfieTrigger = root.transform.GetChild(0).gameObject;
	}
}
