/*
 * Plans a lander's hop to the next platform by searching over sequences of thrust segments, then
 * plays the chosen sequence back as input. Update runs while the lander rests on a platform with
 * no launch pending: it computes a target above the next platform, optionally picks a coin
 * collider, and calls Optimize. Optimize runs the selected strategy Tries times, keeps the
 * cheapest plan in CurrentFlightPlan, resets frameCount and may launch. Every strategy scores
 * candidates with GetFlightPlanResult and ranks them by FlightPlanCost, where lower is better.
 * FixedUpdate then maps frameCount onto the stored plan's segments on each physics step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public class AutoLander2 : MonoBehaviour
{
#region Inspector

	/// <summary>
	/// Any value not handled by a case in Optimize, including OptimizeRandom, falls through to the
	/// default random hill-climb over each base plan.
	/// </summary>
	public Strategy CurrentStrategy = Strategy.OptimizeRandom;
	/// <summary>
	/// Read by Mutate; when no case matches, the plan comes back unchanged.
	/// </summary>
	public Mutation CurrentMutation;
	/// <summary>
	/// Each Thrust is (frames, left, right), so (16, false, true) fires only the right thruster for
	/// 16 fixed steps. Optimize clears their Results at the start of each call.
	/// </summary>
	public FlightPlan[] BaseFlightPlans = new[] {  new FlightPlan { Thrusts = new[] {new Thrust(16, false, true), new Thrust(33, true, false), new Thrust(190, false, false), new Thrust(40,true,true)}},
	                                                 new FlightPlan { Thrusts = new[] {new Thrust(30, true, false), new Thrust(20, false, true), new Thrust(180, false, false), new Thrust(20,false,true), new Thrust(40,true,true)}},
		                                             new FlightPlan { Thrusts = new[] {new Thrust(15, true, false), new Thrust(145, false, false), new Thrust(55,true,true), new Thrust(27,true,false)}},
		                                             new FlightPlan { Thrusts = new[] {new Thrust(100, false, false), new Thrust(29,true,false), new Thrust(51,true,true), new Thrust(126,false,false), new Thrust(52,true,true)}},
		                                             new FlightPlan { Thrusts = new[] {new Thrust(10, true, true), new Thrust(13, true, false), new Thrust(135,false,false), new Thrust(20,true,false), new Thrust(60,false,false), new Thrust(37,true,true)}},
		                                             new FlightPlan { Thrusts = new[] {new Thrust(30, true, false), new Thrust(10, true, true), new Thrust(130, false, false), new Thrust(20, true, false), new Thrust(60, false, false), new Thrust(40, false, true)}},
	                                                 new FlightPlan { Thrusts = new[] {new Thrust(114, false, false), new Thrust(20,false,true), new Thrust(33,true,false), new Thrust(20,false,false), new Thrust(60,true,true)}}};

	public bool Launch = true;
	public bool DrawBestTrajectory = true;
	public bool DrawAllTrajectories;
	public bool CheckCollisions = true;
	public bool AutoGrabCoin;
	public float TargetHeightOffset = 0.6f;
	/// <summary>
	/// A miss is counted as zero while the end position stays within these x and y offsets of the
	/// target.
	/// </summary>
	public Vector3 OnTargetDistance = new Vector3(0.9f, 0.1f);
	/// <summary>
	/// The target is the top centre of the platform collider (platformOffset from Init), raised by
	/// TargetHeightOffset.
	/// </summary>
	public Vector3 TargetOffset { get { return platformOffset + Vector3.up * TargetHeightOffset; } }
	/// <summary>
	/// When true, the simulation adds a coast after the last thrust that lasts until the lander
	/// reaches the target height.
	/// </summary>
	public bool UseFreefallAtFlightPlanEnd = true;
	/// <summary>
	/// Sets the mutation count in OptimizeRandom, the number of generations in the evolve
	/// strategies, and the cap on rounds in OptimizeDeterministic.
	/// </summary>
	public int MaxSteps = 70;
	public int Tries = 1;
	/// <summary>
	/// Fuel is counted in thrust frames, and the cost grows with the absolute difference from this
	/// value.
	/// </summary>
	public float TargetFuel;
	public int InitialStepSize = 4;
	/// <summary>
	/// Scales the lander's fast-falling threshold to give the allowed end speed; 0.95 leaves a 5%
	/// margin.
	/// </summary>
	public float TargetSpeedFactor = 0.95f;
	/// <summary>
	/// When non-zero, the cost adds the distance between this point and the mean sampled position,
	/// which shapes the whole path.
	/// </summary>
	public Vector3 TargetMean = Vector3.zero;
	/// <summary>
	/// Enlarges the collision probe box so that near misses count as hits.
	/// </summary>
	public float ColliderFactor = 1.1f;

	public bool EvolveUseBasePlans = true;
	public bool EvolveUseEmptyPlan;
	public int MutationsPerStep = 7;
	/// <summary>
	/// Sets how many half-and-half combinations of two random members are added in each evolve
	/// generation.
	/// </summary>
	public int FucksPerStep;
	public int MutationRange = 4;
	/// <summary>
	/// After sorting by cost, each evolve generation is cut down to this many plans.
	/// </summary>
	public int PopulationSize = 15;

	/// <summary>
	/// Each failing criterion adds a fixed base plus a scaled amount, so any failure outweighs
	/// small fuel differences. A collision adds one large flat penalty.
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
	/// Used by the PlayRecorded strategy, which looks plans up by the lander's current platform
	/// index.
	/// </summary>
	public FlightPlans RecordedFlightPlans;

#endregion

	private Random random = new Random();
	/// <summary>
	/// Offset from the platform prefab's origin to the top centre of its collider. Init sets it
	/// once.
	/// </summary>
	private Vector3 platformOffset;
	/// <summary>
	/// Holds the direction sets from GetDirections, keyed by plan length.
	/// </summary>
	private Dictionary<int, List<int[]>> directionsCache = new Dictionary<int, List<int[]>>();
	/// <summary>
	/// The plan that FixedUpdate plays back. Optimize replaces it, and EvaluateCurrent rescores it
	/// in place.
	/// </summary>
	public FlightPlan CurrentFlightPlan;
	private bool init;
	public int Seed;
	public bool GenerateSeed;
	/// <summary>
	/// Position in plan playback, counted in fixed steps starting at 1.
	/// </summary>
	private int frameCount;

	/// <summary>
	/// The top surface of the collider is its bounds centre plus half its height. It is stored
	/// relative to the prefab's transform so it can be added to any platform instance position.
	/// </summary>
	public void Init()
	{
		init = true;
		var prefab = WorldGenerator.Instance.PlatformGenerator.Prefab;
		var col = prefab.GetComponentInChildren<Collider>();
		var pos = col.bounds.center;
		pos.y += col.bounds.extents.y;
		platformOffset = pos - prefab.transform.position;
	}

	void Update()
	{
		// Init is deferred until the game reports ready, so the world generator and lander already
		// exist.
		if (!Game.Instance.Ready || Game.Instance.CurrentLander.IsDead || !Application.isPlaying) return;
		if (!init) Init();
		// Planning repeats every frame the lander rests on a platform with no launch requested.
		// Once it is airborne, the launch flag is cleared.
		if (Game.Instance.OnPlatform && !GameInput.Instance.Launch)
		{
			var lander = Game.Instance.CurrentLander;
			// The target is the next platform in sequence, index LanderPlatform + 1.
			var platform = WorldGenerator.Instance.PlatformGenerator.GetInstancePosition(SaveGame.Instance.LanderPlatform + 1);
			var target = platform + TargetOffset;
			Collider grab = null;
			if (AutoGrabCoin)
			{
				// The coin search box is centred between the lander and the target. It extends
				// half the horizontal gap plus 2 to each side, 30 up and down, and 1 in depth. The
				// first collider carrying a Coin is chosen.
				var colliders = Physics.OverlapBox((target + lander.transform.position) / 2,
					new Vector3((target.x - lander.transform.position.x) / 2 + 2, 30, 1));
				foreach (var col in colliders)
				{
					if (col.GetComponent<Coin>())
					{
						grab = col;
						break;
					}
				}
			}
			Optimize(lander, target, grab);
		}
		else GameInput.Instance.Launch = false;
	}

	/// <summary>
	/// Walks the segments, subtracting each segment's frames from frameCount until the remainder
	/// falls inside one, then sets that segment's thrusters. Example: with segments of 16 and 33
	/// frames and frameCount 20, 20 &gt; 16 leaves 4, and 4 &lt;= 33 selects the second segment.
	/// Past the end, both thrusters are turned off. The lander is then advanced manually with
	/// UpdateNow.
	/// </summary>
	private void FixedUpdate()
	{
		if (Game.Instance.CurrentLander != null && !Game.Instance.OnPlatform && (CurrentFlightPlan.Thrusts != null))
		{
			var frame = frameCount;
			for (var i = 0; i <= CurrentFlightPlan.Thrusts.Length; i++)
			{
				if (i == CurrentFlightPlan.Thrusts.Length)
				{
					GameInput.Instance.Left = false;
					GameInput.Instance.Right = false;
					break;
				}
				var thrust = CurrentFlightPlan.Thrusts[i];
				// Because frameCount starts at 1 and the test is <=, frame values 1 to Frames
				// select this segment.
				if (frame <= thrust.Frames)
				{
					GameInput.Instance.Left = thrust.Left;
					GameInput.Instance.Right = thrust.Right;
					break;
				}
				frame -= thrust.Frames;
			}
			Game.Instance.CurrentLander.UpdateNow();
			frameCount++;
		}
	}

	/// <summary>
	/// The first try is always taken as the baseline, because best starts with no Result. Later
	/// tries replace it only when strictly cheaper.
	/// </summary>
	public void Optimize(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var startTime = Time.realtimeSinceStartup;
		// With GenerateSeed off, reseeding with the same Seed makes the searches repeat exactly
		// for an unchanged start.
		if (GenerateSeed) random = new Random();
		else random = new Random(Seed);
		// Clearing the stored Results forces OptimizeEvolveStep to rescore the base plans for the
		// new start and target.
		for (var b = 0; b < BaseFlightPlans.Length; b++) BaseFlightPlans[b].Result = null;
		var best = new FlightPlan();
		for (var t = 0; t < Tries; t++)
		{
			FlightPlan plan;
			switch (CurrentStrategy)
			{
				case Strategy.Evolve:
					plan = GetBestFlightPlanEvolve(lander, targetPosition, grab);
					break;
				case Strategy.EvolveEach:
					plan = GetBestFlightPlanEvolveEach(lander, targetPosition, grab);
					break;
				case Strategy.EvaluateCurrent:
					plan = CurrentFlightPlan;
					// Keeps the existing plan and only rescores it from the lander's current
					// position.
					plan.Result = GetFlightPlanResult(lander, lander.transform.position, plan, targetPosition, grab);
					break;
				case Strategy.PlayRecorded:
					// First throws when no recorded plan matches the platform. The recorded plan's
					// stored Result is used as it is.
					plan = RecordedFlightPlans.List.First(recorded => recorded.Platform == SaveGame.Instance.LanderPlatform).FlightPlan;
					break;
				default:
					plan = GetBestFlightPlan(lander, targetPosition, grab);
					break;
			}
			if (t == 0 || BetterFlightPlan(plan.Result, best.Result)) best = plan;
		}
		var result = best.Result;
		var elapsed = Time.realtimeSinceStartup - startTime;
		Debug.Log("D=" + result.Distance + " V=" + result.Velocity + " F=" + result.Fuel + (result.CollideTime < float.PositiveInfinity ? "X" : string.Empty) + " G=" + result.GrabDistance + " T=" + elapsed + "s");
		CurrentFlightPlan = best;
		CurrentFlightPlan.Result = result;
		// Set to 1 to match FixedUpdate, where frame values start at 1.
		frameCount = 1;
		if (Launch) lander.Launch();
	}

	/// <summary>
	/// A single population is seeded from the base plans and/or an empty plan. Each step leaves the
	/// list sorted by cost, so index 0 holds the best plan.
	/// </summary>
	private FlightPlan GetBestFlightPlanEvolve(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var plans = new List<FlightPlan>();
		if (EvolveUseBasePlans) foreach (var p in BaseFlightPlans) plans.Add(p);
		if (EvolveUseEmptyPlan) plans.Add(new FlightPlan{Thrusts = new Thrust[0]});
		for (var i = 0; i < MaxSteps; i++) OptimizeEvolveStep(lander, lander.transform.position, plans, targetPosition, grab);
		return plans[0];

	}

	/// <summary>
	/// Each base plan is evolved as its own population, starting from that one plan, and the best
	/// winner is returned.
	/// </summary>
	private FlightPlan GetBestFlightPlanEvolveEach(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var plans = new List<FlightPlan>();
		for (var i = 0; i < BaseFlightPlans.Length; i++)
		{
			var population = new List<FlightPlan> { BaseFlightPlans[i] };
			for (var j = 0; j < MaxSteps; j++) OptimizeEvolveStep(lander, lander.transform.position, population, targetPosition, grab);
			plans.Add(population[0]);
		}
		return GetBestPlanInList(plans);
	}

	/// <summary>
	/// Each base plan is hill-climbed independently, and the cheapest result is returned.
	/// </summary>
	private FlightPlan GetBestFlightPlan(Lander lander, Vector3 targetPosition, Collider grab)
	{
		var plans = new List<FlightPlan>();
		for (var i = 0; i < BaseFlightPlans.Length; i++)
			plans.Add(OptimizeRandom(lander, lander.transform.position, BaseFlightPlans[i], targetPosition, grab));
		return GetBestPlanInList(plans);
	}

	/// <summary>
	/// Only a strictly cheaper plan replaces the current best, so among equal costs the earliest
	/// plan wins. An empty list throws.
	/// </summary>
	private FlightPlan GetBestPlanInList(List<FlightPlan> plans)
	{
		var best = plans[0];
		for (var i = 1; i < plans.Count; i++)
			if (BetterFlightPlan(plans[i].Result, best.Result))
				best = plans[i];
		return best;
	}

	/// <summary>
	/// Gravity plus each active thruster's vector scaled by lander.Factor, held constant for the
	/// whole segment.
	/// </summary>
	private Vector3 Acceleration(Lander lander, Thrust thrust)
	{
		var a = Physics.gravity;
		if (thrust.Left) a += lander.LeftThruster * lander.Factor;
		if (thrust.Right) a += lander.RightThruster * lander.Factor;
		return a;
	}

	/// <summary>
	/// Both thrusters draw yellow, left only red, right only green, and neither blue.
	/// </summary>
	private Color ThrustColor(Thrust thrust)
	{
		return thrust.Left ? (thrust.Right ? Color.yellow : Color.red) : (thrust.Right ? Color.green : Color.blue);
	}

	/// <summary>
	/// Builds one unit vector per segment, plus one transfer vector for each pair d1 &lt; i that
	/// moves frames from segment i to segment d1. For length 3 the result is [1,-1,0], [1,0,-1],
	/// [1,0,0], [0,1,-1], [0,1,0], [0,0,1]. That is n + n(n-1)/2 vectors in all.
	/// </summary>
	private List<int[]> GetDirections(int length)
	{
		List<int[]> directions;
		if (directionsCache.TryGetValue(length, out directions)) return directions;
		directions = new List<int[]>();
		for (var d1 = 0; d1 < length; d1++)
		{
			var unit = new int[length];
			for (var i = 0; i < unit.Length; i++)
			{
				unit[i] = d1 == i ? 1 : 0;
				if (i > d1)
				{
					var transfer = new int[length];
					for (var j = 0; j < length; j++) transfer[j] = d1 == j ? 1 : (i == j ? -1 : 0);
					directions.Add(transfer);
				}
			}
			directions.Add(unit);
		}
		directionsCache[length] = directions;
		return directions;
	}

	/// <summary>
	/// A pattern search: for each direction it tries +size and then -size, and takes any strict
	/// improvement at once, so later directions start from the new plan. After each round the step
	/// halves, with a floor of 1, and a round with no improvement ends the search. With
	/// InitialStepSize 4 the steps run 4, 2, 1, 1 and so on.
	/// </summary>
	private FlightPlan OptimizeDeterministic(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab)
	{
		var best = GetFlightPlanResult(lander, startPosition, plan, target, grab);
		var directions = GetDirections(plan.Thrusts.Length);
		var size = InitialStepSize;

		for (var k = 0; k < MaxSteps; k++)
		{
			var improved = false;
			for (var d = 0; d < directions.Count; d++)
			{
				var newPlan = AddPlanDirection(plan, directions[d], size);
				var newResult = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
				if (BetterFlightPlan(newResult, best))
				{
					plan = newPlan;
					best = newResult;
					improved = true;
				}
				else
				{
					newPlan = AddPlanDirection(plan, directions[d], -size);
					newResult = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
					if (BetterFlightPlan(newResult, best))
					{
						plan = newPlan;
						best = newResult;
						improved = true;
					}
				}
			}
			if (!improved) break;
			size /= 2;
			if (size < 1) size = 1;
		}

		return plan;
	}

	/// <summary>
	/// The input's Result is set first, because the RandomKeepDirection mutation reads the start
	/// and target from it. Each of the MaxSteps mutants replaces the plan only when strictly
	/// cheaper.
	/// </summary>
	private FlightPlan OptimizeRandom(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab)
	{
		plan.Result = GetFlightPlanResult(lander, startPosition, plan, target, grab);
		for (var i = 0; i < MaxSteps; i++)
		{
			var newPlan = Mutate(plan, grab);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			if (BetterFlightPlan(newPlan.Result, plan.Result)) plan = newPlan;
		}
		return plan;
	}

	/// <summary>
	/// Scores any unscored members, then appends mutants and combinations whose parents are drawn
	/// from the growing list. Children added earlier in the same step can therefore become parents.
	/// Finally it sorts by ascending cost and trims to PopulationSize.
	/// </summary>
	private void OptimizeEvolveStep(Lander lander, Vector3 startPosition, List<FlightPlan> plans, Vector3 target, Collider grab)
	{
		for (var i = 0; i < plans.Count; i++)
		{
			if (plans[i].Result == null)
			{
				var plan = plans[i];
				plan.Result = GetFlightPlanResult(lander, startPosition, plan, target, grab);
				// FlightPlan is a struct, so the scored copy has to be written back into the list.
				plans[i] = plan;
			}
		}
		for (var i = 0; i < MutationsPerStep; i++)
		{
			var newPlan = Mutate(plans[random.Next(0, plans.Count)], grab);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			plans.Add(newPlan);
		}
		for (var i = 0; i < FucksPerStep; i++)
		{
			var newPlan = Fuck(plans[random.Next(0, plans.Count)], plans[random.Next(0, plans.Count)]);
			newPlan.Result = GetFlightPlanResult(lander, startPosition, newPlan, target, grab);
			plans.Add(newPlan);
		}
		plans.Sort((p1, p2) => FlightPlanCost(p1.Result).CompareTo(FlightPlanCost(p2.Result)));
		if (plans.Count > PopulationSize) plans.RemoveRange(PopulationSize, plans.Count - PopulationSize);
	}

	/// <summary>
	/// Builds 3 to 6 segments of 5 to 99 frames each. The direction code advances by 1 to 3 modulo
	/// 4, so neighbouring segments never share a thruster combination. The codes are 0 none, 1
	/// both, 2 right only and 3 left only.
	/// </summary>
	private FlightPlan RandomPlan()
	{
		var plan = new FlightPlan();
		plan.Thrusts = new Thrust[random.Next(3, 7)];
		var direction = random.Next(0, 4);
		for (var i = 0; i < plan.Thrusts.Length; i++)
		{
			direction = (direction + random.Next(1, 4)) % 4;
			plan.Thrusts[i] = new Thrust(random.Next(5, 100), direction == 1 || direction == 3, direction == 1 || direction == 2);
		}
		return plan;
	}

	/// <summary>
	/// Joins the first half of p1 to the last half of p2, with each half rounded down. Plans of 5
	/// and 4 segments give p1's first 2 followed by p2's last 2. The child has no Result.
	/// </summary>
	private FlightPlan Fuck(FlightPlan p1, FlightPlan p2)
	{
		var m1 = p1.Thrusts.Length / 2;
		var m2 = p2.Thrusts.Length / 2;
		var plan = new FlightPlan();
		plan.Thrusts = new Thrust[m1 + m2];
		int i;
		for (i = 0; i < m1; i++) plan.Thrusts[i] = p1.Thrusts[i];
		for (var j = 0; j < m2; j++) plan.Thrusts[i + j] = p2.Thrusts[j + (p2.Thrusts.Length - m2)];
		return plan;
	}

	private FlightPlan Mutate(FlightPlan plan, Collider grab)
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
	/// Adds an independent offset in [-MutationRange, MutationRange] to each segment, clamped at 0.
	/// Segments that reach zero length are kept.
	/// </summary>
	private FlightPlan MutateRandomDirection(FlightPlan plan)
	{
		var direction = new int[plan.Thrusts.Length];
		for (var i = 0; i < direction.Length; i++) direction[i] = random.Next(-MutationRange, MutationRange + 1);
		return AddPlanDirection(plan, direction, 1);
	}

	/// <summary>
	/// Draws one random offset vector and applies it up to 50 times while each step is strictly
	/// cheaper, which is a line search along that vector. If the first step fails, the input is
	/// returned unchanged.
	/// </summary>
	private FlightPlan MutateRandomKeepDirection(FlightPlan plan, Collider grab)
	{
		var direction = new int[plan.Thrusts.Length];
		for (var i = 0; i < direction.Length; i++) direction[i] = random.Next(-MutationRange, MutationRange + 1);

		var current = plan;
		for (var i = 0; i < 50; i++)
		{
			var newPlan = AddPlanDirection(current, direction, 1);
			// Requires an evaluated plan, because the start and target are read from its Result.
			// They pass the coin, so their cost compares with the plan's own.
			newPlan.Result = GetFlightPlanResult(Game.Instance.CurrentLander, plan.Result.StartPosition, newPlan, plan.Result.TargetPosition, grab);
			if (BetterFlightPlan(newPlan.Result, current.Result)) current = newPlan;
			else break;
		}
		return current;
	}

	/// <summary>
	/// Changes the structure of the plan at one random gap between segments.
	/// </summary>
	private FlightPlan MutateAddThrust(FlightPlan plan)
	{
		var newPlan = new FlightPlan();
		// When the plan already lands within tolerance through a coast longer than 0.1 s, that
		// coast is first turned into real frames. A final coasting segment is lengthened;
		// otherwise a new one is appended. For example, 0.5 s at a fixedDeltaTime of 0.02 gives 25
		// frames.
		if (plan.Result != null && plan.Result.Distance == 0 && plan.Result.FreefallTime > 0.1f)
		{
			if (!plan.Thrusts[plan.Thrusts.Length - 1].Left && !plan.Thrusts[plan.Thrusts.Length - 1].Right)
			{
				newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
				for (var i = 0; i < plan.Thrusts.Length; i++) newPlan.Thrusts[i] = plan.Thrusts[i];
				// Thrust is a struct, so only the copy in the new array changes.
				newPlan.Thrusts[plan.Thrusts.Length - 1].Frames += Mathf.RoundToInt(plan.Result.FreefallTime / Time.fixedDeltaTime);
			}
			else
			{
				newPlan.Thrusts = new Thrust[plan.Thrusts.Length + 1];
				for (var i = 0; i < plan.Thrusts.Length; i++) newPlan.Thrusts[i] = plan.Thrusts[i];
				newPlan.Thrusts[plan.Thrusts.Length] = new Thrust(Mathf.RoundToInt(plan.Result.FreefallTime / Time.fixedDeltaTime), false, false);
			}
			// The extended plan is the one mutated below.
			plan = newPlan;
			newPlan = new FlightPlan();
		}
		// index runs from 0 to Length. Here the direction codes are 0 both, 1 none, 2 right only
		// and 3 left only.
		var index = random.Next(0, plan.Thrusts.Length + 1);
		var direction = random.Next(0, 4);
		// If the segment at the gap, or the one just before it, already uses the chosen
		// combination, its length is nudged by up to MutationRange instead. It is removed when it
		// reaches 0.
		if (index < plan.Thrusts.Length && plan.Thrusts[index].Left == (direction == 0 || direction == 3) && plan.Thrusts[index].Right == (direction == 0 || direction == 2))
		{
			newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
			for (var i = 0; i < plan.Thrusts.Length; i++) newPlan.Thrusts[i] = plan.Thrusts[i];
			newPlan.Thrusts[index] = new Thrust { Left = plan.Thrusts[index].Left, Right = plan.Thrusts[index].Right, Frames = Mathf.Max(0, plan.Thrusts[index].Frames + random.Next(-MutationRange, MutationRange + 1)) };
			if (newPlan.Thrusts[index].Frames == 0) newPlan = RemoveThrust(newPlan, index);
		}
		else if (index - 1 >= 0 && plan.Thrusts[index - 1].Left == (direction == 0 || direction == 3) && plan.Thrusts[index - 1].Right == (direction == 0 || direction == 2))
		{
			newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
			for (var i = 0; i < plan.Thrusts.Length; i++) newPlan.Thrusts[i] = plan.Thrusts[i];
			newPlan.Thrusts[index - 1] = new Thrust { Left = plan.Thrusts[index - 1].Left, Right = plan.Thrusts[index - 1].Right, Frames = Mathf.Max(0, plan.Thrusts[index - 1].Frames + random.Next(-MutationRange, MutationRange + 1)) };
			if (newPlan.Thrusts[index - 1].Frames == 0) newPlan = RemoveThrust(newPlan, index - 1);
		}
		else
		{
			// Otherwise a new 5-frame segment with the chosen combination is inserted at the gap.
			newPlan.Thrusts = new Thrust[plan.Thrusts.Length + 1];
			for (var i = 0; i < newPlan.Thrusts.Length; i++)
			{
				if (i < index) newPlan.Thrusts[i] = plan.Thrusts[i];
				else if (i > index) newPlan.Thrusts[i] = plan.Thrusts[i - 1];
				else newPlan.Thrusts[i] = new Thrust(5, direction == 0 || direction == 3, direction == 0 || direction == 2);
			}
		}
		return newPlan;
	}

	/// <summary>
	/// Copies every segment except the one at index, shifting later segments down by one.
	/// </summary>
	private FlightPlan RemoveThrust(FlightPlan plan, int index)
	{
		var newPlan = new FlightPlan();
		newPlan.Thrusts = new Thrust[plan.Thrusts.Length - 1];
		for (var i = 0; i < newPlan.Thrusts.Length; i++)
		{
			if (i < index) newPlan.Thrusts[i] = plan.Thrusts[i];
			else newPlan.Thrusts[i] = plan.Thrusts[i + 1];
		}
		return newPlan;
	}

	/// <summary>
	/// Each segment's frames become frames + direction[i] * factor, clamped at 0. direction must be
	/// at least as long as the plan, and Result is left unset.
	/// </summary>
	private FlightPlan AddPlanDirection(FlightPlan plan, int[] direction, int factor)
	{
		var newPlan = new FlightPlan();
		newPlan.Thrusts = new Thrust[plan.Thrusts.Length];
		for (var i = 0; i < plan.Thrusts.Length; i++)
			newPlan.Thrusts[i] = new Thrust { Left = plan.Thrusts[i].Left, Right = plan.Thrusts[i].Right, Frames = Mathf.Max(0, plan.Thrusts[i].Frames + direction[i] * factor) };
		return newPlan;
	}

	/// <summary>
	/// Simulates the plan from startPosition at the lander's launch velocity. Each segment is an
	/// analytic Trajectory under constant acceleration and rigidbody drag. Fixed-step samples along
	/// it feed the mean position, the closest coin distance and the first hazard hit. Afterwards
	/// the state jumps to the segment's analytic end, and that end state gives the Distance and
	/// Velocity shortfalls.
	/// </summary>
	public FlightPlanResult GetFlightPlanResult(Lander lander, Vector3 startPosition, FlightPlan plan, Vector3 target, Collider grab, bool draw = false)
	{
		var position = startPosition;
		var velocity = lander.LaunchForce;
		var result = new FlightPlanResult
		{
			CollideTime = float.PositiveInfinity,
			GrabDistance = grab == null ? 0 : float.PositiveInfinity,
			FreefallTime = 0,
			StartPosition = startPosition,
			TargetPosition = target,
			StartVelocity = lander.LaunchForce
		};
		// Counts samples across all segments and divides the summed mean position at the end.
		int frames = 0;

		// collision
		var capsule = lander.GetComponent<CapsuleCollider>();
		var bounds = capsule.bounds;
		// Scaling the extents grows the box about its own centre.
		bounds.extents *= ColliderFactor;
		var boundsOffset = bounds.center - lander.transform.position;
		// Probes ignore the Lander, ExplodedCharacter and LanderTest layers.
		var mask = ~(1 << LayerMask.NameToLayer("Lander") | (1 << LayerMask.NameToLayer("ExplodedCharacter")) | (1 << LayerMask.NameToLayer("LanderTest")));
		// The probe buffer holds 10 colliders; OverlapBoxNonAlloc returns at most that many per
		// probe.
		var colliders = new Collider[10];

		// grab
		int grabMask = 1 << LayerMask.NameToLayer("Coin");

		for (var i = 0; i <= plan.Thrusts.Length; i++)
		{
			// freefall after all thrusts
			if (i == plan.Thrusts.Length && !UseFreefallAtFlightPlanEnd) break;

			// The extra pass after the last segment is a coast with both thrusters off. Its length
			// comes from TimeToHeight, not from Frames.
			var thrust = (i < plan.Thrusts.Length) ? plan.Thrusts[i] : new Thrust(1, false, false);
			var trajectory = new Trajectory(position, velocity, lander.GetComponent<Rigidbody>().drag, Acceleration(lander, thrust));
			// Fuel adds one unit per frame whenever either thruster fires, whether one or both are
			// on.
			if (thrust.Left || thrust.Right) result.Fuel += thrust.Frames;
			float time;
			if (i < plan.Thrusts.Length) time = thrust.Frames * Time.fixedDeltaTime;
			else
			{
				// The coast lasts until the trajectory reaches the target height. If that takes
				// more than 20 s, or the height reached is off by more than the y tolerance, the
				// coast is dropped and the plan ends at the last segment.
				time = result.FreefallTime = trajectory.TimeToHeight(target.y);
				// freefall dosn't work for this state
				if (time > 20 || Mathf.Abs(trajectory.Position(time).y - target.y) > OnTargetDistance.y)
				{
					result.FreefallTime = 0;
					break;
				}
			}

			// Sampling starts from the segment's own start state.
			position = trajectory.Position(0);
			velocity = trajectory.Velocity(0);

			// Samples run from s = 0 to s = time inclusive, so a segment gets about Frames + 1
			// samples, and a zero-frame segment still gets one. Float accumulation of s can shift
			// the count by one. The samples only feed collision, coin and mean checks, because
			// position and velocity are reset analytically after the loop.
			for (float s = 0; s <= time; s += Time.fixedDeltaTime)
			{
				trajectory.Step(ref position, ref velocity);
				result.MeanPosition += position;
				frames++;
				if (grab != null) result.GrabDistance = Mathf.Min(result.GrabDistance, Vector3.Distance(grab.transform.position, position));
				// collision
				if (CheckCollisions && (result.CollideTime == float.PositiveInfinity))
				{
					var count = Physics.OverlapBoxNonAlloc(position + boundsOffset, bounds.extents, colliders, Quaternion.identity, mask);
					for (var j = 0; j < count; j++)
					{
						if (colliders[j].GetComponent<Floor>() || colliders[j].GetComponentInParent<Bounce>() || colliders[j].GetComponent<Platform>())
							if (s < result.CollideTime) result.CollideTime = s;
						if (colliders[j] == grab)
						{
							// A coin inside the enlarged box counts as grabbed only when the
							// capsule at its unscaled size overlaps the Coin layer.
							Vector3 p1 = position + capsule.center - Vector3.up * capsule.height / 2;
							Vector3 p2 = position + capsule.center + Vector3.up * capsule.height / 2;
							if (Physics.CheckCapsule(p1, p2, capsule.radius, grabMask)) result.GrabDistance = 0;
						}
					}
				}
			}

			if (draw && result.CollideTime < float.PositiveInfinity)
			{
				DebugDraw.Cross(trajectory.Position(result.CollideTime), Color.red);
			}

			// draw
			if (draw)
			{
				if (i == plan.Thrusts.Length) Debug.Log("Draw " + time + " " + ThrustColor(thrust));
				trajectory.DebugDraw(time, Time.fixedDeltaTime, ThrustColor(thrust));
			}
			// The segment's end state is taken analytically, not from the stepped values.
			position = trajectory.Position(time);
			velocity = trajectory.Velocity(time);
		}
		// Measures how far the end position lies outside the tolerance box, with horizontal error
		// weighted 100 times vertical. An x error of 1.4 with a tolerance of 0.9, and y within
		// tolerance, gives (50, 0), so Distance is 50.
		var miss = new Vector2(Mathf.Max(Mathf.Abs(position.x - target.x) - OnTargetDistance.x, 0) * 100, Mathf.Max(Mathf.Abs(position.y - target.y) - OnTargetDistance.y, 0));
		result.Distance = miss.magnitude;
		// This is the end speed above the allowed fraction of the fast-falling threshold; 0 means
		// slow enough.
		result.Velocity = Mathf.Max(0, velocity.magnitude - lander.FallingFastMinThreshold * TargetSpeedFactor);
		result.MeanPosition = result.MeanPosition / frames;
		return result;
	}

	private bool BetterFlightPlan(FlightPlanResult result, FlightPlanResult reference)
	{
		return FlightPlanCost(result) < FlightPlanCost(reference);
	}

	/// <summary>
	/// Example: with Fuel 100, TargetFuel 0 and Distance 2, and every other check met, the cost is
	/// 100*1 + 1000 + 2*100 = 1300. With no coin, GrabDistance is 0 and adds nothing.
	/// </summary>
	private float FlightPlanCost(FlightPlanResult result)
	{
		float cost = Mathf.Abs(result.Fuel - TargetFuel) * CostFuelFactor;
		if (result.Distance > 0) cost += CostDistanceBase + result.Distance * CostDistanceFactor;
		if (result.Velocity > 0) cost += CostVelocityBase + result.Velocity * CostVelocityFactor;
		if (result.GrabDistance > 0) cost += result.GrabDistance * CostGrabFactor + CostGrabBase;
		if (result.CollideTime < float.PositiveInfinity) cost += CostCollision;
		if (TargetMean != Vector3.zero) cost += Vector3.Distance(TargetMean, result.MeanPosition) * CostMeanFactor;
		return cost;
	}


	/// <summary>
	/// Thrust: one segment that says which thrusters fire and for how many fixed steps.
	/// </summary>
	[Serializable]
	public struct Thrust
	{
		public bool Left;
		public bool Right;
		public int Frames;

		public Thrust(int frames, bool left, bool right)
		{
			Frames = frames;
			Left = left;
			Right = right;
		}
	}

	/// <summary>
	/// Because FlightPlan is a struct, assigning it shares the Thrusts array and the Result object.
	/// Clone copies both.
	/// </summary>
	[Serializable]
	public struct FlightPlan
	{
		public Thrust[] Thrusts;
		public FlightPlanResult Result;

		public FlightPlan Clone()
		{
			var plan = new FlightPlan();
			plan.Thrusts = new Thrust[Thrusts.Length];
			plan.Result = Result.Clone();
			for (var i = 0; i < plan.Thrusts.Length; i++) plan.Thrusts[i] = Thrusts[i];
			return plan;
		}
	}

	/// <summary>
	/// FlightPlanResult is a class, so copies of a plan share one instance unless it is cloned.
	/// </summary>
	[Serializable]
	public class FlightPlanResult
	{
		public float Distance;
		public float Velocity;
		public int Fuel;
		public float CollideTime;
		public float GrabDistance;
		public Vector3 MeanPosition;
		public float FreefallTime;
		public Vector3 StartPosition;
		public Vector3 StartVelocity;
		public Vector3 TargetPosition;

		public FlightPlanResult Clone()
		{
			return new FlightPlanResult
			{
				Distance = Distance,
				Velocity = Velocity,
				Fuel = Fuel,
				CollideTime = CollideTime,
				GrabDistance = GrabDistance,
				MeanPosition = MeanPosition,
				FreefallTime = FreefallTime,
				StartPosition = StartPosition,
				StartVelocity = StartVelocity,
				TargetPosition = TargetPosition
			};
		}
	}

	public enum Mutation
	{
		RandomDirection,
		RandomKeepDirection,
		AddThrust
	}

	public enum Strategy
	{
		Evolve,
		EvolveEach,
		OptimizeRandom,
		EvaluateCurrent,
		PlayRecorded
	}
}
