/*
 * Keeps a looping sound playing while the game is ready, the lander is off the platform and its
 * launch sound is silent. When any of these stops holding, it fades the loop out over 0.2 seconds
 * and then pauses it. The playing flag tracks the wanted state, so Play and the fade start only on
 * a change.
 */
using UnityEngine;
using System.Collections;

public class LanderLoopAudio : MonoBehaviour {
	public AudioSource Loop;

	private Lander lander;
	private IEnumerator fadeOut;
	private bool playing = false;

	void Start ()
	{
		lander = GetComponent<Lander>();
	}

	void Update()
	{
		bool play = Game.Instance.Ready && !Game.Instance.OnPlatform && !lander.LaunchSound.isPlaying;
		if (play && !playing) {
			// A fade still running would later pause the loop that is about to restart, so it is
			// stopped first.
			if(fadeOut != null) {
				StopCoroutine(fadeOut);
				fadeOut = null;
			}

			Loop.pitch = 1;
			Loop.volume = 1;
			Loop.Play();
			playing = true;
		}
		else if (playing && !play) {
			StartCoroutine(fadeOut = FadeOut());
			playing = false;
		}
	}

	IEnumerator FadeOut()
	{
		float time = 0.2f;
		float startTime = Time.time;
		while (Time.time - startTime < time) {
			// Linear ramp: 0.1 s into the fade the volume is 0.5.
			float volume = 1 - (Time.time - startTime) / time;
			Loop.volume = volume;
			yield return new WaitForFixedUpdate();
		}
		Loop.Pause();
		fadeOut = null;
	}
}
