/*
 * Places coins and floats along a lander's flight plan. CreatePositions steps the plan's path
 * frame by frame and leaves a copy of the lander's capsule collider at each step on a test layer;
 * if the reference plan has a result, its path goes on a second layer. Random vertical rays at
 * random x positions then hit those capsules to propose points on the path's edge. A coin is
 * accepted if it overlaps nothing but the plan's capsules; a float must overlap nothing at all and
 * must pass side sphere-casts. Capsules, coins and floats are pooled and reused by index. Init
 * must run before placement, and Clean destroys the pools.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloatCoinPositioner : MonoBehaviour {
	public FloatGenerator FloatGenerator;
	public CoinGenerator CoinGenerator;
	public AutoLander2 AutoLander;
	public Lander Lander;
	
	public int CoinCount = 1;
	public int FloatCount = 1;
	
	public int Tries = 100;                 // how often to look for a suitable position before giving up for this float/coin
	public float FloatRadiusFactor = 1.3f;  // collider radius for bounding the float (compared to collider)
	public float FloatSideTestFactor = 0.1f;// the collider radius used for trying to find a tunnel into which to place a float
	public float FloatStartMargin = 1f;     // place floats only after that distance from the start
	public float FloatEndMargin = 1f;       // and similarly for the end
	public float CoinStartMargin = 2f;      // the margins for the coins
	public float CoinEndMargin = 2f;
	
	private List<GameObject> floats = new List<GameObject>();
	private List<GameObject> coins = new List<GameObject>();
	private List<GameObject> colliders = new List<GameObject>();
	private GameObject TempColliders;   // for holding the temporary collider gameobjects
	private GameObject TempFloats;      // for holding temporary float gameobjects
	private GameObject TempCoins;       // temporary coins

	public int Seed;                // set the seed for new position generation
	private System.Random random = new System.Random();
	private int testLayer;          // layer for testest
	private int test2Layer;         // additional layer for testing floats, which must avoid the original plan's trajectory as well
	
	private List<Vector3> lastCoins = new List<Vector3>();            // last coin positions
	private List<Vector3> lastFloats = new List<Vector3>();           // last float positions
	
	/// <summary>
	/// Init runs first because it finds the generators that are then switched off; this component
	/// only reads their prefabs.
	/// </summary>
	private void Awake() {
		Init();
		
		FloatGenerator.enabled = false;
		CoinGenerator.enabled = false;
	}
	
	public void Init() {
		FloatGenerator = FindObjectOfType<FloatGenerator>();
		CoinGenerator = FindObjectOfType<CoinGenerator>();
		AutoLander = FindObjectOfType<AutoLander2>();
		Lander = FindObjectOfType<Lander>();
		
		TempColliders = new GameObject("TempColliders");
		TempFloats = new GameObject("TempFloats");
		TempCoins = new GameObject("TempCoins");
		
		testLayer = LayerMask.NameToLayer("LanderTest");
		test2Layer = LayerMask.NameToLayer("LanderTest2");
	}
	
	/// <summary>
	/// The pooled objects are children of the three roots, so destroying the roots destroys them
	/// all. Init must run again before CreatePositions or PositionGameObjects can be used.
	/// </summary>
	public void Clean() {
		colliders.Clear();
		floats.Clear();
		coins.Clear();
		
		DestroyImmediate(TempColliders);
		DestroyImmediate(TempFloats);
		DestroyImmediate(TempCoins);
	}
	
	/// <summary>
	/// Previews placement every frame for an AutoLander2 on this same object, not the AutoLander
	/// field. It passes a fresh FlightPlan as the reference, which is used only if its Result is
	/// non-null.
	/// </summary>
	private void Update() {
		AutoLander2 autoLander = GetComponent<AutoLander2>();
		if (autoLander == null) {
			return;
		}
		
		if (autoLander.CurrentFlightPlan.Result == null) {
			return;
		}
		
		List<Vector3> coinPositions = new List<Vector3>();
		List<Vector3> floatPositions = new List<Vector3>();
		
		CreatePositions(autoLander.CurrentFlightPlan, coinPositions, floatPositions, new AutoLander2.FlightPlan());
		PositionGameObjects(coinPositions, coins, CoinGenerator.Prefab, TempCoins);
		PositionGameObjects(floatPositions, floats, FloatGenerator.Prefab, TempFloats);
	}
	
	/// <summary>
	/// Moves pooled objects onto the positions by index, instantiating new ones under root only
	/// when the pool runs short, and hides the leftovers. For example, 3 positions with 5 pooled
	/// objects moves and shows objects 0 to 2 and hides 3 and 4.
	/// </summary>
	private void PositionGameObjects(List<Vector3> positions, List<GameObject> cache, GameObject reference, GameObject root) {
		int i;
		for (i = 0; i < positions.Count;  i++) {
			if (i < cache.Count) {
				cache[i].transform.position = positions[i];
				cache[i].SetActive(true);
			} else {
				GameObject instance = Instantiate(reference);
				instance.transform.parent = root.transform;
				instance.transform.position = positions[i];
				instance.layer = testLayer;
				cache.Add(instance);
			}
		}
		
		for (; i < cache.Count; i++) {
			cache[i].SetActive(false);
		}
	}	
	
	public void CreatePositions(AutoLander2.FlightPlan plan,
	                            List<Vector3> coinPositions,
	                            List<Vector3> floatPositions,
	                            AutoLander2.FlightPlan referencePlan) {
		// Reseeding on every call makes the same Seed draw the same sequence of random x values
		// and above/below choices.
		random = new System.Random(Seed);
		
		// Inactive objects take no part in physics queries, so hiding the last run's capsules,
		// coins and floats keeps them from blocking or guiding the new checks.
		foreach (GameObject obj in colliders) {
			obj.SetActive(false);
		}
		
		foreach (GameObject obj in coins) {
			obj.SetActive(false);
		}
		
		foreach (GameObject obj in floats) {
			obj.SetActive(false);
		}
		
		lastCoins.Clear();
		lastFloats.Clear();
		
		// Shared across both GenerateColliders calls, so the reference plan's capsules come after
		// the plan's in the pool instead of reusing them.
		int colliderIndex = 0;
		
		GenerateColliders(plan, testLayer, ref colliderIndex);
		if (referencePlan.Result != null) {
			GenerateColliders(referencePlan, test2Layer, ref colliderIndex);
		}
		
		for (int i = 0; i < CoinCount; i++) {
			Vector3 coinPosition = PositionCoin(plan);
			
			// Vector3.zero marks a failed placement, so fewer than CoinCount positions may come
			// back.
			if (coinPosition != Vector3.zero) {
				coinPositions.Add(coinPosition);
				lastCoins.Add(coinPosition);
			}
		}
		
		for (int i = 0; i < FloatCount; i++) {
			Vector3 floatPosition = PositionFloat(plan);
			
			if (floatPosition != Vector3.zero) {
				floatPositions.Add(floatPosition);
				lastFloats.Add(floatPosition);
			}
		}
		
		
		// The capsules are hidden again so they stay out of the physics scene once placement is
		// done.
		foreach (GameObject obj in colliders) {
			obj.SetActive(false);
		}
	}
	
	/// <summary>
	/// Traces the plan through each thrust segment, then through one last segment with no thrusters
	/// for FreefallTime. It leaves an active lander-shaped capsule on the given layer at every
	/// simulated step.
	/// </summary>
	private void GenerateColliders(AutoLander2.FlightPlan plan, int layer, ref int colliderIndex) {
		Vector3 position = plan.Result.StartPosition;
		Vector3 velocity = plan.Result.StartVelocity;
		
		for (int i = 0; i <= plan.Thrusts.Length; i++) {
			AutoLander2.Thrust thrust = i < plan.Thrusts.Length ? plan.Thrusts[i] : new AutoLander2.Thrust(1, false, false);
			
			Trajectory trajectory = new Trajectory(position,
			                                       velocity,
			                                       Lander.GetComponent<Rigidbody>().drag,
			                                       Lander.Acceleration(thrust.Left, thrust.Right));
			
			// A thrust of n frames lasts n fixed steps. Because t runs from 0 while t <= time, a
			// segment yields about n + 1 capsules; float rounding can drop the last one.
			float time = i < plan.Thrusts.Length ? thrust.Frames * Time.fixedDeltaTime : plan.Result.FreefallTime;
			
			for (float t = 0; t <= time; t += Time.fixedDeltaTime) {
				trajectory.Step(ref position, ref velocity);
				
				// place this on a collider
				GameObject collider = GetCollider(ref colliderIndex);
				collider.transform.position = position;
				collider.layer = layer;
				collider.SetActive(true);
			}
			
			// The next segment starts from the closed-form state at this segment's end rather than
			// from the stepped values, so stepping error does not carry over between segments.
			position = trajectory.Position(time);
			velocity = trajectory.Velocity(time);
		}
	}
	
	/// <summary>
	/// Tries up to Tries random points on the path's edge and keeps the first one whose coin-sized
	/// sphere overlaps nothing except the plan's own capsules. The reference plan's capsules and
	/// all other colliders block it.
	/// </summary>
	private Vector3 PositionCoin(AutoLander2.FlightPlan plan) {
		float radius = CoinGenerator.Prefab.GetComponent<Collider>().bounds.extents.x;
		
		for (int tries = 0; tries < Tries; tries++) {
			Vector3 position = GetPosition(plan, CoinStartMargin, CoinEndMargin);
			
			if (position == Vector3.zero) {
				continue;
			}
			
			if (!Physics.CheckSphere(position, radius, ~(1 << testLayer))) {
				return position;
			}
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Starts on the path and scans up and down in 0.1 steps, up to twice the radius, for the first
	/// spot the sphere check allows. The check counts every layer, so the float must clear both the
	/// current plan's path and the reference plan's.
	/// </summary>
	private Vector3 PositionFloat(AutoLander2.FlightPlan plan) {
		// For example, a prefab half-width of 0.5 gives radius 0.65, so offsets 0, 0.1 … 1.2 are
		// tried, each upward first and then downward.
		float radius = FloatGenerator.Prefab.GetComponent<Collider>().bounds.extents.x * FloatRadiusFactor;
		
		for (int tries = 0; tries < Tries; tries++) {
			Vector3 initialPosition = GetPosition(plan, FloatStartMargin, FloatEndMargin);
			
			if (initialPosition == Vector3.zero) {
				continue;
			}
			
			// now try placing the float close to this position
			for (float step = 0f; step < radius * 2f; step += 0.1f) {
				Vector3 position = initialPosition + Vector3.up * step;
				if (!Physics.CheckSphere(position, radius, ~0) &&
				    GoodFloatPosition(position, radius)) {
					return position;
				}
				
				position = initialPosition + Vector3.down * step;
				if (!Physics.CheckSphere(position, radius, ~0) &&
				    GoodFloatPosition(position, radius)) {
					return position;
				}
			}
		}
		
		return Vector3.zero;
	}
	
	/// <summary>
	/// Accepts a spot when 40-unit casts to the right and upward both reach the plan's capsules, or
	/// when a cast to the left does. Only the plan's layer counts.
	/// </summary>
	private bool GoodFloatPosition(Vector3 position, float radius) {
		return (Physics.SphereCast(new Ray(position, Vector3.right), radius, 40f, 1 << testLayer) &&
		        Physics.SphereCast(new Ray(position, Vector3.up), radius, 40f, 1 << testLayer)) ||
		       Physics.SphereCast(new Ray(position, Vector3.left), radius, 40f, 1 << testLayer);
	}
	
	/// <summary>
	/// Picks x uniformly between the plan's start x plus startMargin and its target x minus
	/// endMargin; for example, start 0, target 20 and margins of 2 give x in [2, 18]. It then casts
	/// a 40-unit vertical ray at z = 0 against the plan's capsules only.
	/// </summary>
	private Vector3 GetPosition(AutoLander2.FlightPlan plan, float startMargin, float endMargin) {
		float raycastHeight = 40f;
		float x = RandomRange(plan.Result.StartPosition.x + startMargin,
		                      plan.Result.TargetPosition.x - endMargin);
		RaycastHit hit;
		
		// random switch between setting candidates from above or below
		if (random.Next(0, 2) == 0) {
			// Casting upward from y = 0 returns the lower edge of the capsules at that x; casting
			// downward from y = 40 returns the upper edge.
			Physics.Raycast(new Vector3(x, 0f), Vector3.up, out hit, raycastHeight, 1 << testLayer);
		} else {
			Physics.Raycast(new Vector3(x, raycastHeight), Vector3.down, out hit, raycastHeight, 1 << testLayer);
		}
		
		// No hit, for example where the path lies outside heights 0 to 40, yields Vector3.zero,
		// which callers treat as failure.
		if (hit.collider != null) {
			return hit.point;
		}
		
		return Vector3.zero;
	}
	
	private float RandomRange(float min, float max) {
		// NextDouble lies in [0, 1), so the result runs from min up to, but not including, max.
		return Mathf.Lerp(min, max, (float)random.NextDouble());
	}
	
	/// <summary>
	/// Hands out pooled capsules in order and advances index. Past the pool's end it builds a new
	/// capsule under TempColliders matching the lander's capsule shape, so the pool grows to fit
	/// the longest path traced.
	/// </summary>
	private GameObject GetCollider(ref int index) {
		if (index < colliders.Count) {
			return colliders[index++];
		}
		
		GameObject colliderObj = new GameObject("Collider");
		colliderObj.transform.parent = TempColliders.transform;
		
		// copy collider from lander
		CapsuleCollider collider = colliderObj.AddComponent<CapsuleCollider>();
		CapsuleCollider landerCollider = Lander.GetComponent<CapsuleCollider>();
		collider.center = landerCollider.center;
		collider.radius = landerCollider.radius;
		collider.height = landerCollider.height;
		collider.direction = landerCollider.direction;
		
		colliderObj.layer = testLayer;
		
		colliders.Add(colliderObj);
		index++;
		
		return colliderObj;
	}
}
