using System;
using UnityEngine;

/// <summary>
/// Used for holographic surround objects that need to track the character,
/// but not move with gravity, such as Avalanche's row of clouds.
/// It can also be used along the deadly gravity to give a sense of speed.
/// </summary>
public class CrossTracker : MonoBehaviour
{
	public Transform LowLeft;
	public Transform UpRight;
	/// <summary>
	/// Repeat object size.
	/// </summary>
	public Vector2 RepeatSize = new Vector2(1.0f, 1.0f);
	/// <summary>
	/// Object offset over the player.
	/// </summary>
	public Vector3 Offset = new Vector3(0.0f, 0.0f, 1f);
	/// <summary>
	/// Object speed.
	/// </summary>
	public Vector3 Velocity = new Vector3(0.0f, -1f, 0);
	private Vector3 gravityOffset = new Vector3();

	void FixedUpdate()
	{
		if (!Game.HasInstance() || Game.Instance.CurrentLander == null)
		{
			return;
		}

		// RepeatSize is recomputed every step from the two markers, overriding the inspector
		// value.
		RepeatSize = new Vector2(UpRight.transform.position.x - LowLeft.transform.position.x, UpRight.transform.position.y - LowLeft.transform.position.y);
		gravityOffset += Velocity * Time.fixedDeltaTime;
		// IEEERemainder keeps the drift within half a tile either way. With size 4, an offset of
		// -2.5 becomes 1.5.
		gravityOffset.x = (float)Math.IEEERemainder(gravityOffset.x, RepeatSize.x);
		gravityOffset.y = (float)Math.IEEERemainder(gravityOffset.y, RepeatSize.y);

		var position = Game.Instance.CurrentLander.transform.position + Offset;
		// Snaps to the tile grid so the object only jumps by whole tiles. With size 2, x 7.3
		// becomes 6.
		position.x = Mathf.Floor(position.x / RepeatSize.x) * RepeatSize.x;
		position.y = Mathf.Floor(position.y / RepeatSize.y) * RepeatSize.y;
		transform.position = position + gravityOffset;
	}
}
