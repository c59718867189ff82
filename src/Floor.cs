using UnityEngine;

/// <summary>
/// Death object. Can be deadly or bouncy depending on its FloorDeathMode.
/// </summary>
public class Floor : MonoBehaviour
{
	/// <summary>
	/// Holds settings only; it has no behaviour of its own.
	/// </summary>
	public FloorDeathMode DeathMode;
	public AudioSource SFX;
}
