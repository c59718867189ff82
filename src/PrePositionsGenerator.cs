/*
 * Generator that places instances at stored PrePosition values. Generate moves the visible window
 * into absolute x by adding Game.Instance.Offset and widens it by ExtraBounds. It clears KeepAlive
 * on all current instances, binary searches the sorted values, and places or keeps alive each
 * enabled value inside the window. Instances left unmarked are deactivated and pooled. Instance
 * indices are the value index plus one, and GetInstancePosition reverses that.
 */
using UnityEngine;

public class PrePositionsGenerator : PrefabGenerator {

	public PrePosition PrePosition;
	
	public override void Generate(WorldGenerator worldGenerator, float startX, float endX) {
		startX += Game.Instance.Offset;
		endX += Game.Instance.Offset;
		startX -= ExtraBounds;
		endX += ExtraBounds;
		// Marks must be cleared before placement, so only instances touched in this pass survive
		// the pooling loop below.
		for (int i = 0; i < CurrentInstances.Count; i++) {
			
			if (CurrentInstances [i] != null) {
				CurrentInstances[i].KeepAlive = false;
			}
		}
				
		int startIndex = FindX (startX, 0, PrePosition.Values.Length - 1);
		// The extra +1 covers the value just past the window end, because the search can stop one
		// index short.
		int endIndex = FindX (endX, 0, PrePosition.Values.Length - 1) + 1;
		for (int i = startIndex; i <= endIndex && i < PrePosition.Values.Length; i++) {
			if (PrePosition.Values[i].Enabled == false) {
				continue;
			}

			Vector3 pos = PrePosition.Values[i].Position;
			
			// The search only narrows the range, so each value is still checked against the exact
			// window.
			if(pos.x >= startX && pos.x <= endX) {
				PlaceInstance(worldGenerator, pos, i + 1);
			}
		}
		
		// Remove and pool unused
		for (int i = 0; i < CurrentInstances.Count;) {
			// The index advances only when nothing is removed, so the element shifted into slot i
			// is not skipped.
			if (CurrentInstances[i].KeepAlive == false) {
				InstancePool.Add(CurrentInstances[i]);
				
				CurrentInstances[i].gameObject.SetActive(false);
				CurrentInstances.RemoveAt(i);
			} else {
				i ++;
			}
		}
	}

	/// <summary>
	/// This needs values sorted by x. It halves the range until start and end are adjacent and
	/// returns start, which may sit one below the first value at or past x.
	/// </summary>
	int FindX(float x, int start, int end)
	{
		if (start + 1 >= end)
			return start;


		int middle = (start + end) / 2;
		if (x > PrePosition.Values[middle].Position.x)
		{
			return FindX(x, middle, end);
		}
		else
		{
			return FindX(x, start, middle);
		}
	}

	// Place a new instance on the world!
	void PlaceInstance (WorldGenerator worldGenerator, Vector3 position, int index) {
		
		// An index that is already placed is only kept alive. Its position and rotation are not
		// touched.
		for (int i = 0; i < CurrentInstances.Count; i++) {
			if (CurrentInstances [i].Index == index) {
				CurrentInstances [i].KeepAlive = true;
				return;
			}
		}

		PrefabGeneratorInstance instance;
		// Pooled instances are reused from the end of the list before any new prefab is
		// instantiated.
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
		}
		
		PrefabInterface prefabInterface = instance.GetComponentInChildren<PrefabInterface> ();
		if (prefabInterface != null) {
			prefabInterface.Place (index);
		}
		
		instance.Index = index;
		instance.KeepAlive = true;
		CurrentInstances.Add (instance);
		// Stored positions are absolute, so the world offset is subtracted to get the local
		// position.
		instance.transform.localPosition = (position - new Vector3(Game.Instance.Offset, 0f, 0f));
		
		// Rotation
		if (MaxAngle != Vector3.zero) {
			// Each rotation axis uses a 0–1 fraction of MaxAngle, taken from noise at x + 100, x +
			// 200 and x + 300, so the same x always gets the same rotation.
			instance.transform.localRotation = Quaternion.Euler (new Vector3 (MaxAngle.x * Noise01 (position.x + 100),
			                                                                 
			                                                                 MaxAngle.y * Noise01 (position.x + 200),
			                                                                 
			                                                                 MaxAngle.z * Noise01 (position.x + 300)));
		}
	}
	
	// Returns position of the instance given the index given when generated
	public override Vector3 GetInstancePosition (int index) {
		// This undoes the +1 from placement. Index 0 or any index past the array returns
		// Vector3.zero.
		index--;
		if (index < 0 || index >= PrePosition.Values.Length) {
			return Vector3.zero;
		}
		
		return PrePosition.Values [index].Position - new Vector3 (Game.Instance.Offset, 0f);
	}
}
