using UnityEngine;

/// <summary>
/// Used purely for debugging, it slows down the update loop
/// </summary>
public class DebugSlowDown : MonoBehaviour
{
	public float FrameWait = 0.1f;

	void Update()
	{

		// Busy-waits FrameWait real seconds each frame, blocking the main thread.
		var now = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - now < FrameWait)
		{
		}
	}
}
