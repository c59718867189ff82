/*
 * Static helpers that outline shapes with line segments for debugging: a cross and an axis-aligned
 * rectangle drawn with Debug.DrawLine, and the same rectangle drawn with Gizmos. Every line lies
 * in one plane, because the rectangles use topLeft.z for all four corners and ignore
 * bottomRight.z.
 */
using UnityEngine;

public static class DebugDraw
{

	/// <summary>
	/// Draws an X whose arms reach 0.2 units along each diagonal, so it covers 0.4 by 0.4 units.
	/// </summary>
	public static void Cross(Vector3 position, Color color)
	{
		Debug.DrawLine(position + new Vector3(-0.2f, -0.2f, 0.0f), position + new Vector3(0.2f, 0.2f, 0.0f), color);
		Debug.DrawLine(position + new Vector3(-0.2f, 0.2f, 0.0f), position + new Vector3(0.2f, -0.2f, 0.0f), color);
	}

	public static void Square(Vector3 topLeft, Vector3 bottomRight, Color color)
	{
		Debug.DrawLine(new Vector3(topLeft.x, topLeft.y, topLeft.z), new Vector3(bottomRight.x, topLeft.y, topLeft.z), color);
		Debug.DrawLine(new Vector3(bottomRight.x, topLeft.y, topLeft.z), new Vector3(bottomRight.x, bottomRight.y, topLeft.z), color);
		Debug.DrawLine(new Vector3(bottomRight.x, bottomRight.y, topLeft.z), new Vector3(topLeft.x, bottomRight.y, topLeft.z), color);
		Debug.DrawLine(new Vector3(topLeft.x, bottomRight.y, topLeft.z), new Vector3(topLeft.x, topLeft.y, topLeft.z), color);
	}

	/// <summary>
	/// Leaves the global Gizmos.color set after returning; call it from OnDrawGizmos or
	/// OnDrawGizmosSelected, where Gizmos drawing takes effect.
	/// </summary>
	public static void GizmoSquare(Vector3 topLeft, Vector3 bottomRight, Color color)
	{
		Gizmos.color = color;
		Gizmos.DrawLine(new Vector3(topLeft.x, topLeft.y, topLeft.z), new Vector3(bottomRight.x, topLeft.y, topLeft.z));
		Gizmos.DrawLine(new Vector3(bottomRight.x, topLeft.y, topLeft.z), new Vector3(bottomRight.x, bottomRight.y, topLeft.z));
		Gizmos.DrawLine(new Vector3(bottomRight.x, bottomRight.y, topLeft.z), new Vector3(topLeft.x, bottomRight.y, topLeft.z));
		Gizmos.DrawLine(new Vector3(topLeft.x, bottomRight.y, topLeft.z), new Vector3(topLeft.x, topLeft.y, topLeft.z));
	}

}
