using UnityEngine;
using System.Collections.Generic;
using LibNoise;

/// <summary>
/// An x span where instances are spaced by a step taken between Distance.Min and Distance.Max.
/// </summary>
[System.Serializable]
public class GenerationRange
{
	public float StartX;
	public float EndX;
	public NumberRange Distance;
}

[System.Serializable]
public class NumberRange
{
	public float Min;
	public float Max;
}

// Generic class that generates a list of instances based on given x-ranges
public abstract class PrefabGenerator : MonoBehaviour
{
	// the ranges of the generated instances
	// we will use these ranges to place the instances on the World
	public GenerationRange[] Ranges;
	/// <summary>
	/// The requested window is widened by this much on both sides, so instances exist slightly
	/// beyond it.
	/// </summary>
	public float ExtraBounds = 5f;
	/// <summary>
	/// A zero MaxAngle leaves rotation untouched; anything else makes placement apply noise
	/// rotation around Angle.
	/// </summary>
	public Vector3 MaxAngle = Vector3.zero;
	public Vector3 Angle = Vector3.zero;
	public Vector3 Offset;
	public int Seed;

	private IModule Noise;

	// pool of currently not used instances
	// instances are stored in a pool so that when we need
	// to generate a new instance, we just pick one from the pool
	// this helps reducing the GC, which happens sometimes when we
	// are instantiating and destroying a lot of game objects
	protected List<PrefabGeneratorInstance> InstancePool = new List<PrefabGeneratorInstance>();
	
	// Current instances
	[HideInInspector]
	public List<PrefabGeneratorInstance> CurrentInstances = new List<PrefabGeneratorInstance>();

	public virtual GameObject Prefab {
		get { return null; }
	}

	/// <summary>
	/// Positions are built in Awake, before Start, so the noise is created lazily at this point.
	/// </summary>
	void Awake()
	{
		GeneratePositions();
	}

	void Start ()
	{
		Clear ();

		CreateNoise();
	}

	private void CreateNoise()
	{
		// Created only once; Noise01 and GeneratePositions call this too, because they can run
		// before Start.
		if (Noise == null) {
			Noise = new Perlin {
				Frequency = 1000,
				Seed = Seed
			};
		}
	}
	
	public void Clear () {
		// Shrinks the already-generated span to a single point, so the next Generate places
		// instances instead of only keeping them.
		generatedStartX = generatedEndX = -1;
		CurrentInstances.Clear ();
		InstancePool.Clear ();
		
		// DestroyImmediate lowers childCount at once; without that this loop would not end.
		while (transform.childCount > 0)
		{
			DestroyImmediate(transform.GetChild(0).gameObject);
		}
	}
	
	[HideInInspector]
	public List<float> positions;

	public virtual void GeneratePositions () {
		CreateNoise();
		// Positions are built only once, and a list that already has entries is kept as it is.
		if (positions == null || positions.Count == 0) {
			positions = new List<float>();

			
			for (int i = 0; i < Ranges.Length; i ++) {
				GenerationRange range = Ranges[i];
				float pos = range.StartX;
				while (pos < range.EndX) {
					positions.Add(pos);
					float distance =
						Mathf.Lerp(range.Distance.Min, range.Distance.Max, Noise01(pos));
					// A step of zero or less would never reach EndX, so building stops with the
					// positions gathered so far.
					if (distance <= 0) {
						Debug.LogError("PrefabGenerator with 0 distance");
						return;
					}
					pos += distance;
				}
			}
		}
	}
	
	float getOffsetedPositionAt (int i)
	{
		return positions [i] - Game.Instance.Offset;
	}
	
	float generatedStartX, generatedEndX;
	
	// The generator deals with generates en generated world
	public virtual void Generate(WorldGenerator worldGenerator, float startX, float endX) {
		GeneratePositions ();

		startX -= ExtraBounds;
		endX += ExtraBounds;

		for (int i = 0; i < CurrentInstances.Count; i++) {
			
			if (CurrentInstances [i] != null) {
				CurrentInstances[i].KeepAlive = false;
			}
		}
				
		int startIndex = FindX (startX, 0, positions.Count - 1);
		int endIndex = FindX (endX, 0, positions.Count - 1) + 1;
		for (int i = startIndex; i <= endIndex && i < positions.Count; i++) {
			float pos = getOffsetedPositionAt(i);
			
			if(pos >= startX && pos <= endX) {
				// Positions inside the span covered by the previous call only need their instance
				// marked; new ones go through PlaceInstance.
				if (pos >= generatedStartX - Game.Instance.Offset && pos <= generatedEndX - Game.Instance.Offset) {
					KeepAlive (i + 1);
				} else {
					PlaceInstance(worldGenerator, pos, i + 1);
				}
			}
		}

		// The span is stored with the Offset added, and the check above subtracts the current
		// Offset again.
		generatedStartX = startX + Game.Instance.Offset;
		generatedEndX = endX + Game.Instance.Offset;
		
		// Remove and pool unused
		for (int i = 0; i < CurrentInstances.Count;) {
			if (CurrentInstances[i].KeepAlive == false) {
				InstancePool.Add(CurrentInstances[i]);
				
				CurrentInstances[i].gameObject.SetActive(false);
				CurrentInstances.RemoveAt(i);
			} else {
				i ++;
			}
		}
	}

	int FindX(float x, int start, int end)
	{
		if (start + 1 >= end)
			return start;


		int middle = (start + end) / 2;
		if (x > getOffsetedPositionAt(middle))
		{
			return FindX(x, middle, end);
		}
		else
		{
			return FindX(x, start, middle);
		}
	}
	
	internal void Reoffset (int amount) {

	}

	// Returns position of the instance given the index given when generated
	public virtual Vector3 GetInstancePosition (int index) {
		for (int i = 0; i < CurrentInstances.Count; i++) {
			if (CurrentInstances [i].Index == index) {
				return CurrentInstances [i].transform.position;

			}
		}
		return Vector3.zero;
	}
	
	// Returns the GameObject instance given the index given when generated
	public virtual GameObject GetInstance (int index) {
		for (int i = 0; i < CurrentInstances.Count; i++) {
			if(CurrentInstances[i].Index == index) {
				return CurrentInstances[i].gameObject;
				
			}
		}
		return null;
	}

	// Return true if there is an instance with the desired index and has been marked to keep
	// alive, false otherwise
	bool KeepAlive(int index) {
		for (int i = 0; i < CurrentInstances.Count; i ++) {
			if(CurrentInstances[i].Index == index) {
				CurrentInstances[i].KeepAlive = true;
				return true;
			}
		}
		
		return false;
	}

	// Place a new instance on the world!
	void PlaceInstance (WorldGenerator worldGenerator, float x, int index) {

		// A position can already have an instance even when it lies outside the previous span.
		if (KeepAlive(index)) {
			return;
		}
		
		// Rejected positions get no instance and are tested again on every later Generate.
		if (!CanPlaceInstance (x)) {
			return;
		}

		PrefabGeneratorInstance instance;
		if (InstancePool.Count > 0) {
			instance = InstancePool[InstancePool.Count - 1];
			InstancePool.RemoveAt(InstancePool.Count - 1);
			instance.gameObject.SetActive (true);
		} else {
			GameObject newInstance = Instantiate(Prefab);
			instance = newInstance.AddComponent<PrefabGeneratorInstance>();
			newInstance.transform.parent = transform;
			newInstance.hideFlags = HideFlags.DontSave;
			newInstance.AddComponent<ReoffsetObjectWithoutStart>();
			
			// Ensures a fresh object is active even if the prefab is stored inactive.
			newInstance.SetActive(true);
		}

		PrefabInterface prefabInterface = instance.GetComponentInChildren<PrefabInterface> ();
		if (prefabInterface != null) {
			prefabInterface.Place (index);
		}

		instance.Index = index;
		instance.KeepAlive = true;
		CurrentInstances.Add (instance);
		
		instance.transform.localPosition = GetPositionAtX (x);
		
		// Rotation
		if (MaxAngle != Vector3.zero) {
			// Noise01 * 2 - 1 maps to [-1, 1), so each axis varies by up to ±MaxAngle around
			// Angle. The +1000/2000/3000 shifts keep the axes from sharing a value.
			instance.transform.localRotation = Quaternion.Euler (Angle) * Quaternion.Euler (new Vector3 (MaxAngle.x * (Noise01(x + 1000) * 2 - 1),
			                                                                                           MaxAngle.y * (Noise01(x + 2000) * 2 - 1),
			                                                                                           MaxAngle.z * (Noise01(x + 3000) * 2 - 1)));
		}
	}

	protected virtual bool CanPlaceInstance(float x)
	{
		return true;
	}

	/// <summary>
	/// Maps a noise value of about [-1, 1] into [0, 1) and returns the same result for the same x
	/// and Seed. For example, 0.25 gives 12.5 % 10 = 2.5, so 0.25; and -0.25 gives 7.5, so 0.75.
	/// </summary>
	protected float Noise01(float x)
	{
		CreateNoise();
		float res = (float)Noise.GetValue(x * 0.000390625f, 0.0, 0.0);
		res = ((res + 1) * 10f) % 10f;
		res /= 10f;
		return res;
	}

	protected virtual Vector3 GetPositionAtX (float x) {
		return new Vector3 (x, WorldGenerator.Instance.BaseTerrain.HeightAt(x));
	}
}
