using UnityEngine;

/// <summary>
/// Added to every spawned object. The generator matches instances by Index, which is the 1-based
/// position index, and pools any whose KeepAlive is still false after a Generate pass.
/// </summary>
public class PrefabGeneratorInstance : MonoBehaviour {

	// index given by the generator when it was created
	public int Index;

	// when this is true, the instance should be kept alive
	public bool KeepAlive;
}
