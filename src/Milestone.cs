/*
 * Milestone marks a scene object with Bounds, runs in edit mode and requires a ReoffsetObject.
 * Milestones caches the MilestoneDef entries from the "Milestones" resource asset in a static
 * list, loaded on first access. GetOrCreateMilestoneDef looks up a scene by name and appends a new
 * entry when none exists. Reload drops the cache.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(ReoffsetObject))]
[ExecuteInEditMode]
public class Milestone : MonoBehaviour {
	public Bounds Bounds;
}

public class Milestones : ScriptableObject {
	static List<MilestoneDef> list;

	public MilestoneDef[] SerializeList;

	public static List<MilestoneDef> List {
		get {
			if(list == null) {
				Milestones milestones = Resources.Load<Milestones>("Milestones");
				// The list is a copy of the array, so entries added later never reach
				// SerializeList, and Reload discards them.
				list = new List<MilestoneDef>(milestones.SerializeList);
			}

			return list;
		}
	}

	public static MilestoneDef GetOrCreateMilestoneDef(string scenename) {
		// Linear search that returns the first entry whose SceneName matches exactly.
		for(int i = 0; i < List.Count; i++) {
			if(List[i].SceneName == scenename) {
				return List[i];
			}
		}

		MilestoneDef def = new MilestoneDef { SceneName = scenename };
		// Uses the field directly, since the List accesses above have already loaded it.
		list.Add(def);
		return def;
	}

	public static void Reload() {
		list = null;

	}
}

[System.Serializable]
public class MilestoneDef {
	public string SceneName;
	public Bounds Bounds;
	public int SelfieCount;
	public int Platform;
	
	/// <summary>
	/// Not serialized, so it starts false whenever defs are deserialized.
	/// </summary>
	[System.NonSerialized]
	public bool Loaded = false;
}
