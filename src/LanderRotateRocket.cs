/*
 * Lander that turns with side jets and thrusts with one main rocket along its own up axis. Update
 * only checks for death below the terrain. FixedUpdate clears all three particle emitters,
 * re-enables them from the held buttons and applies torque or rocket force; the rocket emitter's
 * state then decides fuel use. Landing uses its own collision handlers: touching a Platform starts
 * WaitForStabilization, which refills fuel and reports the landing once the body is still, and
 * leaving the platform cancels it.
 */
using UnityEngine;
using System.Collections;

public class LanderRotateRocket : Lander {
	public ParticleSystem RocketParticles;
	public float RotateFactor = 1;

	private IEnumerator waitForStabilization;

	/// <summary>
	/// Counts the main rocket as a thruster alongside the two side ones.
	/// </summary>
	public override bool Thrusters {
		get {
			return LeftThrusterOn || RightThrusterOn || RocketParticles.emission.enabled;
		}
	}

	protected override void Update()
	{
		Rigidbody.isKinematic = !IsCurrentLander || CustomMovement;

		if (!IsCurrentLander)
			return;

		UpdateFallingFast();

		if (!IsDead) {
			if (transform.position.y < WorldGenerator.Instance.BaseTerrain.HeightAt(transform.position.x))
				Die (Vector3.zero);
		}

		UpdateAnimator();
	}

	protected override void FixedUpdate()
	{
		if (!IsCurrentLander)
			return;

		SetEmissionEnabled (LeftParticles, false);
		SetEmissionEnabled (RightParticles, false);
		SetEmissionEnabled (RocketParticles, false);

		if (!IsDead && Fuel > 0) {
			if (!Game.Instance.OnPlatform) {
				// Both buttons together fire only the rocket; a single button spins the body, left
				// about Vector3.back and right the opposite way.
				if (GameInput.Instance.Left && GameInput.Instance.Right) {
					Rigidbody.AddForce(transform.TransformDirection(Factor * Vector3.up), ForceMode.Acceleration);
					SetEmissionEnabled (RocketParticles, true);
				} else if (GameInput.Instance.Left) {
					SetEmissionEnabled (LeftParticles, true);
					Rigidbody.AddTorque(Vector3.back * RotateFactor, ForceMode.Acceleration);
				} else if (GameInput.Instance.Right) {
					SetEmissionEnabled (RightParticles, true);
					Rigidbody.AddTorque(-Vector3.back * RotateFactor, ForceMode.Acceleration);
				}
			} else {
				if (GameInput.Instance.Launch)
					Launch ();
			}
		}

		// Only the rocket burns fuel, FuelPerFrame per physics step, so turning is free; because
		// the emitters were cleared above, this reflects only this step's input.
		if (RocketParticles.emission.enabled) {
			if(!InfiniteFuel)
				Fuel = Mathf.Max (0, Fuel - FuelPerFrame);
		}
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		if (IsDead)
			return;

		if (collision.gameObject.GetComponent<Floor>() != null)
			Die (collision.relativeVelocity);

		Platform platform = collision.gameObject.GetComponent<Platform>();
		if (platform != null) {
			// A landing counts only when the first contact normal is exactly world up and the
			// lander has not been falling fast for longer than FallingFastTimeThreshold; otherwise
			// it crashes.
			if (collision.contacts[0].normal != Vector3.up || (FallingFast && Time.fixedTime - FallingFastTime > FallingFastTimeThreshold)) {
				Die (collision.relativeVelocity);
				return;
			}
			
			// Kept in a field so OnCollisionExit can stop it.
			StartCoroutine (waitForStabilization = WaitForStabilization (platform));
		}
	}

	/// <summary>
	/// Left empty so the base class's stay handling does not run for this lander.
	/// </summary>
	protected override void OnCollisionStay (Collision collision)
	{
	}

	protected override void OnCollisionExit(Collision collision)
	{
		Platform platform = collision.gameObject.GetComponent<Platform>();
		if (platform != null) {
			Game.Instance.OnPlatform = false;
			if(waitForStabilization != null) {
				StopCoroutine(waitForStabilization);
				waitForStabilization = null;
			}
		}
	}

	private IEnumerator WaitForStabilization(Platform platform)
	{
		// The loop ends once both linear and angular speed have reached zero.
		while (Rigidbody.velocity.magnitude > 0 || Rigidbody.angularVelocity.magnitude > 0) {
			Vector3 up = transform.TransformDirection(Vector3.up);

			// Tilting more than 88.2 degrees from vertical while settling, meaning a dot product
			// below about 0.031, counts as tipping over.
			if (Vector3.Dot (up, Vector3.up) < Mathf.Cos(88.2f * Mathf.Deg2Rad)) {
				Die(Vector3.zero);
				waitForStabilization = null;
				yield break;
			}
			
			yield return null;
		}

		// Reached only once the body is fully at rest; the tank refills before the game is told
		// about the landing.
		Fuel = MaxFuel;
		Game.Instance.OnLand (platform);
		waitForStabilization = null;
	}
}
