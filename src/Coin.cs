/*
 * A pickup that, on contact with a living Lander, turns off its collider so it counts once,
 * reports to Game and plays its sequence and sound. Enabling it rewinds the sequence and turns the
 * collider back on.
 */
using UnityEngine;
using Flux;

public class Coin : MonoBehaviour {
	public GameObject Mesh;
	public FSequence GetSequence;
	public AudioSource CoinSFX;

	Collider Collider;

	/// <summary>
	/// Awake runs before OnEnable, so Collider is set before Reset uses it.
	/// </summary>
	void Awake() {
		Collider = GetComponent<Collider>();
	}

	public void Reset() {
		GetSequence.Stop ();
		GetSequence.SetCurrentFrame (0);
		Collider.enabled = true;
	}

	void OnEnable() 
	{
		Reset();
	}

	void OnTriggerEnter(Collider item) {
		var lander = item.GetComponent<Lander>();
		if (lander && !lander.IsDead) {
			Collider.enabled = false;
			Game.Instance.PickedUpCoin(this);
			GetSequence.Stop();
			GetSequence.Play();
			CoinSFX.Play();
		}
	}
}
