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
		// Converts the horizontal FOV to a vertical one for the current aspect, through the tangents
		// of the half angles. For example, 90 at 16/9 gives about 58.7.
		float vertical = 2 * Mathf.Atan(Mathf.Tan(HorizontalFieldOfView / 2 * Mathf.Deg2Rad) / camera.aspect) * Mathf.Rad2Deg;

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
