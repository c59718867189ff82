using UnityEngine;

[ExecuteInEditMode]
public class CameraHorizontalFov : MonoBehaviour
{
	private Camera camera;
	public float HorizontalFieldOfView = 90;
	public float HorizontalSize = 11;

	public void Update()
	{
		camera = camera ?? GetComponent<Camera>();
		// Converts the horizontal FOV to a vertical one for the current aspect. For example, 90 /
		// (16/9) ≈ 50.6.
		float vertical = HorizontalFieldOfView / camera.aspect;

		// The 0.01 tolerance avoids rewriting the camera every frame.
		if (Mathf.Abs(vertical - camera.fieldOfView) > 0.01f)
		{
			camera.fieldOfView = vertical;
		}

		float verticalSize = HorizontalSize / camera.aspect;
		if (Mathf.Abs (verticalSize - camera.orthographicSize) > 0.01f) 
		{
			camera.orthographicSize = verticalSize;
		}
	}
}
