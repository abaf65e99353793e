// Stand-in for the Unity engine: audio keeps its settings and play state and plays nothing. A source
// that plays a clip with a length counts as playing until that much unscaled time has passed (or
// forever when looping), or until it is stopped.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    public enum AudioVelocityUpdateMode
    {
        Auto = 0,
        Fixed = 1,
        Dynamic = 2
    }

    public enum AudioDataLoadState
    {
        Unloaded = 0,
        Loading = 1,
        Loaded = 2,
        Failed = 3
    }

    public enum AudioClipLoadType
    {
        DecompressOnLoad = 0,
        CompressedInMemory = 1,
        Streaming = 2
    }

    public enum AudioType
    {
        UNKNOWN = 0,
        ACC = 1,
        AIFF = 2,
        IT = 10,
        MOD = 12,
        MPEG = 13,
        OGGVORBIS = 14,
        S3M = 17,
        WAV = 20,
        XM = 21,
        XMA = 22,
        VAG = 23,
        AUDIOQUEUE = 24
    }

    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        public delegate void PCMSetPositionCallback(int position);

        private float[] _data = new float[0];

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        /// <summary>Seconds; a clip made by a host may also be given a length directly.</summary>
        public float length
        {
            get => _length ?? (frequency > 0 ? (float)samples / frequency : 0f);
            set => _length = value;
        }

        private float? _length;

        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool loadInBackground => false;
        public bool ambisonic => false;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        /// <summary>The old overload with a 3D flag, which no longer changes anything.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples <= 0)
            {
                throw new ArgumentException("Length, channels and frequency of an AudioClip must be greater than 0.");
            }

            var clip = new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                _data = new float[lengthSamples * channels]
            };
            // The reader callback is called once here with the whole interleaved buffer, and the
            // stream flag and position callback are ignored; the engine fills a clip through the
            // callback in blocks and, for a streamed clip, keeps calling it during playback.
            pcmreadercallback?.Invoke(clip._data);
            return clip;
        }

        /// <summary>Copies the interleaved samples from offsetSamples on into data (wrapping around, as the engine does).</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0)
            {
                return false;
            }

            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = _data[(start + i) % _data.Length];
            }

            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || _data.Length == 0)
            {
                return false;
            }

            var start = offsetSamples * channels;
            for (var i = 0; i < data.Length; i++)
            {
                _data[(start + i) % _data.Length] = data[i];
            }

            return true;
        }

        public bool LoadAudioData() => true;

        public bool UnloadAudioData() => true;
    }

    public sealed class AudioSource : Behaviour
    {
        private float _volume = 1f;
        private float _pitch = 1f;
        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _pausedAt;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => _pitch;
            set => _pitch = Mathf.Clamp(value, -3f, 3f);
        }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                if (!_playing)
                {
                    return 0f;
                }

                var elapsed = (_paused ? _pausedAt : Time.unscaledTime) - _startTime;
                var length = clip != null ? clip.length : 0f;
                var position = elapsed * Math.Abs(_pitch);
                return length > 0f && loop ? position % length : length > 0f ? Math.Min(position, length) : position;
            }
            set
            {
                _startTime = (_paused ? _pausedAt : Time.unscaledTime) - value / Math.Max(Math.Abs(_pitch), 0.0001f);
            }
        }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set => time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f;
        }

        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused)
                {
                    return false;
                }

                var length = clip != null ? clip.length : 0f;
                if (!loop && length > 0f && (Time.unscaledTime - _startTime) * Math.Abs(_pitch) >= length)
                {
                    _playing = false;
                }

                return _playing;
            }
        }

        public bool isVirtual => false;

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startTime = Time.unscaledTime;
        }

        /// <summary>
        /// The delay is ignored here and playback starts at once, while Unity waits that many
        /// samples at 44.1 kHz first.
        /// </summary>
        public void Play(ulong delay) => Play();

        public void PlayDelayed(float delay)
        {
            Play();
            _startTime += Math.Max(0f, delay);
        }

        /// <summary>
        /// The scheduled DSP time is ignored here and playback starts at once, unlike Unity, which
        /// starts the clip at that point on the audio clock.
        /// </summary>
        public void PlayScheduled(double time) => Play();

        /// <summary>
        /// This does nothing in the stub and records no play state; Unity plays the clip alongside
        /// the source's own clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
        }

        public void Pause()
        {
            if (_playing && !_paused)
            {
                _paused = true;
                _pausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (_paused)
            {
                _startTime += Time.unscaledTime - _pausedAt;
                _paused = false;
            }
        }

        /// <summary>
        /// This does nothing in the stub; Unity creates a temporary GameObject with an AudioSource
        /// at the position and destroys it when the clip ends.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }

        /// <summary>
        /// The buffer is always filled with zeros here, since no sound is mixed.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);

        /// <summary>
        /// This gives only zeros and accepts any length, while Unity fills real spectrum values and
        /// requires a power-of-two length from 64 to 8192.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => Array.Clear(samples, 0, samples.Length);
    }

    public enum FFTWindow
    {
        Rectangular = 0,
        Triangle = 1,
        Hamming = 2,
        Hanning = 3,
        Blackman = 4,
        BlackmanHarris = 5
    }

    public sealed class AudioListener : Behaviour
    {
        private static float _volume = 1f;

        public static float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public static bool pause { get; set; }

        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, float> _floats = new System.Collections.Generic.Dictionary<string, float>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Any name is stored and true is returned here; Unity returns false for a name that is not
        /// an exposed parameter, and GetFloat here fails only for names never set.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            _floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);

        public bool ClearFloat(string name) => _floats.Remove(name);

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new AudioMixerGroup[0];

        /// <summary>
        /// A new snapshot is returned for any name here, where Unity returns null when the mixer
        /// has no snapshot of that name.
        /// </summary>
        public AudioMixerSnapshot FindSnapshot(string name) => new AudioMixerSnapshot { name = name, audioMixer = this };
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        public void TransitionTo(float timeToReach)
        {
        }
    }
}
