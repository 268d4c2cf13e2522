// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener: playback is only a clock (no sound here).
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }
        // Stand-in only: a clip of the given length (asset bundles make these).
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; internal set; }
        /// <summary>
        /// Every clip reports 44100 here, whatever its source, while Unity gives the clip's own
        /// sample rate, so samples and timeSamples use this fixed rate.
        /// </summary>
        public int frequency => 44100;
        public int samples => (int)(length * frequency);
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        AudioClip _clip;
        float _time;
        bool _paused;
        public AudioClip clip { get => _clip; set { if (value != _clip) { _clip = value; _time = 0; isPlaying = false; } } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool isPlaying { get; private set; }
        public float time
        {
            get => _time;
            set => _time = _clip == null ? 0 : Mathf.Clamp(value, 0, _clip.length);
        }
        public int timeSamples
        {
            get => _clip == null ? 0 : (int)(_time * _clip.frequency);
            set => time = _clip == null ? 0 : value / (float)_clip.frequency;
        }

        public void Play() { if (_clip == null) return; _paused = false; isPlaying = true; if (_time >= _clip.length) _time = 0; Debug.Log("[Audio] " + name + " plays " + _clip.name + (loop ? " (loop)" : "")); }
        public void Stop() { isPlaying = false; _paused = false; _time = 0; }
        public void Pause() { if (isPlaying) { isPlaying = false; _paused = true; } }
        public void UnPause() { if (_paused) { _paused = false; isPlaying = true; } }
        /// <summary>
        /// This only logs the clip name and ignores volumeScale; Unity actually plays the clip, and
        /// here no playback clock runs for it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) Debug.Log("[Audio] " + name + " plays " + clip.name + " once"); }

        void Update()
        {
            if (!isPlaying || _clip == null) return;
            // A negative pitch still moves time forward here, while Unity plays the clip
            // backwards.
            float dt = Time.unscaledDeltaTime * Math.Abs(pitch);
            _time += dt;
            if (_time >= _clip.length)
            {
                if (loop && _clip.length > 0) _time %= _clip.length;
                else { _time = 0; isPlaying = false; }
            }
        }
        void OnDisable() => Stop();
    }
}
