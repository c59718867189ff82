// Stand-in for UnityEngine legacy Animation, AnimationState, AnimationClip, WrapMode, and Animator (engine stand-in): state and parameters, no poses.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class AnimationClip : Object
    {
        // No curves here, so the length is the clip's own setting (1 s for a blank clip).
        public float length { get; set; } = 1f;
        public WrapMode wrapMode;

        // Poses are not modelled: sampling moves nothing.
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public WrapMode wrapMode;
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    public sealed class Animation : Behaviour, MediaClock.ITimed
    {
        // The named clips are serialized (Instantiate copies them); states and play state are not (readonly fields are not copied).
        List<KeyValuePair<string, AnimationClip>> clips = new List<KeyValuePair<string, AnimationClip>>();
        sealed class Run { public readonly List<AnimationState> states = new List<AnimationState>(); public bool wasRunning; }
        readonly Run run = new Run();

        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;

        public Animation() { MediaClock.Register(this); }

        List<AnimationState> States
        {
            get
            {
                if (run.states.Count != clips.Count)
                    run.states.AddRange(clips.GetRange(run.states.Count, clips.Count - run.states.Count)
                        .ConvertAll(c => new AnimationState { name = c.Key, clip = c.Value, wrapMode = c.Value.wrapMode }));
                return run.states;
            }
        }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
        public bool isPlaying { get { return States.Exists(s => s.enabled); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            States.RemoveAll(s => s.name == newName);
            clips.RemoveAll(c => c.Key == newName);
            clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip));
        }

        public bool Play()
        {
            if (clip == null) return false;
            var state = States.Find(s => s.clip == clip);
            if (state == null) { AddClip(clip, clip.name); state = this[clip.name]; }
            return Play(state.name);
        }

        // Stops the other states; a state already playing goes on from where it is.
        public bool Play(string animation)
        {
            run.wasRunning = MediaClock.Running(this);
            var state = this[animation];
            if (state == null || !run.wasRunning) return false;
            foreach (var s in States)
                if (s != state) { s.enabled = false; s.time = 0f; }
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (var s in States) { s.enabled = false; s.time = 0f; }
        }

        void MediaClock.ITimed.Step(float dt)
        {
            bool running = MediaClock.Running(this);
            if (running != run.wasRunning)
            {
                run.wasRunning = running;
                if (!running) Stop();
                else if (playAutomatically) Play();
            }
            if (!running) return;
            foreach (var s in States)
            {
                if (!s.enabled) continue;
                s.time += dt * s.speed;
                var mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong)
                {
                    if (s.length > 0f) s.time %= s.length;
                }
                else if (mode != WrapMode.ClampForever && s.time >= s.length)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }

    // The controller an Animator runs; here it only names its layers (index 0 is the base layer).
    public class RuntimeAnimatorController : Object
    {
        internal readonly string[] layers;
        public RuntimeAnimatorController(params string[] layerNames)
        {
            layers = layerNames.Length > 0 ? layerNames : new[] { "Base Layer" };
        }
    }

    public class Animator : Behaviour
    {
        // Parameters and weights are runtime state: a copy starts from the controller's defaults (readonly fields are not copied).
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;

        public bool isInitialized { get { return runtimeAnimatorController != null && isActiveAndEnabled && !gameObject.IsPrefab; } }

        public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }
        public void SetFloat(string name, float value) { parameters[name] = value; }

        public int GetLayerIndex(string layerName)
        {
            return runtimeAnimatorController == null ? -1 : System.Array.IndexOf(runtimeAnimatorController.layers, layerName);
        }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
    }
}
