/*
 * Drives a thruster sound loop from the lander's thruster state. Each frame it raises a shared
 * mixer parameter when both side thrusters fire. It starts the loop, with an optional fade-in,
 * when thrusters turn on, and fades it out and pauses it when they turn off, cancelling any
 * running fade first so only one Fade coroutine sets the volume. Near the end of the thrusters'
 * remaining time, the pitch eases down toward FinalPitch.
 */
using UnityEngine;
using System.Collections;

public class LanderThrusterAudio : MonoBehaviour {
	public AudioSource Loop;
	public float FadeInTime;

	public bool RestartOnPlay;

	public float PitchChangeTime = 0.9f;
	public float FinalPitch = 0.8f;

	public float FadeOutTime = 0.3f;

	private Lander lander;
	private IEnumerator fade;
	private bool playing = false;
	/// <summary>
	/// Static, so the mixer's starting value is read once and shared by every instance; it stays
	/// the baseline because Update only ever writes baseline plus an offset.
	/// </summary>
	private static float defaultThrusterVolume = 0;

	void Awake()
	{
		if (defaultThrusterVolume == 0) {
			Loop.outputAudioMixerGroup.audioMixer.GetFloat("thrusterVolume", out defaultThrusterVolume);
		}
	}

	void Start ()
	{
		lander = GetComponent<Lander>();
	}
	
	void Update()
	{
		float volume = defaultThrusterVolume;
		// Firing both thrusters together adds 3 to the exposed mixer value.
		if (lander.LeftThrusterOn && lander.RightThrusterOn)
			volume += 3;

		Loop.outputAudioMixerGroup.audioMixer.SetFloat("thrusterVolume", volume);

		if (lander.Thrusters && !playing) {
			if(fade != null) {
				StopCoroutine(fade);
				fade = null;
			}

			Loop.pitch = 1;
			if (FadeInTime != 0)
				StartCoroutine (fade = Fade(0, 1, FadeInTime, false));
			else
				Loop.volume = 1;
			Loop.Play();
			if(RestartOnPlay)
				Loop.time = 0;
			playing = true;
		}
		else if (!lander.Thrusters && playing) {
			if(fade != null) {
				StopCoroutine(fade);
				fade = null;
			}

			// Fades from the current volume, so cutting a fade-in short does not make the volume
			// jump.
			StartCoroutine(fade = Fade(Loop.volume, 0, FadeOutTime, true));
			playing = false;
		}

		if (playing && lander.ThrusterTimeLeft < PitchChangeTime) {
			// Example: with PitchChangeTime 0.9 and 0.45 s left, t is 0.5 before easing.
			float t = 1 - lander.ThrusterTimeLeft / PitchChangeTime;
			t = Tween.CubicEaseInOut(t, 0, 1, 1);
			Loop.pitch = Mathf.Lerp(1, FinalPitch, t);
		}
	}

	IEnumerator Fade(float start, float end, float time, bool pause)
	{
		float startTime = Time.time;
		while (Time.time - startTime < time) {
			float volume = start + (end - start) * (Time.time - startTime) / time;
			Loop.volume = volume;
			yield return new WaitForFixedUpdate();
		}
		// Set explicitly because the last pass of the loop stops short of the end value.
		Loop.volume = end;
		if(pause)
			Loop.Pause();
		fade = null;
	}
}
