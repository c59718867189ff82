/*
 * Picks the platform prefab from the current customizer, falling back to the default. It also
 * finds a platform height at a given x by stepping upward from y 0 until four physics probes
 * against the Terrain layer all miss, then adding a noise-driven lift.
 */
using LibNoise;
using UnityEngine;

public class PlatformGenerator : PrePositionsGenerator {
	public override GameObject Prefab {
		get {
			if (Game.Instance.CurrentCustomizer.Platform != null) {
				return Game.Instance.CurrentCustomizer.Platform;
			} else {
				return Game.Instance.DefaultPlatform;
			}
		}
	}
	public static Vector3 GetPlatformPositionAtX(float x, IModule noise)
	{
		float y = 0;
		int terrainLayerMask = (1 << LayerMask.NameToLayer("Terrain"));
		// The search rises in steps of 0.1 and stops near y 20 even if no clear spot was found.
		while (y < 20)
		{
			Vector3 pos = new Vector3(x, y, -0.1f);
			Vector3 rayLeftDir = new Vector3(-0.3f, 1f);
			Vector3 rayRightDir = new Vector3(0.3f, 1f);
			Vector3 rayLeftOrigin = new Vector3(-0.5f, 0);
			Vector3 rayRightOrigin = new Vector3(0.5f, 0);
			bool leftRay = Physics.Raycast(new Ray(pos + rayLeftOrigin, rayLeftDir * 10), 20, terrainLayerMask);
			bool rightRay = Physics.Raycast(new Ray(pos + rayRightOrigin, rayRightDir * 10), 20, terrainLayerMask);
			bool boxCast = Physics.BoxCast(pos + new Vector3(0, 2), new Vector3(0.7f, 0.2f, 0.2f), Vector3.down, Quaternion.identity, 1.5f, terrainLayerMask);
			bool sphereCast = Physics.SphereCast(new Ray(pos + new Vector3(0, 2), Vector3.down), 0.2f, 1.7f, terrainLayerMask);
			// Two rays slanted outward from x ± 0.5 look for terrain above, and the box and sphere
			// casts sweep down from 2 units up. A spot counts as clear only when all four miss.
			if (!leftRay && !rightRay && !boxCast && !sphereCast)
				break;
			y += 0.1f;
		}

		// Noise of -1, 0 and 1 maps to 0, 0.65 and 1.3, and after cubing and subtracting 0.1 it
		// lifts the platform by -0.1, about 0.17 and about 2.1.
		float noisePoint = (float)noise.GetValue(x * 0.00390625f, 0.0, 0.0);
		noisePoint = (noisePoint + 1) * 0.65f;
		noisePoint = noisePoint*noisePoint*noisePoint - 0.1f;
		y += noisePoint;
		return new Vector3(x, y);
	}
}
