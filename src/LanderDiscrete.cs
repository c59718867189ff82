/*
 * Lander variant whose side thrusters fire as single velocity pulses instead of continuous force.
 * Update reads edge-triggered taps, where a press counts only on the frame the button goes from up
 * to down, spends FuelPerThrust per pulse, and keeps each side's particles lit briefly after a
 * pulse. FixedUpdate only calls CorrectPosition. CalculateDeltaV reports the total velocity change
 * a full tank can buy.
 */
using UnityEngine;

public class LanderDiscrete : Lander {
	private float leftThrustTime = 0;
	private float rightThrustTime = 0;
	private bool previousLeft = false;
	private bool previousRight = false;

	public float ThrustTime = 0.2f;
	public float FuelPerThrust = 0.1f;
	private float visualThrustTime = 0.1f;

	protected override void Update()
	{
		Rigidbody.isKinematic = !IsCurrentLander || CustomMovement;

		if (!IsCurrentLander)
			return;

		UpdateFallingFast();

		if (!IsDead) {
			if (transform.position.y < 0)
				Die (Vector3.zero);
		}

		// Particles stay on for visualThrustTime after the last pulse, so a pulse at t=3.0 stays
		// visible until just past t=3.1.
		if (Time.time > leftThrustTime + visualThrustTime)
			SetEmissionEnabled (LeftParticles, false);

		if (Time.time > rightThrustTime + visualThrustTime)
			SetEmissionEnabled (RightParticles, false);

		if (!IsDead && Fuel > 0) {
			if (!Game.Instance.OnPlatform) {
				// Fires only on a new press, and only once ThrustTime has passed since this side
				// last fired; with 0.2, taps at t=1.0 and t=1.15 give a single pulse.
				if (!previousLeft && GameInput.Instance.Left && Time.time > leftThrustTime + ThrustTime) {
					Rigidbody.AddForce(LeftThruster * Factor, ForceMode.VelocityChange);
					SetEmissionEnabled (LeftParticles, true);
					leftThrustTime = Time.time;

					// Fuel is clamped at 0, so a final pulse still fires even when less than
					// FuelPerThrust is left.
					if(!InfiniteFuel)
						Fuel = Mathf.Max(0, Fuel - FuelPerThrust);
				}

				if (!previousRight && GameInput.Instance.Right && Time.time > rightThrustTime + ThrustTime) {
					Rigidbody.AddForce(RightThruster * Factor, ForceMode.VelocityChange);
					SetEmissionEnabled (RightParticles, true);
					rightThrustTime = Time.time;

					if(!InfiniteFuel)
						Fuel = Mathf.Max(0, Fuel - FuelPerThrust);
				}
			} else {
				if (GameInput.Instance.Launch)
					Launch ();
			}
		}

		if (!Game.Instance.OnPlatform) {
			// The tap sound plays on every new press while airborne, even when no pulse fires
			// because of an empty tank or the cooldown.
			if (!previousLeft && GameInput.Instance.Left && TapSound != null)
				TapSound.Play ();

			if (!previousRight && GameInput.Instance.Right && TapSound != null)
				TapSound.Play ();
		}

		// Stored only after all edge checks, so this frame's comparisons above still see the
		// previous frame's buttons.
		previousLeft = GameInput.Instance.Left;
		previousRight = GameInput.Instance.Right;

		UpdateAnimator();
	}

	protected override void FixedUpdate()
	{
		CorrectPosition ();
	}

	public override float CalculateDeltaV()
	{
		// Example: MaxFuel 1 and FuelPerThrust 0.1 give 10 pulses, so delta-v is 10 times the left
		// thruster's length times Factor.
		float ticks = MaxFuel / FuelPerThrust;
		return ticks * LeftThruster.magnitude * Factor;
	}
}
