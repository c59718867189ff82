/*
 * Small plant generator: it picks the prefab from the customizer with a default fallback and drops
 * each plant onto the terrain with a downward raycast. It rejects any x with no terrain below, or
 * where a sphere swept forward in z from the ground hits the Default or Platform layers.
 */
using LibNoise;
using UnityEngine;

public class SmallPlantGenerator : PrefabGenerator {
	public override GameObject Prefab {
		get {
			if (Game.Instance.CurrentCustomizer.SmallPlant != null) {
				return Game.Instance.CurrentCustomizer.SmallPlant;
			} else {
				return Game.Instance.DefaultSmallPlant;
			}
		}
	}
		

	protected override Vector3 GetPositionAtX (float x)
	{
		int terrainLayerMask = (1 << LayerMask.NameToLayer ("Terrain"));

		// The height stays 0 if the ray misses, but CanPlaceInstance rejects such an x before this
		// is used for placement.
		float y = 0;

		RaycastHit hitInfo = new RaycastHit();
		// The ray starts 100 units above Offset and is 100 long, so only terrain between Offset's
		// height and 100 above it is found.
		if (Physics.Raycast (Offset + new Vector3(x, 100, 0), Vector3.down, out hitInfo, 100, terrainLayerMask)) {
			y = hitInfo.point.y;
		}

		return new Vector3 (x, y) + Offset;
	}
	
	protected override bool CanPlaceInstance(float x)
	{
		RaycastHit hitInfo = new RaycastHit();
		int terrainLayerMask = (1 << LayerMask.NameToLayer("Terrain"));
		
		// test if the ground isn't there
		if (Physics.Raycast (Offset + new Vector3(x, 100f), Vector3.down, out hitInfo, 100, terrainLayerMask) == false)
			return false;

		int platformsMask = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Platform"));
		// A radius-4 sphere swept 20 units along +z from the ground point finds anything standing
		// in front of or behind the plant. For example, a platform 10 units deeper at the same x
		// blocks it.
		if (Physics.SphereCast(new Ray(hitInfo.point, new Vector3(0,0,1)), 4, 20, platformsMask))
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Simple holder for one probe's origin, direction, distance and layer mask.
	/// </summary>
	public class Clearance
	{
		public Vector3 Origin;
		public Vector3 Direction;
		public float Distance;
		public int LayerMask;

		public Clearance(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			Origin = origin;
			Direction = direction;
			Distance = distance;
			LayerMask =layerMask;
		}
	}

}
