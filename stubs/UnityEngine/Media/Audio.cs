// Stand-in for UnityEngine.AudioSource / AudioClip / AudioListener and UnityEngine.Audio.AudioMixer / AudioMixerGroup (engine stand-in): silent, but with play state and time.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int samples, frequency;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        // Blank clip of the given length in samples (e.g. 44100 samples at 44100 Hz is 1 s).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    // The listener hears nothing here; its global volume and pause only keep their values.
    public sealed class AudioListener : Behaviour
    {
    }

    public sealed class AudioSource : Behaviour, MediaClock.ITimed
    {
        // Play state is not serialized, so Instantiate's copy starts afresh (readonly fields are not copied).
        sealed class Run { public bool playing, paused, wasRunning; public float position; }
        readonly Run run = new Run();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        public AudioSource() { MediaClock.Register(this); }

        public bool isPlaying { get { return run.playing && !run.paused; } }
        public float time
        {
            get { return run.position; }
            set { run.position = clip == null ? 0f : Math.Clamp(value, 0f, clip.length); }
        }

        // Resumes a paused source; otherwise starts the clip from the beginning.
        public void Play()
        {
            run.wasRunning = MediaClock.Running(this);
            if (clip == null || !run.wasRunning) return;
            if (!run.paused) run.position = 0f;
            run.playing = true;
            run.paused = false;
        }

        public void Stop() { run.playing = run.paused = false; run.position = 0f; }

        public void Pause() { if (run.playing) run.paused = true; }

        void MediaClock.ITimed.Step(float dt)
        {
            bool running = MediaClock.Running(this);
            if (running != run.wasRunning)
            {
                run.wasRunning = running;
                if (!running) Stop();
                else if (playOnAwake) Play();
            }
            if (!isPlaying) return;
            if (clip == null) { Stop(); return; }
            run.position += dt * Math.Abs(pitch);
            if (run.position < clip.length) return;
            if (loop && clip.length > 0f) run.position %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

        // Exposed parameters are the ones given a value, by the scene or by the game.
        public bool SetFloat(string name, float value) { exposed[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return exposed.TryGetValue(name, out value); }

        // The mixer's groups are the ones named so far ("Master", "Master/SFX", ...).
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!groups.TryGetValue(subPath, out var g))
                groups[subPath] = g = new AudioMixerGroup(this) { name = subPath };
            return new[] { g };
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; }
        public AudioMixer audioMixer { get; }
    }
}
