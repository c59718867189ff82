/*
 * Places this object in the active camera's view at the spot where the tracked renderer appears in
 * the sky camera's viewport. Start records four bound edge midpoints as offsets from the tracked
 * transform. While the tracked centre is on screen it is mapped directly. Once it leaves, the
 * position is clamped to the viewport edge while any edge point is still visible; otherwise the
 * last visible edge offset is used.
 */
using UnityEngine;

/// <summary>
/// Used to track the sun flare in the air,
/// since parallaxing objects use a different camera.
/// It can follow borders when the sun is not visible.
/// </summary>
public class FlareTracker : MonoBehaviour
{
	//The object to track
	public Renderer Track;
	//A camera to follow the object around
	public Camera SkyCamera;

	/// <summary>
	/// Offsets to the top, bottom, right and left bound midpoints, taken once in Start, so later
	/// changes to the renderer's bounds are not seen.
	/// </summary>
	private Vector3[] borders;
	private Vector3 lastBorder = Vector3.zero;

	void Start()
	{
		var bounds = Track.bounds;

		borders = new[] {
			new Vector3(bounds.center.x, bounds.center.y + bounds.extents.y, bounds.center.z) - Track.transform.position,
			new Vector3(bounds.center.x, bounds.center.y - bounds.extents.y, bounds.center.z) - Track.transform.position,
			new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y, bounds.center.z) - Track.transform.position,
			new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y, bounds.center.z) - Track.transform.position
		};
	}

	void Update()
	{
		var camera = Game.Instance.MainCamera.Camera;

		// When the main camera is off and a selfie camera exists, the result is placed in the
		// selfie camera's view.
		if (!camera.enabled && Game.Instance.CurrentSelfieCamera != null)
		{
			camera = Game.Instance.CurrentSelfieCamera;
		}

		var viewportPosition = SkyCamera.WorldToViewportPoint(Track.transform.position);
		if (viewportPosition.x != Mathf.Clamp01(viewportPosition.x) || viewportPosition.y != Mathf.Clamp01(viewportPosition.y))
		{
			var inBounds = false;
			// Visible borders later in the array overwrite lastBorder, so left wins over right,
			// bottom and top.
			for (var i = 0; i < borders.Length; i++)
			{
				var borderPosition = SkyCamera.WorldToViewportPoint(borders[i] + Track.transform.position);
				if (borderPosition.x == Mathf.Clamp01(borderPosition.x) && borderPosition.y == Mathf.Clamp01(borderPosition.y))
				{
					inBounds = true;
					lastBorder = borders[i];
				}
			}

			if (inBounds)
			{
				viewportPosition.x = Mathf.Clamp01(viewportPosition.x);
				viewportPosition.y = Mathf.Clamp01(viewportPosition.y);
				transform.position = camera.ViewportToWorldPoint(viewportPosition);
			}
			else
			{
				viewportPosition = SkyCamera.WorldToViewportPoint(Track.transform.position + lastBorder);
				transform.position = camera.ViewportToWorldPoint(viewportPosition);
			}
		}
		else
		{
			lastBorder = Vector3.zero;
			transform.position = camera.ViewportToWorldPoint(viewportPosition);
		}
	}
}
