/*
 * Flies the current lander from one platform to the next by trying many thrust plans and passing
 * the best plan's thruster choice to GameInput. On each planning step, FixedUpdate sets a target
 * above the next platform. AddLookAheads then uses LookAheadSearch to bisect for thrust times that
 * carry the lander to either side of that target. LookAhead simulates each plan with the lander's
 * gravity, drag and thrusters, checks for crashes, and uses TryLanding to look for a landing burn
 * partway through the flight. Compare then ranks the plans in the shared lookaheads list, and only
 * the winner's Left and Right flags reach the input.
 */
using System.Collections.Generic;
using UnityEngine;

public class AutoLander : MonoBehaviour
{
	public bool DebugPrintExtra;
	/// <summary>
	/// Number of fixed steps skipped between planning steps; 0 plans every step, 2 plans every
	/// third step.
	/// </summary>
	public int FrameSkip;
	/// <summary>
	/// Seconds of flight each simulation covers; with a 0.02 s fixed step, 10 gives 500 integration
	/// steps.
	/// </summary>
	public float MaxLookAhead = 10;
	/// <summary>
	/// Half-width in x of the landing zone around the target. TryLanding uses it unchanged, while
	/// Compare uses it widened by CorrectedOnTargetDistance.
	/// </summary>
	public float OnTargetDistance = 0.8f;
	/// <summary>
	/// Speed limit for an accepted landing, and for preferring one on-target plan over another.
	/// </summary>
	public float TargetSpeed = 4.6f;
	/// <summary>
	/// Upper clamp on the widening factor, so with the defaults the tolerance never exceeds 0.8 × 3
	/// = 2.4.
	/// </summary>
	public float OnTargetDistanceMaxFactor = 3;
	public float OnTargetDistanceLinearFactor = 0.3f;
	public float OnTargetDistanceLinearOffset = -1;

	/// <summary>
	/// Raises the aim point above the platform's top surface.
	/// </summary>
	public float TargetHeightOffset = 0.5f;
	// First pass, testing ThrustSubdivisions in each end of the search window
	public int ThrustSubdivisions = 6;
	// Second pass, testing the best search window
	public float ThrustLookAhead = 1.6666666f;
	/// <summary>
	/// Bisection depth of LookAheadSearch; each step halves the thrust-time range being searched.
	/// </summary>
	public int MaxSearchSteps = 5;
	public bool CheckCollisions = true;
	public bool LookAheadLanding = true;

	public bool DebugDraw = true;

	/// <summary>
	/// Offset from a platform's transform to the top-center of its collider. It is measured once on
	/// the prefab and added to every platform instance position.
	/// </summary>
	Vector3 targetOffset;
	/// <summary>
	/// Counts down the fixed steps still to skip before the next planning step.
	/// </summary>
	int frameCount;
	/// <summary>
	/// Candidate plans, cleared and refilled on each planning step.
	/// </summary>
	List<LookAheadResult> lookaheads = new List<LookAheadResult>();

	/// <summary>
	/// Outcome of simulating one plan: the chosen thrusters are held from the start for ThrustTime
	/// seconds, followed by free flight.
	/// </summary>
	private struct LookAheadResult
	{
		/// <summary>
		/// Simulated time at which the simulation stopped.
		/// </summary>
		public float Time;
		/// <summary>
		/// Final simulated position, normally the first point below target height after descending
		/// through it.
		/// </summary>
		public Vector3 Position;
		public Vector3 Velocity;
		/// <summary>
		/// Recorded at the first step where Time reaches ThrustTime; stays zero until then.
		/// </summary>
		public Vector3 PositionAfterThrust;
		public Vector3 VelocityAfterThrust;
		public float ThrustTime;
		public bool Left;
		public bool Right;
		public bool Dead;
		/// <summary>
		/// Simulated time at which the cheapest accepted landing burn would start. Like
		/// LandThrustTime, it is positive infinity when no landing was found.
		/// </summary>
		public float LandTime;
		public float LandThrustTime;
		public bool LandThrustLeft;
		public bool LandThrustRight;
		/// <summary>
		/// State at the start of that landing burn, used to redraw it.
		/// </summary>
		public Vector3 LandTimePosition;
		public Vector3 LandTimeVelocity;
	}

	private void Start()
	{
		var platform = WorldGenerator.Instance.PlatformGenerator.Prefab;
		var platformCollider = platform.GetComponentInChildren<Collider>();
		var targetPosition = platformCollider.bounds.center;
		// Raises the bounds center by half the height, giving the collider's top-center.
		targetPosition.y += platformCollider.bounds.extents.y;
		targetOffset = targetPosition - platform.transform.position;
	}

	private void FixedUpdate()
	{
		// Skipped steps return before touching input or calling UpdateNow.
		if (frameCount > 0)
		{
			frameCount--;
			return;
		}
		frameCount = FrameSkip;
		if (Game.Instance.CurrentLander == null || Game.Instance.CurrentLander.IsDead)
			return;
		var lander = Game.Instance.CurrentLander;
		if (Game.Instance.OnPlatform)
		{
			// While resting on a platform, the only action is to request a launch; no plan is
			// made.
			GameInput.Instance.Launch = true;
		}
		else if (SaveGame.Instance.LanderPlatform > 0)
		{
			GameInput.Instance.Launch = false;
			// Get target
			var targetPosition = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);
			targetPosition += targetOffset + Vector3.up * TargetHeightOffset;

			lookaheads.Clear();
			// The three calls cover right thruster only, left only, and both; each call adds up to
			// ten plans.
			AddLookAheads(lander, false, true, targetPosition, lookaheads);
			AddLookAheads(lander, true, false, targetPosition, lookaheads);
			AddLookAheads(lander, true, true, targetPosition, lookaheads);
			// Add no thrust lookahead, (forces evaluation of landings)
			lookaheads.Add(LookAhead(lander, false, false, 0, targetPosition, true));

			// Seeds the fold with the first plan; comparing a plan with itself returns it
			// unchanged.
			var result = lookaheads[0];
			for (var i = 0; i < lookaheads.Count; i++)
			{
				result = Compare(lookaheads[i], result, targetPosition, lander);
			}

			if (DebugDraw)
			{
				// The blue line shows the widened tolerance used for ranking, and the red line the
				// strict one used for landings.
				var correctedOnTargetDistance = CorrectedOnTargetDistance(lander.transform.position, targetPosition);
				var distance = TargetDistance(result.Position, targetPosition, correctedOnTargetDistance);
				Debug.DrawLine(targetPosition - Vector3.right * correctedOnTargetDistance, targetPosition + Vector3.right * correctedOnTargetDistance, Color.blue);
				Debug.DrawLine(targetPosition - Vector3.right * OnTargetDistance, targetPosition + Vector3.right * OnTargetDistance, Color.red);
				Debug.Log($"Best: t={result.ThrustTime} L={result.Left} R={result.Right} v={result.Velocity.magnitude} d={distance} tl={result.LandTime}/{result.LandThrustTime} {result.LandThrustLeft} {result.LandTimeVelocity.magnitude}");

				DebugDrawCross(result.Position, Color.cyan);
			}

			// Direct input
			GameInput.Instance.Left = result.Left;
			GameInput.Instance.Right = result.Right;
		}
		if (DebugDraw)
		{
			var mousePosition = Input.mousePosition;
			// Sets the depth to minus the camera's z, which for a camera facing along +z places
			// the point at world z = 0.
			mousePosition.z = -Game.Instance.MainCamera.transform.position.z;
			DebugDrawCross(Game.Instance.MainCamera.Camera.ScreenToWorldPoint(mousePosition), Color.white);
		}
		// Called on every planning step, including while on a platform or when no target exists.
		lander.UpdateNow();
	}

	float CorrectedOnTargetDistance(Vector3 landerPosition, Vector3 targetPosition)
	{
		// Widens the on-target tolerance with distance d from the target. The factor 0.3·d − 1 is
		// clamped to [1, 3], so with the defaults the tolerance is 0.8 at d = 2, 0.8 × 2 = 1.6 at
		// d = 10, and capped at 2.4 from about d = 13.3 onward.
		return OnTargetDistance * Mathf.Clamp(Vector3.Distance(landerPosition, targetPosition) * OnTargetDistanceLinearFactor + OnTargetDistanceLinearOffset, 1, OnTargetDistanceMaxFactor);
	}

	/// <summary>
	/// Returns the better of two plans by strict priority. A plan with a landing beats one without,
	/// and between two landings the lower ThrustTime + LandThrustTime wins. Next, a surviving plan
	/// beats a crashed one. If both end within tolerance, the one arriving slower than TargetSpeed
	/// wins, and otherwise the shorter thrust wins. Failing all of that, the one closer in x wins.
	/// Ties go to b.
	/// </summary>
	LookAheadResult Compare(LookAheadResult a, LookAheadResult b, Vector3 targetPosition, Lander lander)
	{
		// The tolerance comes from the lander's current position, so both plans are judged against
		// the same width.
		var correctedOnTargetDistance = CorrectedOnTargetDistance(lander.transform.position, targetPosition);
		var aDist = TargetDistance(a.Position, targetPosition, correctedOnTargetDistance);
		var bDist = TargetDistance(b.Position, targetPosition, correctedOnTargetDistance);
		if (a.LandTime < float.PositiveInfinity && b.LandTime < float.PositiveInfinity)
			return a.LandThrustTime + a.ThrustTime < b.LandThrustTime + b.ThrustTime ? a : b;
		if (a.LandTime < float.PositiveInfinity)
			return a;
		if (b.LandTime < float.PositiveInfinity)
			return b;
		if (b.Dead && !a.Dead)
			return a;
		if (a.Dead && !b.Dead)
			return b;
		if (aDist <= 0 && bDist <= 0)
		{
			if (a.Velocity.magnitude < TargetSpeed && b.Velocity.magnitude < TargetSpeed)
				return a.ThrustTime < b.ThrustTime ? a : b;
			if (a.Velocity.magnitude < TargetSpeed)
				return a;
			if (b.Velocity.magnitude < TargetSpeed)
				return b;
			return a.ThrustTime < b.ThrustTime ? a : b;
		}
		return aDist < bDist ? a : b;
	}

	float TargetDistance(Vector3 position, Vector3 targetPosition, float onTargetDistance)
	{
		// Horizontal miss beyond the tolerance, or zero inside it: x 5 against target x 3 with
		// tolerance 0.8 gives 1.2.
		return Mathf.Max(0, Mathf.Abs(position.x - targetPosition.x) - onTargetDistance);
	}

	/// <summary>
	/// Finds the thrust-time window that puts the final x between points 4 × OnTargetDistance on
	/// either side of the target, then samples plans across that window.
	/// </summary>
	private void AddLookAheads(Lander lander, bool left, bool right, Vector3 target, List<LookAheadResult> lookaheads)
	{
		// Both searches span thrust times from 0 to ThrustLookAhead.
		var targetLeft = LookAheadSearch(lander, left, right, target - Vector3.right * OnTargetDistance * 4, 0, ThrustLookAhead, 0);
		var targetRight = LookAheadSearch(lander, left, right, target + Vector3.right * OnTargetDistance * 4, 0, ThrustLookAhead, 0);
		// With the right thruster alone the left-side point needs the longer thrust, so the ends
		// are put in order first.
		var shorter = Mathf.Min(targetLeft, targetRight);
		targetRight = Mathf.Max(targetLeft, targetRight);
		targetLeft = shorter;
		// Rounds outward to whole fixed steps, the unit in which the simulation applies thrust.
		// With a 0.02 s step, 0.333 becomes 0.32 and 0.891 becomes 0.9.
		targetLeft = Mathf.Floor(targetLeft / Time.fixedDeltaTime) * Time.fixedDeltaTime;
		targetRight = Mathf.Ceil(targetRight / Time.fixedDeltaTime) * Time.fixedDeltaTime;
		if (targetLeft > 0)
			lookaheads.Add(LookAhead(lander, left, right, targetLeft, target, true));
		if (targetRight > 0)
			lookaheads.Add(LookAhead(lander, left, right, targetRight, target, true));
		// The full-length burn is tried as well.
		lookaheads.Add(LookAhead(lander, left, right, ThrustLookAhead, target, true));
		var interval = (targetRight - targetLeft) / ThrustSubdivisions;
		// The interval is rounded up to whole steps, so samples can run past targetRight. For
		// example, the window 0.32–0.9 split 6 ways gives 0.0967, which rounds to 0.1, so samples
		// run from 0.32 to 0.92.
		interval = Mathf.Ceil(interval / Time.fixedDeltaTime) * Time.fixedDeltaTime;
		for (var i = 0; i <= ThrustSubdivisions; i++)
		{
			var thrustTime = targetLeft + interval * i;
			// A zero thrust time is skipped here, since FixedUpdate adds the no-thrust plan
			// separately.
			if (thrustTime > 0)
				lookaheads.Add(LookAhead(lander, left, right, thrustTime, target, true));
		}
	}

	/// <summary>
	/// Bisects [min, max] for the thrust time whose simulated end x meets target.x, without
	/// collision or landing checks. After MaxSearchSteps halvings it returns the midpoint of the
	/// remaining range; with the defaults that costs 5 simulations and leaves an error of at most
	/// 1.667 / 64 ≈ 0.026 s.
	/// </summary>
	float LookAheadSearch(Lander lander, bool left, bool right, Vector3 target, float min, float max, int step)
	{
		var mid = (max + min) / 2;
		if (step >= MaxSearchSteps)
			return mid;
		var lookAhead = LookAhead(lander, left, right, mid, target, false);
		// Stops early once the end point lies within 0.1 of the target in 3D.
		if (Vector3.Distance(lookAhead.Position, target) < 0.1f)
			return mid;
		// With only the right thruster, more thrust is treated as moving the end point toward
		// smaller x, so the halving direction flips.
		var inverted = right && !left;
		if (!inverted && lookAhead.Position.x > target.x || inverted && lookAhead.Position.x < target.x)
			return LookAheadSearch(lander, left, right, target, min, mid, step + 1);
		return LookAheadSearch(lander, left, right, target, mid, max, step + 1);
	}

	Vector3 Acceleration(Lander lander, bool left, bool right)
	{
		// Sum of the chosen thruster vectors scaled by the lander's Factor; zero when neither
		// thruster fires.
		var acceleration = Vector3.zero;
		if (left)
			acceleration += lander.LeftThruster * lander.Factor;
		if (right)
			acceleration += lander.RightThruster * lander.Factor;
		return acceleration;
	}

	/// <summary>
	/// Simulates the lander from its current rigidbody state for up to MaxLookAhead seconds,
	/// holding the chosen thrusters for thrustTime. With collisionsAndLanding set, it also checks
	/// for crashes, tries a landing burn at every step and draws the path; LookAheadSearch leaves
	/// this off.
	/// </summary>
	private LookAheadResult LookAhead(Lander lander, bool left, bool right, float thrustTime, Vector3 target, bool collisionsAndLanding)
	{
		var result = new LookAheadResult();

		result.Position = lander.Rigidbody.position;
		result.Velocity = lander.Rigidbody.velocity;
		result.Time = 0;
		result.ThrustTime = thrustTime;
		result.Left = left;
		result.Right = right;
		result.LandTime = float.PositiveInfinity;
		result.LandThrustTime = float.PositiveInfinity;

		// Apply acceleration
		var acceleration = Acceleration(lander, left, right);

		// Collider bounds grown by 10% give a margin for the overlap tests, and boundsOffset keeps
		// the box placed relative to the transform.
		var bounds = lander.GetComponent<Collider>().bounds;
		bounds.extents *= 1.1f;
		var boundsOffset = bounds.center - lander.transform.position;


		// Yellow means both thrusters, red left only, green right only, blue none.
		var color = left ? right ? Color.yellow : Color.red : right ? Color.green : Color.blue;
		var lastPosition = result.Position;
		var steps = Mathf.FloorToInt(MaxLookAhead / Time.fixedDeltaTime);
		for (var i = 0; i < steps; i++)
		{
			// Explicit Euler: position first advances on the previous velocity. Velocity is then
			// updated by thrust (while Time < thrustTime), by gravity, and by drag applied as a
			// factor of 1 − dt·drag.
			result.Position += result.Velocity * Time.fixedDeltaTime;
			if (result.Time < thrustTime)
			{
				result.Velocity += acceleration * Time.fixedDeltaTime;
			}
			result.Velocity += Physics.gravity * Time.fixedDeltaTime;
			result.Velocity *= 1 - Time.fixedDeltaTime * lander.Rigidbody.drag;
			result.Time += Time.fixedDeltaTime;

			// Zero marks a value not yet recorded.
			if (result.PositionAfterThrust == Vector3.zero && result.Time >= thrustTime)
			{
				result.PositionAfterThrust = result.Position;
				result.VelocityAfterThrust = result.Velocity;
			}

			// Land can be predicted regardless of thrust used
			if (LookAheadLanding && collisionsAndLanding)
				TryLanding(lander, ref result, target, true, true);

			if (DebugDraw && result.Time >= thrustTime)
				color.a = 0.5f;
			if (DebugDraw && collisionsAndLanding)
				Debug.DrawLine(lastPosition, result.Position, color);

			// Check simulated collisions
			if (CheckCollisions && collisionsAndLanding)
			{
				// Any Floor or Bounce collider inside the enlarged box marks the plan dead and
				// ends the simulation.
				var overlaps = Physics.OverlapBox(result.Position + boundsOffset, bounds.extents);
				for (var j = 0; j < overlaps.Length; j++)
				{
					if (overlaps[j].GetComponent<Floor>() != null || overlaps[j].GetComponent<Bounce>() != null)
					{
						result.Dead = true;
						if (DebugDraw)
							DebugDrawCross(result.Position, color);
						break;
					}
				}
				if (result.Dead)
					break;
			}

			// If we can land before this point, just stop looking forward,
			// as the hole trajectory doesn't include an impact.
			// Same when hitting terrain.
			if (lastPosition.y >= target.y && result.Position.y < target.y || result.Position.y < 0)
				break;
			// Updated only after the crossing test, which needs the previous point.
			lastPosition = result.Position;
		}
		// Marks where the landing burn starts and redraws that burn.
		if (collisionsAndLanding && DebugDraw && result.LandTime < float.PositiveInfinity)
		{
			Debug.DrawLine(result.LandTimePosition + Vector3.right * 0.1f, result.LandTimePosition + Vector3.left * 0.1f, color);
			DebugDrawLanding(lander, result);
		}
		if (collisionsAndLanding && DebugPrintExtra)
			Debug.Log($"t={result.ThrustTime} L={result.Left} R={result.Right} v={result.Velocity.magnitude} d={TargetDistance(result.Position, target, CorrectedOnTargetDistance(lander.transform.position, target))} lt={result.LandTime}");
		return result;
	}

	/// <summary>
	/// Checks whether a burn with the given thrusters, started from the current simulated state,
	/// would bring the lander down onto the target. If so, it records this point on the path as the
	/// start of the landing.
	/// </summary>
	private void TryLanding(Lander lander, ref LookAheadResult result, Vector3 target, bool left, bool right)
	{
		// Attempt to solve time until landing on target and check if viable
		var trajectory = new Trajectory(result.Position, result.Velocity, lander.Rigidbody.drag, Physics.gravity + Acceleration(lander, left, right));
		var landingTime = trajectory.TimeToHeight(target.y);
		var debugging = false;
		if (DebugDraw)
		{
			var screenPosition = Game.Instance.MainCamera.Camera.WorldToScreenPoint(result.Position);
			screenPosition.z = 0;
			// Only the simulated point within 3 pixels of the mouse is drawn and logged, so a
			// single step can be inspected.
			if (Vector3.Distance(screenPosition, Input.mousePosition) < 3)
			{
				debugging = true;
				if (landingTime > 0)
				{
					trajectory.DebugDraw(Mathf.Min(landingTime, 10), Time.fixedDeltaTime, Color.magenta);
				}
				Debug.Log("TryLanding " + landingTime);
			}
		}
		// landingThrustTime is the extra thruster time the landing burn costs; a trajectory with
		// neither thruster would count as zero.
		var landingThrustTime = left || right ? landingTime : 0;
		// A landing is accepted only if it lies more than one fixed step ahead, the earlier burn
		// plus landingThrustTime fits within ThrusterTimeLeft, and it needs less thrust than any
		// landing already found on this path.
		if (!float.IsNaN(landingTime) && landingTime > Time.fixedDeltaTime && landingTime < float.PositiveInfinity && landingThrustTime + result.ThrustTime < lander.ThrusterTimeLeft && landingThrustTime < result.LandThrustTime)
		{
			var landingPosition = trajectory.Position(landingTime);
			var landingVelocity = trajectory.Velocity(landingTime);

			if (debugging)
			{
				Debug.Log($"YDistance: {Mathf.Abs(landingPosition.y - target.y)}\nVelocity: {landingVelocity} {landingVelocity.magnitude}\n{landingThrustTime + result.ThrustTime} < {lander.ThrusterTimeLeft}\n{landingThrustTime} < {result.LandThrustTime}");
			}
			// Within range
			if (Mathf.Abs(landingPosition.y - target.y) < 0.1f && TargetDistance(landingPosition, target, OnTargetDistance) <= 0 && landingVelocity.y <= 0 && landingVelocity.magnitude <= TargetSpeed)
			{
				// Accepted only within 0.1 of target height, inside the strict OnTargetDistance in
				// x, not rising, and no faster than TargetSpeed. LandTime records when the burn
				// starts, not the moment of touchdown.
				result.LandTime = result.Time;
				result.LandThrustTime = landingThrustTime;
				result.LandTimePosition = result.Position;
				result.LandTimeVelocity = result.Velocity;
				result.LandThrustLeft = left;
				result.LandThrustRight = right;
			}
		}
	}

	/// <summary>
	/// Draws an X 0.4 units wide in the x–y plane.
	/// </summary>
	void DebugDrawCross(Vector3 position, Color color)
	{
		Debug.DrawLine(position + new Vector3(-0.2f, -0.2f), position + new Vector3(0.2f, 0.2f), color);
		Debug.DrawLine(position + new Vector3(-0.2f, 0.2f), position + new Vector3(0.2f, -0.2f), color);
	}

	private void DebugDrawLanding(Lander lander, LookAheadResult result)
	{
		// Rebuilds the landing burn from its recorded start state; a zero-length burn is drawn in
		// magenta for 2 s instead.
		var trajectory = new Trajectory(result.LandTimePosition, result.LandTimeVelocity, lander.Rigidbody.drag, Physics.gravity + Acceleration(lander, result.LandThrustLeft, result.LandThrustRight));
		trajectory.DebugDraw(result.LandThrustTime <= 0 ? 2 : result.LandThrustTime, Time.fixedDeltaTime, result.LandThrustTime <= 0 ? Color.magenta : Color.cyan);
	}
}
