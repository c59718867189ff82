/*
 * Plans a lander's hop from its current platform to the next one by searching over sequences of
 * timed thruster segments, then plays the chosen sequence into the game input one physics step at
 * a time. UpdateCoroutine waits until the game is ready, and whenever the lander rests on a
 * platform with no launch requested, it picks the target point and an optional coin collider and
 * drives OptimizeCoroutine across frames. That coroutine reseeds the random generator and runs the
 * selected strategy Tries times, keeping the lowest-cost plan. It then stores that plan in
 * CurrentFlightPlan, resets frameCount and optionally launches. Every candidate is simulated by
 * GetFlightPlanResult and scored by FlightPlanCost, and a plan replaces another only when its cost
 * is strictly lower. FixedUpdate then maps frameCount onto the segment whose frame span contains
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoLander2Coroutine : MonoBehaviour
{
	/// <summary>
	/// Landing point relative to a platform instance: the top centre of the prefab's collider
	/// (platformOffset, set in Init), raised by TargetHeightOffset.
	/// </summary>
	public Vector3 TargetOffset { get { return platformOffset + Vector3.up * TargetHeightOffset; } }

	/// <summary>
	/// Tolerance of the landing check, with x horizontal and y vertical; a miss inside it counts as
	/// zero, and y also decides whether the closing freefall reached the target height.
	/// </summary>
	public Vector3 OnTargetDistance = new Vector3(0.9f, 0.1f);
	/// <summary>
	/// Iteration budget: generations for the evolve strategies, mutation attempts for
	/// OptimizeRandom, and the maximum number of passes for OptimizeDeterministic.
	/// </summary>
	public int MaxSteps = 130;
	/// <summary>
	/// Starting step of OptimizeDeterministic, which halves it after each productive pass but never
	/// lets it fall below 1.
	/// </summary>
	public int InitialStepSize = 4;
	/// <summary>
	/// Scales lander.FallingFastMinThreshold; any final speed below the scaled threshold adds no
	/// velocity cost.
	/// </summary>
	public float TargetSpeedFactor = 0.95f;
	/// <summary>
	/// When non-zero, the cost grows with the distance between this point and the trajectory's
	/// average position; Vector3.zero switches the term off.
	/// </summary>
	public Vector3 TargetMean = Vector3.zero;
	/// <summary>
	/// Enlarges the lander's collider bounds for the overlap tests, so trajectories that pass close
	/// to the floor also count as collisions.
	/// </summary>
	public float ColliderFactor = 1.1f;
	public bool Launch = true;
	public bool CheckCollisions = true;
	/// <summary>
	/// Number of independent runs of the strategy; the first result is taken, and later ones
	/// replace it only when strictly cheaper.
	/// </summary>
	public int Tries = 1;
	/// <summary>
	/// Adds a closing thrustless segment that coasts until the target height is reached.
	/// </summary>
	public bool UseFreefallAtFlightPlanEnd = true;
	/// <summary>
	/// The cost is |Fuel - TargetFuel| × CostFuelFactor, so thruster use is pulled toward this
	/// frame count rather than simply minimised.
	/// </summary>
	public float TargetFuel;
	/// <summary>
	/// Searches the space between lander and target for a Coin and makes the plan try to touch it.
	/// </summary>
	public bool AutoGrabCoin;
	/// <summary>
	/// Seeds of the Evolve population: the base plans, an empty plan, or both.
	/// </summary>
	public bool EvolveUseBasePlans = true;
	public bool EvolveUseEmptyPlan;
	/// <summary>
	/// Number of children per evolve step built by Fuck from two random members; 0 turns this off.
	/// </summary>
	public int FucksPerStep;
	public Mutation CurrentMutation;
	/// <summary>
	/// Number of mutated children added to the population in each evolve step.
	/// </summary>
	public int MutationsPerStep = 7;
	/// <summary>
	/// Largest frame change per segment in one mutation; both bounds are included, so 4 gives a
	/// change from -4 to +4.
	/// </summary>
	public int MutationRange = 4;
	/// <summary>
	/// Population kept after each evolve step's sort; the cheapest plans survive.
	/// </summary>
	public int PopulationSize = 15;
	public float TargetHeightOffset = 0.6f;

	/// <summary>
	/// Each penalty adds its base once when it is non-zero, plus its factor times its size. With
	/// these defaults a Distance of 0.5 costs 1000 + 50 = 1050, while any collision adds a flat
	/// 1000000 however late it happens.
	/// </summary>
	public float CostDistanceBase = 1000;
	public float CostDistanceFactor = 100;
	public float CostVelocityBase = 1000;
	public float CostVelocityFactor = 100;
	public float CostGrabBase = 1000;
	public float CostGrabFactor = 10;
	public float CostCollision = 1000000;
	public float CostFuelFactor = 1;
	public float CostMeanFactor = 50;

	/// <summary>
	/// Only OptimizeRandom yields inside the search; Evolve, EvolveEach and EvaluateCurrent finish
	/// each try within one frame.
	/// </summary>
	public Strategy CurrentStrategy = Strategy.OptimizeRandom;

	/// <summary>
	/// Hand-made starting plans, each Thrust being (frames, left, right). In the first plan the
	/// segments total 16 + 33 + 190 + 40 = 279 frames, and only the 89 frames of its thrusting
	/// segments count as fuel.
	/// </summary>
	public FlightPlan[] BaseFlightPlans = new FlightPlan[]
	{
		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(16, false, true),
				new Thrust(33, true, false),
				new Thrust(190, false, false),
				new Thrust(40, true, true),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(30, true, false),
				new Thrust(20, false, true),
				new Thrust(180, false, false),
				new Thrust(20, false, true),
				new Thrust(40, true, true),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(15, true, false),
				new Thrust(145, false, false),
				new Thrust(55, true, true),
				new Thrust(27, true, false),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(100, false, false),
				new Thrust(29, true, false),
				new Thrust(51, true, true),
				new Thrust(126, false, false),
				new Thrust(52, true, true),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(10, true, true),
				new Thrust(13, true, false),
				new Thrust(135, false, false),
				new Thrust(20, true, false),
				new Thrust(60, false, false),
				new Thrust(37, true, true),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(30, true, false),
				new Thrust(10, true, true),
				new Thrust(130, false, false),
				new Thrust(20, true, false),
				new Thrust(60, false, false),
				new Thrust(40, false, true),
			},
		},

		new FlightPlan
		{
			Thrusts = new Thrust[]
			{
				new Thrust(114, false, false),
				new Thrust(20, false, true),
				new Thrust(33, true, false),
				new Thrust(20, false, false),
				new Thrust(60, true, true),
			},
		},
	};

	public bool DrawBestTrajectory = true;
	public bool DrawAllTrajectories;

	/// <summary>
	/// With GenerateSeed off, each optimisation reseeds from Seed, so the same start state repeats
	/// the same random choices.
	/// </summary>
	public bool GenerateSeed = true;
	public int Seed;

	/// <summary>
	/// Replaced at the start of every OptimizeCoroutine according to GenerateSeed and Seed.
	/// </summary>
	private System.Random random = new System.Random();
	/// <summary>
	/// GetDirections results keyed by plan length; the cached arrays are shared, so callers must
	/// not change them.
	/// </summary>
	private Dictionary<int, List<int[]>> directionsCache = new Dictionary<int, List<int[]>>();
	private Vector3 platformOffset;
	/// <summary>
	/// Physics steps since the current plan was chosen; OptimizeCoroutine sets it to 1 and
	/// FixedUpdate advances it.
	/// </summary>
	private int frameCount;

	private bool init;

	/// <summary>
	/// One segment of a plan: which thrusters are held, for Frames physics steps; both flags set
	/// means both thrusters fire.
	/// </summary>
	[Serializable]
	public struct Thrust
	{
		public bool Left;
		public bool Right;
		public int Frames;

		public Thrust(int frames, bool left, bool right)
		{
			this.Frames = frames;
			this.Left = left;
			this.Right = right;
		}
	}

	/// <summary>
	/// Reference holder that lets an iterator method hand a FlightPlan struct back, since iterators
	/// cannot take ref or out parameters.
	/// </summary>
	public class FlightPlanContainer
	{
		public FlightPlan Value;
	}

	/// <summary>
	/// Simulated outcome of a plan, filled by GetFlightPlanResult and read by FlightPlanCost.
	/// </summary>
	[Serializable]
	public class FlightPlanResult
	{
		/// <summary>
		/// Miss beyond OnTargetDistance, with the horizontal excess weighted by 100.
		/// </summary>
		public float Distance;
		/// <summary>
		/// Final speed above the scaled FallingFastMinThreshold, or 0.
		/// </summary>
		public float Velocity;
		/// <summary>
		/// Frames spent with at least one thruster on.
		/// </summary>
		public int Fuel;
		/// <summary>
		/// Mathf.Infinity when nothing was hit; otherwise the time into the colliding segment at
		/// which the first hit was found.
		/// </summary>
		public float CollideTime;
		/// <summary>
		/// 0 when there is no coin or the lander's capsule touched it; otherwise the closest
		/// approach.
		/// </summary>
		public float GrabDistance;
		public Vector3 MeanPosition;
		/// <summary>
		/// Length of the closing coast to target height; 0 when it was not used or did not reach
		/// the target.
		/// </summary>
		public float FreefallTime;
		/// <summary>
		/// The start state and target are kept so MutateRandomKeepDirection can re-simulate
		/// variants without the caller's arguments.
		/// </summary>
		public Vector3 StartPosition;
		public Vector3 StartVelocity;
		public Vector3 TargetPosition;
	}

	/// <summary>
	/// A struct, so copies share the Thrusts array and Result object; the helpers below that change
	/// segments build a new array instead of editing one in place.
	/// </summary>
	[Serializable]
	public struct FlightPlan
	{
		public Thrust[] Thrusts;
		public FlightPlanResult Result;
	}

	public enum Mutation
	{
		RandomDirection,
		RandomKeepDirection,
		AddThrust,
	}

	public enum Strategy
	{
		Evolve,
		EvolveEach,
		OptimizeRandom,
		EvaluateCurrent,
	}

	/// <summary>
	/// Plan replayed by FixedUpdate, and the plan re-scored by the EvaluateCurrent strategy.
	/// </summary>
	public FlightPlan CurrentFlightPlan;

	/// <summary>
	/// Finds the top centre of the platform prefab's collider bounds relative to the prefab root.
	/// With bounds centred at (0, 0.5, 0), a y extent of 0.5 and the root at the origin, the offset
	/// is (0, 1, 0).
	/// </summary>
	public void Init()
	{
		init = true;
		var prefab = WorldGenerator.Instance.PlatformGenerator.Prefab;
		var platformCollider = prefab.GetComponentInChildren<Collider>();
		var pos = platformCollider.bounds.center;
		pos.y += platformCollider.bounds.extents.y;
		platformOffset = pos - prefab.transform.position;
	}
	
	void Start()
	{
		StartCoroutine(UpdateCoroutine());
	}
	
	IEnumerator UpdateCoroutine()
	{
		// Planning waits while the game is not ready, the lander is dead, or play mode has
		// stopped.
		while (!Game.Instance.Ready || Game.Instance.CurrentLander.IsDead || !Application.isPlaying)
		{
			yield return null;
		}

		if (!init)
		{
			Init();
		}

		while (true)
		{
			// Plans are made only while the lander rests on a platform with no launch pending; in
			// flight, or with a launch pending, the launch flag is cleared every frame.
			if (Game.Instance.OnPlatform && !GameInput.Instance.Launch)
			{
				var lander = Game.Instance.CurrentLander;
				// The target is the platform after the one the save game records for the lander.
				var targetPosition = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);
				targetPosition += TargetOffset;
				Collider grab = null;
				if (AutoGrabCoin)
				{
					// The search box is centred midway between lander and target and is two units
					// wider on each side than the horizontal gap: lander at x 0 and target at x 10
					// give centre 5 and half width 7.
					var colliders = Physics.OverlapBox((targetPosition + lander.transform.position) / 2, new Vector3((targetPosition.x - lander.transform.position.x) / 2 + 2, 30, 1));
					foreach (var c in colliders)
					{
						var coin = c.GetComponent<Coin>();
						if (coin)
						{
							grab = c;
							break;
						}
					}
				}

				// The nested coroutine is stepped by hand, waiting a frame each time it yields, so
				// a long search is spread across frames.
				var coroutine = OptimizeCoroutine(lander, targetPosition, grab);
				while (coroutine.MoveNext())
				{
					yield return null;
				}
			}
			else
			{
				GameInput.Instance.Launch = false;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Replays CurrentFlightPlan while the lander is off a platform, setting the thruster inputs
	/// before forcing the lander's update.
	/// </summary>
	void FixedUpdate()
	{
		if (Game.Instance.CurrentLander != null && !Game.Instance.OnPlatform && CurrentFlightPlan.Thrusts != null)
		{
			// Subtracts each segment's length until the remaining count fits. With segments of 16
			// and 33 frames, frameCount 1 to 16 plays segment 0 and 17 becomes 1 in segment 1;
			// after the last segment both thrusters turn off.
			int frame = frameCount;
			for (int i = 0; i <= CurrentFlightPlan.Thrusts.Length; i++)
			{
				if (i == CurrentFlightPlan.Thrusts.Length)
				{
					GameInput.Instance.Left = false;
					GameInput.Instance.Right = false;
					break;
				}
				Thrust thrust = CurrentFlightPlan.Thrusts[i];
				if (frame <= thrust.Frames)
				{
					GameInput.Instance.Left = thrust.Left;
					GameInput.Instance.Right = thrust.Right;
					break;
				}
				else
				{
					frame -= thrust.Frames;
				}
			}

			Game.Instance.CurrentLander.UpdateNow();
			frameCount++;
		}
	}

	/// <summary>
	/// Runs OptimizeCoroutine to completion in a single call, ignoring its yields, and launches as
	/// well if Launch is set.
	/// </summary>
	public void Optimize(Lander lander, Vector3 targetPosition, Collider grab)
	{
		IEnumerator coroutine = OptimizeCoroutine(lander, targetPosition, grab);
		while (coroutine.MoveNext()) {}
	}

	IEnumerator OptimizeCoroutine(Lander lander, Vector3 targetPosition, Collider grab)
	{
		float startTime = Time.realtimeSinceStartup;

		if (GenerateSeed)
		{
			random = new System.Random();
		}
		else
		{
			random = new System.Random(Seed);
		}

		// Stored results refer to an earlier start and target; OptimizeEvolveStep only evaluates
		// plans whose Result is null, so clearing them forces a fresh score.
		for (int i = 0; i < BaseFlightPlans.Length; i++)
		{
			BaseFlightPlans[i].Result = null;
		}

		FlightPlan plan = new FlightPlan();
		for (int t = 0; t < Tries; t++)
		{
			FlightPlan newPlan;
			switch (CurrentStrategy)
			{
				case Strategy.Evolve:
				newPlan = GetBestFlightPlanEvolve(lander, targetPosition, grab);
				break;

				case Strategy.EvolveEach:
				newPlan = GetBestFlightPlanEvolveEach(lander, targetPosition, grab);
				break;

				// Re-scores the plan already held, starting from the lander's current position,
				// without searching.
				case Strategy.EvaluateCurrent:
				newPlan = CurrentFlightPlan;
				newPlan.Result = GetFlightPlanResult(lander, lander.transform.position, newPlan, targetPosition, grab);
				break;

				// OptimizeRandom and any other value land here, and this branch passes the nested
				// coroutine's yields through.
				default:
				var bestPlan = new FlightPlanContainer();
				var coroutine = GetBestFlightPlan(lander, targetPosition, grab, bestPlan);
				while (coroutine.MoveNext()) { yield return null; }

				newPlan = bestPlan.Value;
				break;
			}

			if (t == 0 || BetterFlightPlan(newPlan.Result, plan.Result))
			{
				plan = newPlan;
			}

			yield return null;
		}

		FlightPlanResult result = plan.Result;

		float elapsed = Time.realtimeSinceStartup - startTime;

		Debug.Log("D=" + result.Distance + " V=" + result.Velocity + " F=" + result.Fuel + (result.CollideTime < Mathf.Infinity ? "X" : string.Empty) + " G=" + result.GrabDistance + " T=" + elapsed + "s");
		CurrentFlightPlan = plan;
		CurrentFlightPlan.Result = result;
		// Starts at 1 because FixedUpdate gives segment 0 the frames 1 to Frames.
		frameCount = 1;

		if (Launch)
		{
			lander.Launch();
		}
	}

	/// <summary>
	/// One population shared by all seeds, evolved for MaxSteps generations; index 0 holds the
	/// cheapest plan after the last sort.
	/// </summary>
	FlightPlan GetBestFlightPlanEvolve(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var plans = new List<FlightPlan>();

		if (EvolveUseBasePlans)
		{
			for (int i = 0; i < BaseFlightPlans.Length; i++)
			{
				plans.Add(BaseFlightPlans[i]);
			}
		}

		if (EvolveUseEmptyPlan)
		{
			plans.Add(new FlightPlan { Thrusts = new Thrust[0] });
		}

		for (int i = 0; i < MaxSteps; i++)
		{
			OptimizeEvolveStep(lander, lander.transform.position, plans, targetPosition, grab);
		}

		return plans[0];
	}

	/// <summary>
	/// Evolves a separate population for each base plan, each starting with that single plan, then
	/// compares the winners.
	/// </summary>
	FlightPlan GetBestFlightPlanEvolveEach(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var bestPlans = new List<FlightPlan>();

		for (int i = 0; i < BaseFlightPlans.Length; i++)
		{
			var plans = new List<FlightPlan> { BaseFlightPlans[i] };
			for (int j = 0; j < MaxSteps; j++)
			{
				OptimizeEvolveStep(lander, lander.transform.position, plans, targetPosition, grab);
			}

			bestPlans.Add(plans[0]);
		}

		return GetBestPlanInList(bestPlans);
	}

	/// <summary>
	/// Hill-climbs each base plan with OptimizeRandom, passing its yields through, and puts the
	/// cheapest result into the container.
	/// </summary>
	IEnumerator GetBestFlightPlan(Lander lander, Vector3 targetPosition, Collider grab, FlightPlanContainer bestFlightPlan)
	{
		var plans = new List<FlightPlan>();

		for (int i = 0; i < BaseFlightPlans.Length; i++)
		{
			var result = new FlightPlanContainer();
			var coroutine = OptimizeRandom(lander, lander.transform.position, BaseFlightPlans[i], targetPosition, grab, result);
			while (coroutine.MoveNext()) { yield return null; }

			plans.Add(result.Value);
		}

		bestFlightPlan.Value = GetBestPlanInList(plans);
	}

	/// <summary>
	/// Needs a non-empty list; on equal cost the earlier plan is kept because the comparison is
	/// strict.
	/// </summary>
	FlightPlan GetBestPlanInList(List<FlightPlan> plans)
	{
		var bestPlan = plans[0];
		for (int i = 1; i < plans.Count; i++)
		{
			if (BetterFlightPlan(plans[i].Result, bestPlan.Result))
			{
				bestPlan = plans[i];
			}
		}

		return bestPlan;
	}

	/// <summary>
	/// Gravity plus each active thruster's vector scaled by lander.Factor; with both thrusters on,
	/// both vectors are added.
	/// </summary>
	Vector3 Acceleration(Lander lander, Thrust thrust)
	{
		var acceleration = Physics.gravity;
		if (thrust.Left)
		{
			acceleration += lander.LeftThruster * lander.Factor;
		}
		if (thrust.Right)
		{
			acceleration += lander.RightThruster * lander.Factor;
		}
		return acceleration;
	}

	Color ThrustColor(Thrust thrust)
	{
		// Yellow both, red left only, green right only, blue none.
		return thrust.Left ? thrust.Right ? Color.yellow : Color.red : thrust.Right ? Color.green : Color.blue;
	}

	/// <summary>
	/// Builds, for each index i, the vectors that move one frame from i to each later index j,
	/// followed by the unit vector for i: n(n+1)/2 vectors. For length 3 the order is [1,-1,0],
	/// [1,0,-1], [1,0,0], [0,1,-1], [0,1,0], [0,0,1]; the difference vectors shift timing while
	/// keeping the total duration.
	/// </summary>
	List<int[]> GetDirections(int length)
	{		
		List<int[]> directions = null;
		if (directionsCache.TryGetValue(length, out directions)) { return directions; }

		directions = new List<int[]>();

		for (int i = 0; i < length; i++)
		{
			var unit = new int[length];
			for (int j = 0; j < unit.Length; j++)
			{
				unit[j] = i == j ? 1 : 0;

				if (j > i)
				{
					var difference = new int[length];
					for (int k = 0; k < length; k++)
					{
						difference[k] = i == k ? 1 : j == k ? - 1 : 0;
					}
					directions.Add(difference);
				}
			}

			directions.Add(unit);
		}

		directionsCache[length] = directions;
		return directions;
	}

	/// <summary>
	/// Pattern search: each direction is tried at +stepSize and then -stepSize, and any improvement
	/// is accepted at once. The search stops after a pass with no gain, and the step goes 4, 2, 1,
	/// 1 across productive passes.
	/// </summary>
	FlightPlan OptimizeDeterministic(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab)
	{
		var result = GetFlightPlanResult(lander, startPosition, plan, target, grab);
		var directions = GetDirections(plan.Thrusts.Length);
		int stepSize = InitialStepSize;
		for (int s = 0; s < MaxSteps; s++)
		{
			bool progress = false;

			for (int i = 0; i < directions.Count; i++)
			{
				var newPlan = AddPlanDirection(plan, directions[i], stepSize);
				var newResult = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
				if (BetterFlightPlan(newResult, result))
				{
					plan = newPlan;
					result = newResult;
					progress = true;
					// When the positive step already helped, the negative step for this direction
					// is skipped.
					continue;
				}

				newPlan = AddPlanDirection(plan, directions[i], - stepSize);
				newResult = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
				if (BetterFlightPlan(newResult, result))
				{
					plan = newPlan;
					result = newResult;
					progress = true;
				}
			}

			if (!progress)
			{
				break;
			}

			stepSize /= 2;
			if (stepSize < 1)
			{
				stepSize = 1;
			}
		}

		return plan;
	}

	/// <summary>
	/// Hill climb in which a mutant replaces the plan only when strictly cheaper; it yields when s
	/// is a multiple of 20, so 130 steps yield 7 times.
	/// </summary>
	IEnumerator OptimizeRandom(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab, FlightPlanContainer result)
	{
		plan.Result = GetFlightPlanResult(lander, startPosition, plan, target, grab);
		for (int s = 0; s < MaxSteps; s++)
		{
			var newPlan = Mutate(plan, grab);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			if (BetterFlightPlan(newPlan.Result, plan.Result))
			{
				plan = newPlan;
			}

			if (s % 20 == 0)
			{
				yield return null;
			}
		}

		result.Value = plan;
	}

	/// <summary>
	/// One generation: score any unscored plans, add mutants and crossovers, sort by cost and keep
	/// PopulationSize. With 15 plans and 7 mutations the list grows to 22 and is cut back to 15.
	/// Parents are drawn from the growing list, so a child added in this step can itself be chosen
	/// as a parent.
	/// </summary>
	void OptimizeEvolveStep(Lander lander, Vector3 startPosition, List<FlightPlan> plans, Vector3 target, Collider grab)
	{
		for (int i = 0; i < plans.Count; i++)
		{
			if (plans[i].Result == null)
			{
				var plan = plans[i];
				plan.Result = GetFlightPlanResult(lander, startPosition, plan, target, grab);
				plans[i] = plan;
			}
		}

		for (int i = 0; i < MutationsPerStep; i++)
		{
			var newPlan = Mutate(plans[random.Next(0, plans.Count)], grab);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			plans.Add(newPlan);
		}

		for (int i = 0; i < FucksPerStep; i++)
		{
			var newPlan = Fuck(plans[random.Next(0, plans.Count)], plans[random.Next(0, plans.Count)]);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			plans.Add(newPlan);
		}

		plans.Sort((FlightPlan p1, FlightPlan p2) => { return FlightPlanCost(p1.Result).CompareTo(FlightPlanCost(p2.Result)); });
		if (plans.Count > PopulationSize)
		{
			plans.RemoveRange(PopulationSize, plans.Count - PopulationSize);
		}
	}

	/// <summary>
	/// Adding 1-3 mod 4 means direction never repeats, so neighbouring thrusts always use
	/// different pairs (0 none, 1 both, 2 right only, 3 left only). A plan has 3-6 thrusts of 5-99
	/// frames each.
	/// </summary>
	FlightPlan RandomPlan()
	{
		var plan = new FlightPlan();
		plan.Thrusts = new Thrust[random.Next(3, 7)];
		int direction = random.Next(0, 4);
		for (int t = 0; t < plan.Thrusts.Length; t++)
		{
			direction = (direction + random.Next(1, 4)) % 4;
			plan.Thrusts[t] = new Thrust(random.Next(5, 100), direction == 1 || direction == 3, direction == 1 || direction == 2);
		}

		return plan;
	}

	/// <summary>
	/// Takes the first half of p1's segments and the last half of p2's, with each half rounded
	/// down: 5 and 4 segments give p1[0..1] followed by p2[2..3]. Two one-segment parents give an
	/// empty plan; the child has no Result until the caller scores it.
	/// </summary>
	FlightPlan Fuck(FlightPlan p1, FlightPlan p2)
	{
		var l1 = p1.Thrusts.Length / 2;
		var l2 = p2.Thrusts.Length / 2;
		var plan = new FlightPlan();
		plan.Thrusts = new Thrust[l1 + l2];
		int i;
		for (i = 0; i < l1; i++)
		{
			plan.Thrusts[i] = p1.Thrusts[i];
		}
		for (i = 0; i < l2; i++)
		{
			plan.Thrusts[l1 + i] = p2.Thrusts[i + (p2.Thrusts.Length - l2)];
		}
		return plan;
	}

	/// <summary>
	/// Any value outside the cases returns the same plan, sharing its array.
	/// </summary>
	FlightPlan Mutate(FlightPlan plan, Collider grab)
	{
		switch (CurrentMutation)
		{
			case Mutation.RandomDirection: return MutateRandomDirection(plan);
			case Mutation.AddThrust: return MutateAddThrust(plan);
			case Mutation.RandomKeepDirection: return MutateRandomKeepDirection(plan, grab);
		}

		return plan;
	}

	/// <summary>
	/// Shifts every segment by its own random amount and clamps at 0; zero-length segments stay in
	/// the plan.
	/// </summary>
	FlightPlan MutateRandomDirection(FlightPlan plan)
	{
		int[] direction = new int[plan.Thrusts.Length];
		for (int t = 0; t < direction.Length; t++)
		{
			direction[t] = random.Next(-MutationRange, MutationRange + 1);
		}

		return AddPlanDirection(plan, direction, 1);
	}

	/// <summary>
	/// Line search: one random direction is applied repeatedly, up to 50 times, while the cost
	/// strictly drops. It needs plan.Result to be set for the start and target, and it simulates
	/// with Game.Instance.CurrentLander. If the first step does not help, the input plan is
	/// returned unchanged.
	/// </summary>
	FlightPlan MutateRandomKeepDirection(FlightPlan plan, Collider grab)
	{
		int[] direction = new int[plan.Thrusts.Length];
		for (int t = 0; t < direction.Length; t++)
		{
			direction[t] = random.Next(-MutationRange, MutationRange + 1);
		}

		var testPlan = plan;
		for (int i = 0; i < 50; i++)
		{
			var newPlan = AddPlanDirection(testPlan, direction, 1);
			newPlan.Result = GetFlightPlanResult(Game.Instance.CurrentLander, plan.Result.StartPosition, newPlan, plan.Result.TargetPosition, grab);

			if (BetterFlightPlan(newPlan.Result, testPlan.Result))
			{
				testPlan = newPlan;
			}
			else
			{
				break;
			}
		}
		
		return testPlan;
	}

	FlightPlan MutateAddThrust(FlightPlan plan)
	{
		var newPlan = new FlightPlan();

		// A plan that already lands within tolerance and still coasts for more than 0.1 s has that
		// coast turned into explicit frames. With a 0.02 s step, a 0.5 s coast becomes 25 frames,
		// either added to a final coasting segment or appended as a new one.
		if (plan.Result != null && plan.Result.Distance == 0 && plan.Result.FreefallTime > 0.1f)
		{
			if (!plan.Thrusts[plan.Thrusts.Length - 1].Left && !plan.Thrusts[plan.Thrusts.Length - 1].Right)
			{
				newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
				for (int t = 0; t < plan.Thrusts.Length; t++)
				{
					newPlan.Thrusts[t] = plan.Thrusts[t];
				}
				newPlan.Thrusts[plan.Thrusts.Length - 1].Frames += Mathf.RoundToInt(plan.Result.FreefallTime / Time.fixedDeltaTime);
			}
			else
			{
				newPlan.Thrusts = new Thrust[plan.Thrusts.Length + 1];
				for (int t = 0; t < plan.Thrusts.Length; t++)
				{
					newPlan.Thrusts[t] = plan.Thrusts[t];
				}
				newPlan.Thrusts[plan.Thrusts.Length] = new Thrust(Mathf.RoundToInt(plan.Result.FreefallTime / Time.fixedDeltaTime), false, false);
			}
			// The extended plan is the one mutated below.
			plan = newPlan;
			// A fresh value, so the branches below build their own arrays and return no stale
			// Result.
			newPlan = new FlightPlan();
		}

		// An index equal to the length means the new segment goes at the end.
		int index = random.Next(0, plan.Thrusts.Length + 1);
		// Here 0 means both thrusters, 1 neither, 2 right only and 3 left only; RandomPlan uses a
		// different mapping.
		int direction = random.Next(0, 4);

		// If the segment at the index already has the drawn thruster combination, only its length
		// changes, and a segment that reaches 0 frames is removed.
		if (index < plan.Thrusts.Length && plan.Thrusts[index].Left == (direction == 0 || direction == 3) && plan.Thrusts[index].Right == (direction == 0 || direction == 2))
		{
			newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
			for (int t = 0; t < plan.Thrusts.Length; t++)
			{
				newPlan.Thrusts[t] = plan.Thrusts[t];
			}
			newPlan.Thrusts[index] = new Thrust { Left = plan.Thrusts[index].Left, Right = plan.Thrusts[index].Right, Frames = Mathf.Max(0, plan.Thrusts[index].Frames + random.Next(-MutationRange, MutationRange + 1)) };
			if (newPlan.Thrusts[index].Frames == 0)
			{
				newPlan = RemoveThrust(newPlan, index);
			}
			return newPlan;
		}

		// The same length change applies to the segment just before the index when that one
		// matches instead.
		if (index - 1 >= 0 && plan.Thrusts[index - 1].Left == (direction == 0 || direction == 3) && plan.Thrusts[index - 1].Right == (direction == 0 || direction == 2))
		{
			newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
			for (int t = 0; t < plan.Thrusts.Length; t++)
			{
				newPlan.Thrusts[t] = plan.Thrusts[t];
			}
			newPlan.Thrusts[index - 1] = new Thrust { Left = plan.Thrusts[index - 1].Left, Right = plan.Thrusts[index - 1].Right, Frames = Mathf.Max(0, plan.Thrusts[index - 1].Frames + random.Next(-MutationRange, MutationRange + 1)) };
			if (newPlan.Thrusts[index - 1].Frames == 0)
			{
				newPlan = RemoveThrust(newPlan, index - 1);
			}
			return newPlan;
		}

		// Otherwise a 5-frame segment is inserted at the index: inserting at 1 into [A, B] gives
		// [A, new, B].
		newPlan.Thrusts = new Thrust[plan.Thrusts.Length + 1];
		for (int t = 0; t < newPlan.Thrusts.Length; t++)
		{
			if (t < index)
			{
				newPlan.Thrusts[t] = plan.Thrusts[t];
			}
			else if (t > index)
			{
				newPlan.Thrusts[t] = plan.Thrusts[t - 1];
			}
			else
			{
				newPlan.Thrusts[t] = new Thrust(5, direction == 0 || direction == 3, direction == 0 || direction == 2);
			}
		}
		return newPlan;
	}

	/// <summary>
	/// Copies every segment except the one at index; the plan must not be empty.
	/// </summary>
	FlightPlan RemoveThrust(FlightPlan plan, int index)
	{
		var newPlan = new FlightPlan();
		newPlan.Thrusts = new Thrust[plan.Thrusts.Length - 1];
		for (int t = 0; t < newPlan.Thrusts.Length; t++)
		{
			if (t < index)
			{
				newPlan.Thrusts[t] = plan.Thrusts[t];
			}
			else
			{
				newPlan.Thrusts[t] = plan.Thrusts[t + 1];
			}
		}
		return newPlan;
	}

	/// <summary>
	/// Adds direction[t] × factor to each segment's frames, clamped at 0, and keeps the thruster
	/// flags; direction must be at least as long as the plan, and the result has no Result.
	/// </summary>
	FlightPlan AddPlanDirection(FlightPlan plan, int[] direction, int factor)
	{
		var newPlan = new FlightPlan();
		newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
		for (int t = 0; t < plan.Thrusts.Length; t++)
		{
			newPlan.Thrusts[t] = new Thrust { Left = plan.Thrusts[t].Left, Right = plan.Thrusts[t].Right, Frames = Mathf.Max(0, plan.Thrusts[t].Frames + direction[t] * factor) };
		}

		return newPlan;
	}

	/// <summary>
	/// Simulates the plan from startPosition with lander.LaunchForce as the first velocity,
	/// building one constant-acceleration Trajectory per segment. Fixed steps inside each segment
	/// feed the mean position, the coin distance and the collision checks. Each segment's end state
	/// is then taken from the trajectory at its full duration.
	/// </summary>
	public FlightPlanResult GetFlightPlanResult(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab, bool draw = false)
	{
		var position = startPosition;
		var velocity = lander.LaunchForce;
		var result = new FlightPlanResult();
		result.CollideTime = Mathf.Infinity;
		// Without a coin the grab term starts at 0 and never adds cost.
		result.GrabDistance = (grab == null) ? 0 : Mathf.Infinity;
		result.FreefallTime = 0;
		result.StartPosition = startPosition;
		result.TargetPosition = target;
		result.StartVelocity = velocity;

		int steps = 0;
		var collider = lander.GetComponent<CapsuleCollider>();
		var bounds = collider.bounds;
		bounds.extents = bounds.extents * ColliderFactor;
		var boundsOffset = bounds.center - lander.transform.position;
		// The lander's own layers are left out of the overlap tests.
		var layerMask = ~((1 << LayerMask.NameToLayer("Lander")) | (1 << LayerMask.NameToLayer("ExplodedCharacter")) | (1 << LayerMask.NameToLayer("LanderTest")));
		// Each overlap test records at most 10 colliders.
		var hits = new Collider[10];
		var layerMaskCoin = 1 << LayerMask.NameToLayer("Coin");
		for (int i = 0; i <= plan.Thrusts.Length; i++)
		{
			if (i == plan.Thrusts.Length && !UseFreefallAtFlightPlanEnd)
			{
				break;
			}

			// The extra closing segment has no thrusters; its frame count is never used as a
			// duration.
			var thrust = i < plan.Thrusts.Length ? plan.Thrusts[i] : new Thrust(1, false, false);
			var trajectory = new Trajectory(position, velocity, lander.GetComponent<Rigidbody>().drag, Acceleration(lander, thrust));

			if (thrust.Left || thrust.Right)
			{
				// Both thrusters together cost the same as one, since fuel counts frames rather
				// than thrusters.
				result.Fuel += thrust.Frames;
			}

			float t;
			if (i < plan.Thrusts.Length)
			{
				t = thrust.Frames * Time.fixedDeltaTime;
			}
			else
			{
				// The coast is discarded, and the simulation stops, when it would take over 20 s
				// or end further from the target height than OnTargetDistance.y; the end state
				// then stays that of the last thrust.
				t = result.FreefallTime = trajectory.TimeToHeight(target.y);
				if (t > 20 || Mathf.Abs(trajectory.Position(t).y - target.y) > OnTargetDistance.y)
				{
					result.FreefallTime = 0;
					break;
				}
			}

			position = trajectory.Position(0);
			velocity = trajectory.Velocity(0);
			// s runs from 0 to t inclusive, so an n-frame segment takes about n + 1 fixed steps.
			for (float s = 0; s <= t; s += Time.fixedDeltaTime)
			{
				trajectory.Step(ref position, ref velocity);
				result.MeanPosition += position;
				steps++;

				if (grab != null)
				{
					result.GrabDistance = Mathf.Min(result.GrabDistance, Vector3.Distance(grab.transform.position, position));
				}

				// After the first recorded collision, no further overlaps are checked.
				if (CheckCollisions && result.CollideTime == Mathf.Infinity)
				{
					var hitsCount = Physics.OverlapBoxNonAlloc(position + boundsOffset, bounds.extents, hits, Quaternion.identity, layerMask);
					for (int h = 0; h < hitsCount; h++)
					{
						// Only Floor colliders and rigidbodies carrying Bounce count as
						// collisions, recorded at the time into the current segment.
						if (hits[h].GetComponent<Floor>() || (hits[h].attachedRigidbody != null && hits[h].attachedRigidbody.GetComponent<Bounce>()))
						{
							if (s < result.CollideTime)
							{
								result.CollideTime = s;
							}
						}
						if (hits[h] == grab)
						{
							// A hit on the coin's collider is confirmed with a capsule shaped like
							// the lander's, tested against the Coin layer only.
							var p0 = position + collider.center - Vector3.up * collider.height / 2;
							var p1 = position + collider.center + Vector3.up * collider.height / 2;
							if (Physics.CheckCapsule(p0, p1, collider.radius, layerMaskCoin))
							{
								result.GrabDistance = 0;
							}
						}
					}
				}
			}

			if (draw && result.CollideTime < Mathf.Infinity)
			{
				DebugDraw.Cross(trajectory.Position(result.CollideTime), Color.red);
			}
			
			if (draw)
			{
				if (i == plan.Thrusts.Length)
				{
					Debug.Log("Draw " + t + " " + ThrustColor(thrust));
				}
				trajectory.DebugDraw(t, Time.fixedDeltaTime, ThrustColor(thrust));
			}

			position = trajectory.Position(t);
			velocity = trajectory.Velocity(t);
		}

		// The horizontal excess is weighted 100 times the vertical: x off by 1.0 and y off by 0.05
		// give (1.0 - 0.9) × 100 = 10 and 0, so Distance is 10.
		var miss = new Vector2(Mathf.Max(Mathf.Abs(position.x - target.x) - OnTargetDistance.x, 0) * 100, Mathf.Max(Mathf.Abs(position.y - target.y) - OnTargetDistance.y, 0));
		result.Distance = miss.magnitude;
		// With a threshold of 5 and the default factor 0.95, the allowed speed is 4.75, so a final
		// speed of 5 scores 0.25.
		result.Velocity = Mathf.Max(0, velocity.magnitude - lander.FallingFastMinThreshold * TargetSpeedFactor);
		result.MeanPosition = result.MeanPosition / steps;

		return result;
	}

	/// <summary>
	/// Strict comparison, so a plan with equal cost never replaces the reference.
	/// </summary>
	bool BetterFlightPlan(FlightPlanResult result, FlightPlanResult reference)
	{
		float resultCost = FlightPlanCost(result);
		float referenceCost = FlightPlanCost(reference);
		return resultCost < referenceCost;
	}

	/// <summary>
	/// For example, with Fuel 89, TargetFuel 0 and Distance 10 under the default weights, the cost
	/// is 89 + 1000 + 1000 = 2089.
	/// </summary>
	float FlightPlanCost(FlightPlanResult result)
	{
		float cost = Mathf.Abs(result.Fuel - TargetFuel) * CostFuelFactor;
		if (result.Distance > 0)
		{
			cost += CostDistanceBase + result.Distance * CostDistanceFactor;
		}
		if (result.Velocity > 0)
		{
			cost += CostVelocityBase + result.Velocity * CostVelocityFactor;
		}
		if (result.GrabDistance > 0)
		{
			cost += result.GrabDistance * CostGrabFactor + CostGrabBase;
		}
		if (result.CollideTime < Mathf.Infinity)
		{
			cost += CostCollision;
		}
		if (TargetMean != Vector3.zero)
		{
			cost += Vector3.Distance(TargetMean, result.MeanPosition) * CostMeanFactor;
		}

		return cost;
	}
}
