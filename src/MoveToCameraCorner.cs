/*
 * Each frame places the object at the camera's bottom-right viewport corner, 0.35 units in front
 * of the camera, plus Offset, and does nothing when the camera is missing or disabled.
 */
using UnityEngine;

public class MoveToCameraCorner : MonoBehaviour {
	public Vector3 Offset;

	public Camera Camera;

	// Update is called once per frame
	public void Update() {
		if (Camera == null || !Camera.enabled)
			return;
		// The z value is the distance from the camera in world units.
		Vector3 screenPos = Camera.ViewportToWorldPoint (new Vector3 (1, 0, 0.35f));
		transform.position = screenPos + Offset;
	}
}
