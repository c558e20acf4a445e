// Stand-in for Unity's audio: AudioClip (sample buffers made by Create/SetData), AudioSource (a clip
// played with Play/Stop, one-shots layered on top, volume, pitch and play position against game
// time), AudioMixerGroup, AnimationCurve (the curves a source keeps) and the audio enums. The
// "speaker" of this host is the static Played event: every sound a source starts goes through it.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioSourceCurveType { CustomRolloff, SpatialBlend, ReverbZoneMix, Spread }

    public partial class AnimationCurve { }

    public partial class AudioClip : Object
    {
        private float[] _data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies interleaved samples in from a sample offset; false when nothing fits.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int at = offsetSamples * channels;
            if (data == null || at < 0 || at >= _data.Length) return false;
            Array.Copy(data, 0, _data, at, Math.Min(data.Length, _data.Length - at));
            return true;
        }
    }

    public partial class AudioSource : Behaviour
    {
        /// <summary>A sound as it starts: the source, the clip, its volume (source volume × scale), one-shot or not.</summary>
        public static event Action<AudioSource, AudioClip, float, bool> Played;

        private sealed class Shot { public AudioClip Clip; public float Scale, At, Pitch; }
        private readonly List<Shot> _shots = new List<Shot>();
        private readonly Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        private bool _playing;
        private float _startedAt, _offset;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float reverbZoneMix { get; set; } = 1f;
        public bool spatialize { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }

        /// <summary>Seconds into the main clip; a looping clip wraps, a finished one stops.</summary>
        public float time
        {
            get { return Position(); }
            set { if (_playing) { _offset = value; _startedAt = Time.time; } }
        }

        private float Position()
        {
            if (!_playing || clip == null) return 0f;
            float t = _offset + (Time.time - _startedAt) * Mathf.Abs(pitch);
            if (loop && clip.length > 0f) return t % clip.length;
            if (t >= clip.length) { _playing = false; return 0f; }
            return t;
        }

        /// <summary>The main clip still running, or a one-shot not yet at its end.</summary>
        public bool isPlaying
        {
            get
            {
                Position();
                _shots.RemoveAll(s => Time.time - s.At >= s.Clip.length / Mathf.Max(0.01f, Mathf.Abs(s.Pitch)));
                return isActiveAndEnabled && (_playing || _shots.Count > 0);
            }
        }

        /// <summary>The clips that sound now (the main clip first), for whoever listens.</summary>
        public AudioClip[] Audible()
        {
            var l = new List<AudioClip>();
            if (!isPlaying) return l.ToArray();
            if (_playing) l.Add(clip);
            foreach (Shot s in _shots) l.Add(s.Clip);
            return l.ToArray();
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            _playing = true; _offset = 0f; _startedAt = Time.time;
            Played?.Invoke(this, clip, volume, false);
        }

        public void Stop() { _playing = false; _shots.Clear(); }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _shots.Add(new Shot { Clip = clip, Scale = volumeScale, At = Time.time, Pitch = pitch });
            Played?.Invoke(this, clip, volume * volumeScale, true);
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { _curves[type] = curve; }
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
        {
            AnimationCurve c;
            return _curves.TryGetValue(type, out c) ? c : new AnimationCurve();
        }
    }
}
