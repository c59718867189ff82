/*
 * Lander steered by a spinning kite: holding one side speeds the kite's rotation that way, and
 * holding both multiplies its pull. Update only samples input into currentAcceleration and
 * powerMultiplier, resetting both every frame. FixedUpdate integrates the kite's angle and speed,
 * turns the Kite transform, and pushes the body along the kite's direction with a force that grows
 * with spin speed.
 */
using UnityEngine;

public class LanderKite : Lander {
	public Transform Kite;
	public float KiteAcceleration = 1;
	public float MaxKiteSpeed = 10;
	public float KiteDrag = 0.05f;
	public float ThrustFactor = 1;
	public float PowerMultiplier = 2;
	public float SpeedAngleFactor = 1;
	
	private float kiteAngle = 0;
	private float kiteSpeed = 0;
	private float currentAcceleration = 0;
	private float powerMultiplier = 1;

	protected override void Update()
	{
		Rigidbody.isKinematic = !IsCurrentLander || CustomMovement;

		if (!IsCurrentLander)
			return;

		UpdateFallingFast();

		currentAcceleration = 0;
		powerMultiplier = 1;
		
		if (!Game.Instance.OnPlatform) {
			// Both held boosts the pull without steering, while one side alone steers.
			if (GameInput.Instance.Left && GameInput.Instance.Right) {
				powerMultiplier = PowerMultiplier;
			} else if (GameInput.Instance.Left) {
				currentAcceleration = -KiteAcceleration;
			} else if (GameInput.Instance.Right) {
				currentAcceleration = KiteAcceleration;
			}
		} else {
			if (GameInput.Instance.Launch)
				Launch();
		}
	}

	protected override void FixedUpdate()
	{
		if (!IsCurrentLander)
			return;

		CorrectPosition ();

		// The angle advances with the previous step's speed, before this step's acceleration is
		// added.
		kiteAngle += kiteSpeed * Time.fixedDeltaTime;
		kiteSpeed += currentAcceleration * Time.fixedDeltaTime;
		// Drag is a per-step factor: fixedDeltaTime 0.02 and KiteDrag 0.05 keep 99.9% of the speed
		// each step.
		kiteSpeed *= 1 - Time.fixedDeltaTime * KiteDrag;
		kiteSpeed = Mathf.Clamp(kiteSpeed, -MaxKiteSpeed, MaxKiteSpeed);

		Kite.localRotation = Quaternion.AngleAxis(kiteAngle, Vector3.back) * Quaternion.AngleAxis(kiteSpeed * SpeedAngleFactor, Vector3.up);

		// Pull scales with spin rate: speed 5 of a maximum 10, ThrustFactor 1 and both buttons
		// held (multiplier 2) give acceleration 1 along the kite's up.
		Rigidbody.AddForce(powerMultiplier * ThrustFactor * Mathf.Abs(kiteSpeed / MaxKiteSpeed) * (Quaternion.AngleAxis(kiteAngle, Vector3.back) * Vector3.up), ForceMode.Acceleration);
	}

	public override void Reset()
	{
		base.Reset ();

		// powerMultiplier is not cleared here because Update recomputes it every frame.
		kiteAngle = 0;
		kiteSpeed = 0;
		currentAcceleration = 0;
	}
}
