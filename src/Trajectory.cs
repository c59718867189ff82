/*
 * Models motion under constant acceleration a with linear drag d, where velocity changes at the
 * rate a − d·v. It gives closed forms for position, velocity and the time a given height is
 * reached, plus a per-step update for frame-by-frame simulation. v0 holds the start velocity times
 * d, and p0 is an offset chosen so that Position(0) is the start position and Velocity(0) the
 * start velocity. d must be non-zero, since the closed forms divide by it.
 */
using UnityEngine;

public struct Trajectory
{
    private Vector3 v0;
    private float d;
    private Vector3 a;
    private Vector3 p0;

    private Vector3 scaledA;
    private float scaledD;

    public Trajectory(Rigidbody rigidbody, Vector3 acceleration) : this(rigidbody.position, rigidbody.velocity, rigidbody.drag, acceleration) {
    }

	public Trajectory(Vector3 position, Vector3 velocity, float drag, Vector3 acceleration) {
		d = drag;
		v0 = velocity * d;
		a = acceleration;
		p0 = position - (a - v0) / (d * d);
		scaledA = a * Time.fixedDeltaTime;
		scaledD = 1f - d * Time.fixedDeltaTime;
	}
	
	// perform one step of constant acceleration movement
	public void Step(ref Vector3 position, ref Vector3 velocity)
	{
		// Position moves with the velocity from before this step; then acceleration is added and
		// drag scales the result, the same order TrajectoryDraw's stepping loop uses.
		position += velocity * Time.fixedDeltaTime;
		velocity += scaledA;
		velocity *= scaledD;
	}
	
	public Vector3 Position(float t)
	{
		float e = Mathf.Exp(d * t);
		return (e * a * d * t + a - v0) / (e * d * d) + p0;
	}

	public Vector3 Velocity(float t)
	{
		float e = Mathf.Exp(d * t);
		// As t grows, e dominates and velocity tends to a / d; for example, gravity −9.81 with
		// drag 1 levels off at −9.81 per second.
		return ((e - 1f) * a + v0) / (e * d);
	}
	
	public float TimeToHeight(float y)
	{
		// The start velocity is already at its terminal value, so height changes linearly and the
		// time is distance divided by v0.y / d.
		if (v0.y != 0f && d != 0f && a.y == v0.y)
		{
			return d * (y - p0.y) / v0.y;
		}
		else if (a.y == 0f && d != 0f && p0.y != y)
		{
			return Mathf.Log(v0.y / (d * d * (p0.y - y))) / d;
		}
		else if (a.y * d != 0f && a.y != v0.y)
		{
			// In the general case the inverse needs the Lambert W function. Both real branches are
			// tried, and the earliest non-negative time wins, or 0 if neither is non-negative.
			float w1 = TimeToHeightAux(y, 1f);
			float w2 = TimeToHeightAux(y, -2f);
			if (w1 >= 0f && w2 >= 0f)
			{
				return Mathf.Min(w1, w2);
			}
			else if (w1 >= 0f)
			{
				return w1;
			}
			else if (w2 >= 0f)
			{
				return w2;
			}
			
			return 0f;
		}
		return 0f;
	}
	
	private float TimeToHeightAux(float y, float w)
	{
		float x = Mathf.Exp(d * d * (p0.y - y) / a.y) * (v0.y - a.y) / a.y;
		return (a.y * W(x, w) + d * d * (y - p0.y)) / (a.y * d);
	}
	
	/// <summary>
	/// Runs eight Newton steps for w·e^w = x, starting from the guess w; 1 leads toward the
	/// principal branch and −2 toward the lower one.
	/// </summary>
	private float W(float x, float w) {
		for (int j = 0; j < 8; j++) {
			w = (x * Mathf.Exp(-w) + w * w)/(w + 1f);
		}
		return w;
	}
	
	/// <summary>
	/// Draws floor(time / step) segments, with points one fixed step apart; the only caller shown
	/// passes Time.fixedDeltaTime as step.
	/// </summary>
	public void DebugDraw(float time, float step, Color color) {
		Vector3 start = Position(0f);
		for (int i = 1; i <= Mathf.FloorToInt(time / step); i++) {
			float t = i * Time.fixedDeltaTime;
			Vector3 end = Position(t);
			
			Debug.DrawLine(start, end, color);
			
			start = end;
		}
	}
	
	public void GizmoDraw(float time, float step, Color color) {
		Vector3 start = Position(0f);
		Gizmos.color = color;
		for (int i = 1; i <= Mathf.FloorToInt(time / step); i++) {
			float t = i * Time.fixedDeltaTime;
			Vector3 end = Position(t);
			
			Gizmos.DrawLine(start, end);
			
			start = end;
		}
	}
}
