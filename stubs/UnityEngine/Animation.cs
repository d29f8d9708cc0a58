// Stand-in for Unity's legacy animation (Animation, AnimationState, AnimationClip, AnimationEvent): nothing moves;
// a clip played by name stays playing for its length (scaled time x speed), or until stopped when its wrapMode is
// Loop, and its events call their function by name (SendMessage) on the object when their time is reached.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimationClip : Object
    {
        /// <summary>Seconds; set by whoever builds the clip.</summary>
        public float length;
        public WrapMode wrapMode;
        internal List<AnimationEvent> events = new List<AnimationEvent>();
        public void AddEvent(AnimationEvent evt) { events.Add(evt); }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        public int layer;
        internal float time;
        internal bool playing;
    }

    public class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> active = new List<Animation>();
        static Animation()
        {
            Host.Frame += (dt, unscaled) => { foreach (Animation a in active.ToArray()) a.Advance(dt); };
            Host.Resetting += active.Clear;
        }

        // The clips and their state names are what Instantiate copies; the states are made from them.
        [SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] List<string> names = new List<string>();
        [NonSerialized] List<AnimationState> states;

        List<AnimationState> States
        {
            get
            {
                if (states == null)
                {
                    states = new List<AnimationState>();
                    for (int i = 0; i < clips.Count; i++) states.Add(new AnimationState { name = names[i], clip = clips[i] });
                }
                return states;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(clip); names.Add(newName);
            states?.Add(new AnimationState { name = newName, clip = clip });
        }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return States.GetEnumerator(); }
        public bool isPlaying { get { return States.Exists(s => s.playing); } }

        /// <summary>Starts the named clip (from the start unless it is already playing) and stops the others of its layer.</summary>
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState o in States) if (o != s && o.layer == s.layer) o.playing = false;
            if (!s.playing) { s.playing = true; s.time = 0f; }
            if (!active.Contains(this)) active.Add(this);
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }

        public void Stop() { foreach (AnimationState s in States) s.playing = false; }

        void Advance(float dt)
        {
            if (destroyed || !isPlaying) { active.Remove(this); return; }
            if (!isActiveAndEnabled) return;
            foreach (AnimationState s in States.ToArray())
            {
                if (!s.playing) continue;
                float from = s.time;
                s.time += dt * s.speed;
                bool ended = s.time >= s.clip.length;
                foreach (AnimationEvent e in s.clip.events.ToArray())
                    if (e.time >= from && (e.time < s.time || ended && e.time <= s.time) && !destroyed)
                        SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
                if (ended && s.clip.wrapMode == WrapMode.Loop) s.time -= s.clip.length;
                else if (ended) s.playing = false;
            }
        }
    }
}
