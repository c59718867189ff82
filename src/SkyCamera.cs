/*
 * Each LateUpdate, this copies rotation (into its local rotation) from the main camera while that
 * camera is enabled, keeping its own FOV from Start. Otherwise it copies rotation and FOV from the
 * current selfie camera. Without a Game or main camera it does nothing.
 */
using UnityEngine;

public class SkyCamera : MonoBehaviour {
	private float defaultFov;
	private Camera Camera;

	// Use this for initialization
	void Start () {
		Camera = GetComponent<Camera>();
		defaultFov = Camera.fieldOfView;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if (!Game.HasInstance() || Game.Instance.MainCamera == null) {
			return;
		}

		if (Game.Instance.MainCamera.Camera.enabled) {
			Camera.fieldOfView = defaultFov;
			transform.localRotation = Game.Instance.MainCamera.Camera.transform.rotation;
		}
		else if (Game.Instance.CurrentSelfieCamera != null) {
			Camera.fieldOfView = Game.Instance.CurrentSelfieCamera.fieldOfView;
			transform.localRotation = Game.Instance.CurrentSelfieCamera.transform.rotation;
		}
	}
}
