/*
 * When the current lander leaves the main camera's viewport, this turns on a second camera that
 * follows the lander and shows an arrow pinned inside the main camera's game-plane bounds. The
 * arrow grows as the lander moves out, and once it is further out than ArrowMargin the camera also
 * pulls back.
 */
using UnityEngine;

public class CharacterCamera : MonoBehaviour {
	public Camera Camera;
	public Transform Arrow;
	Vector3 ArrowScale;
	public float ArrowMargin = 0.5f;
	public Vector3 CameraOffset = new Vector3(0, 0, -10);

	// Use this for initialization
	void Start () {
		// The original scale is kept here because Update overwrites localScale every frame.
		ArrowScale = Arrow.transform.localScale;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (!Game.HasInstance() || Game.Instance.CurrentLander == null)
		{
			return;
		}

		Vector3 center = Game.Instance.CurrentLander.transform.position;
		Camera mainCamera = Game.Instance.MainCamera.Camera;
		Vector3 cameraPoint = mainCamera.WorldToViewportPoint(center);
		if (cameraPoint.x > 0 && cameraPoint.x < 1 && cameraPoint.y > 0 && cameraPoint.y < 1)
		{
			Camera.enabled = false;
			Arrow.gameObject.SetActive(false);
			return;
		} else {
		
			Bounds bounds = Game.Instance.MainCamera.GamePlaneBounds;
			
			// Ends up as the largest distance past any single edge of the bounds, or 0 if no edge
			// is passed.
			float greaterUnit = 0;
			
			if (center.y >= bounds.max.y) {
				greaterUnit = Mathf.Max(center.y - bounds.max.y, greaterUnit);	
			}
			
			if (center.x >= bounds.max.x) {
				greaterUnit = Mathf.Max(center.x - bounds.max.x, greaterUnit);
			}
			
			if (center.y <= bounds.min.y) {
				greaterUnit = Mathf.Max(bounds.min.y - center.y, greaterUnit);	
			}
			
			if (center.x <= bounds.min.x) {
				greaterUnit = Mathf.Max(bounds.min.x - center.x, greaterUnit);
			}
			
			Camera.enabled = true;
			Arrow.gameObject.SetActive(true);
			Vector3 cameraPosition = center + CameraOffset;
			Vector3 arrowPosition = center;
			arrowPosition.z = Arrow.transform.position.z;

			// With ArrowMargin 0.5, a distance of 0.25 gives half scale; a distance of 2.5 gives
			// full scale and moves the camera back 0.2 units.
			if (greaterUnit < ArrowMargin) {
				Arrow.transform.localScale = greaterUnit / ArrowMargin * ArrowScale;
			} else {
				Arrow.transform.localScale = ArrowScale;
				cameraPosition.z -= (greaterUnit - ArrowMargin) / 10;
			}

			arrowPosition.x = Mathf.Clamp (arrowPosition.x, bounds.min.x + ArrowMargin, bounds.max.x - ArrowMargin);
			arrowPosition.y = Mathf.Clamp (arrowPosition.y, bounds.min.y + ArrowMargin, bounds.max.y - ArrowMargin);

			Arrow.transform.position = arrowPosition;
			
			Camera.transform.position = cameraPosition;

		}
	}
}
