/*
 * Makes a rigidbody hop with JumpVelocity at random intervals, and only while the physics body is
 * asleep (at rest).
 */
using UnityEngine;

public class Bunny : MonoBehaviour
{
	public float MinTimeBetweenJumps = 0.5f;
	public float MaxTimeBetweenJumps = 2f;
	public Vector3 JumpVelocity = new Vector3(4, 4, 0);
	float nextJumpTime;

	Rigidbody rb;
	bool wasAsleep = true;

	void Start ()
	{
		UpdateJumpTime();
		rb = GetComponent<Rigidbody>();
	}

	void Update ()
	{
		bool sleeping = rb.IsSleeping();
		// On the frame the body falls asleep after moving, the wait is re-rolled so the delay
		// counts from landing. wasAsleep starts true, so the delay set in Start stands until the
		// first jump.
		if (!wasAsleep && sleeping)
		{
			wasAsleep = true;
			UpdateJumpTime();
		}

		if (sleeping && Time.time > nextJumpTime)
			Jump();

		wasAsleep = sleeping;
	}

	void UpdateJumpTime()
	{
		nextJumpTime = Time.time + Random.Range(MinTimeBetweenJumps, MaxTimeBetweenJumps);
	}

	void Jump()
	{
		rb.velocity = JumpVelocity;
	}
}
