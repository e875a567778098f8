// Stand-in for Unity's Animator (bool parameters, with a hook for the start program to play the animation's
// events) and audio (AudioSource, AudioClip, UnityEngine.Audio.AudioMixer); sound is recorded, not played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>Raised when a bool parameter changes value (name, new value).</summary>
        public event Action<string, bool> BoolChanged;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetBool(string name, bool value)
        {
            if (GetBool(name) == value) return;
            bools[name] = value;
            BoolChanged?.Invoke(name, value);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        private float vol = 1f;
        /// <summary>The clips Play started, oldest first (the stand-in's record of what was heard).</summary>
        public readonly List<AudioClip> played = new List<AudioClip>();
        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public void Play() { if (clip != null && isActiveAndEnabled) played.Add(clip); }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
