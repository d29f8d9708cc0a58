// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener): nothing is heard; a source keeps what is
// set on it and isPlaying stays true for its clip's length in real time (for ever when it loops).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; set by whoever builds the clip.</summary>
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float start, pausedAt;

        public bool isPlaying
        {
            get { return playing && !paused && clip != null && (loop || Time.unscaledTime - start < clip.length); }
        }
        public void Play() { playing = true; paused = false; start = Time.unscaledTime; }
        public void Stop() { playing = paused = false; }
        public void Pause() { if (isPlaying) { paused = true; pausedAt = Time.unscaledTime; } }
        public void UnPause() { if (paused) { paused = false; start += Time.unscaledTime - pausedAt; } }
    }

    public class AudioListener : Behaviour
    {
        static AudioListener() { Host.Resetting += () => pause = false; }
        public static bool pause;
    }
}
