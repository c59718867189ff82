/*
 * Lander whose two thrusters push at points offset to either side of its centre, so uneven thrust
 * also turns it. Update checks for death below the terrain. FixedUpdate applies each held
 * thruster's force, rotated into world space, at its offset point, and then drains fuel.
 */
using UnityEngine;

public class LanderUnstable : Lander {
	public float ThrusterOffset = 0.5f;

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

		CorrectPosition ();

		SetEmissionEnabled (LeftParticles, false);
		SetEmissionEnabled (RightParticles, false);
		
		if (!IsDead && Fuel > 0) {
			if (!Game.Instance.OnPlatform) {
				// The lander's left side in world space, ThrusterOffset from the centre; the right
				// thruster uses the mirrored point.
				Vector3 thrusterOffset = transform.TransformDirection(Vector3.left * ThrusterOffset);
				
				SetEmissionEnabled (LeftParticles, GameInput.Instance.Left);
				if (GameInput.Instance.Left)
					Rigidbody.AddForceAtPosition (transform.TransformDirection (LeftThruster * Factor), transform.position + thrusterOffset, ForceMode.Acceleration);
				
				SetEmissionEnabled (RightParticles, GameInput.Instance.Right);
				if (GameInput.Instance.Right)
					Rigidbody.AddForceAtPosition (transform.TransformDirection (RightThruster * Factor), transform.position - thrusterOffset, ForceMode.Acceleration);
			} else {
				if (GameInput.Instance.Launch)
					Launch();
			}
		}

		if (!InfiniteFuel) {
			// One FuelPerFrame is spent per step, whether one thruster fires or both.
			if (LeftParticles.emission.enabled || RightParticles.emission.enabled)
				Fuel = Mathf.Max(0, Fuel - FuelPerFrame);
		}
	}
}
