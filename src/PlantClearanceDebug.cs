/*
 * Each frame, finds a PlantGenerator and, if terrain lies below this object's x, draws its
 * clearance rays from the hit point: blue when a ray's mask equals the Platform layer, green
 * otherwise.
 */
using UnityEngine;

/// <summary>
/// Debugs the clearance ray casts
/// </summary>
public class PlantClearanceDebug : MonoBehaviour
{

	void Update()
	{
		var plantGenerator = FindObjectOfType<PlantGenerator>();
		if (plantGenerator == null)
			return;

		var hit = new RaycastHit();
		var terrainMask = 1 << LayerMask.NameToLayer("Terrain");
		var platformMask = 1 << LayerMask.NameToLayer("Platform");

		// Casts from height 100 down 100 units, so only terrain between y 0 and 100 is found.
		if (Physics.Raycast(new Vector3(transform.position.x, 100, 0), Vector3.down, out hit, 100.0f, terrainMask))
		{
			foreach (var clearance in plantGenerator.Clearances)
			{
				Debug.DrawRay(clearance.Origin + hit.point, clearance.Direction.normalized * clearance.Distance,
				              clearance.LayerMask == platformMask ? Color.blue : Color.green);
			}
		}
	}
}
