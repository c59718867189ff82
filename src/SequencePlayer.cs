/*
 * Plays a Flux sequence again and again after random waits of MinTime to MaxTime seconds. If none
 * is assigned, the sequence is taken from this object.
 */
using UnityEngine;

public class SequencePlayer : MonoBehaviour
{

	public Flux.FSequence Sequence;
	public float MinTime = 1f;
	public float MaxTime = 10f;
	float nextTime = 0;

	void Start ()
	{
		if (Sequence == null)
			Sequence = GetComponent<Flux.FSequence> ();
		nextTime = Time.time + Random.Range (MinTime, MaxTime);
	}

	void Update ()
	{
		if (Time.time > nextTime) {
			nextTime = Time.time + Random.Range (MinTime, MaxTime);
			Sequence.Play ();
		}
	}
}
