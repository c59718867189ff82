/*
 * Gives the floor shader a _FloorReference point: the terrain hit of a 50-unit raycast from the
 * origin along Direction, or the origin's x at zero height when nothing is hit. The origin is this
 * transform unless Origin is set. Update does this only while the renderer is visible, in the
 * editor too. The work is skipped when the origin's x is unchanged, and the material is written
 * only when the point changes.
 */
using UnityEngine;

/// <summary>
/// Used for updating the gradient of the death floor.
/// Makes it lighter as you fall from a platform to the deadly sea.
/// </summary>
[ExecuteInEditMode]
public class FloorGradientUpdate : MonoBehaviour
{
	public Vector3 Direction = Vector3.down;
	public Transform Origin;
	private float lastOriginX = float.PositiveInfinity;
	private Renderer Renderer;
	private Vector3 lastReference;
	void Update()
	{
		if (Renderer == null)
			Renderer = GetComponent<Renderer>();

		if (Renderer && Renderer.isVisible)
		{
			UpdateMaterial();
		}
	}

	public void UpdateMaterial()
	{
		if (Renderer == null)
			Renderer = GetComponent<Renderer>();

		var origin = Origin == null ? transform : Origin;

		if (lastOriginX == origin.position.x)
			return;

		var newReference = new Vector3(origin.position.x, 0, 0);
		// Returns before lastOriginX is stored, so the same x is tried again next frame until the
		// terrain there is ready.
		if (!WorldGenerator.Instance.TerrainReady(origin.position.x))
			return;
		RaycastHit hit;
		if (Physics.Raycast(origin.position, Direction, out hit, 50, 1 << LayerMask.NameToLayer("Terrain")))
		{
			newReference = hit.point;
		}

		lastOriginX = origin.position.x;
		if (newReference == lastReference)
			return;

		lastReference = newReference;
		// Play mode edits the renderer's material instance; the editor uses a property block so
		// the material asset stays untouched.
		if (Application.isPlaying)
		{
			Renderer.material.SetVector("_FloorReference", newReference);
		}
		else
		{
			var prop = new MaterialPropertyBlock();
			Renderer.GetPropertyBlock(prop);
			prop.SetVector("_FloorReference", newReference);
			Renderer.SetPropertyBlock(prop);
		}
	}
}
