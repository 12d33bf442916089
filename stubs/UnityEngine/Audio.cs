// Stand-in for the Unity engine's audio (UnityEngine.AudioSource, AudioClip, AudioSettings,
// AudioReverbFilter, UnityEngine.Audio.AudioMixer and its groups): nothing is heard. A source plays along
// game time and stops by itself once its clip has run out; a mixer keeps the exposed values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public partial class AudioClip
    {
        [SerializeField] int m_samples;
        [SerializeField] int m_frequency = 44100;

        public int frequency { get { return m_frequency; } }
        public float length { get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // The channels and stream arguments are dropped. Unity's clip keeps the channel count
            // in channels.
            return new AudioClip { name = name, m_samples = lengthSamples, m_frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public int priority = 128;
        public float panStereo;
        public float spatialBlend;
        public float reverbZoneMix = 1f;
        public float dopplerLevel = 1f;
        public float spread;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode;
        public bool bypassEffects;
        public bool bypassListenerEffects;
        public bool bypassReverbZones;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        [System.NonSerialized] bool m_playing;
        [System.NonSerialized] bool m_paused;
        [System.NonSerialized] float m_startTime;   // game time at which the clip's start is (was) heard
        [System.NonSerialized] float m_pausedAt;    // position in the clip when paused

        float Length { get { return clip == null ? 0f : clip.length; } }
        /// <summary>
        /// A negative pitch runs the clip forward here, at its absolute rate. In Unity a negative
        /// pitch plays the clip backwards.
        /// </summary>
        float Rate { get { return Mathf.Abs(pitch); } }

        /// <summary>Seconds into the clip now (looping wraps), or where it is paused.</summary>
        float Position
        {
            get
            {
                if (m_paused) return m_pausedAt;
                float elapsed = Mathf.Max(0f, (Time.time - m_startTime) * Rate);
                return loop && Length > 0f ? elapsed % Length : Mathf.Min(elapsed, Length);
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused || clip == null) return false;
                if (!loop && (Time.time - m_startTime) * Rate >= Length) m_playing = false;
                return m_playing;
            }
        }

        /// <summary>The position in the clip, in samples; 0 once stopped.</summary>
        public int timeSamples { get { return clip == null || !isPlaying && !m_paused ? 0 : (int)(Position * clip.frequency); } }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            m_playing = true;
            m_paused = false;
            m_startTime = Time.time + delay;
        }

        public void Stop() { m_playing = false; m_paused = false; }

        public void Pause()
        {
            if (!isPlaying) return;
            m_pausedAt = Position;
            m_paused = true;
        }

        public void UnPause()
        {
            if (!m_paused) return;
            m_paused = false;
            m_startTime = Time.time - m_pausedAt / Mathf.Max(Rate, 1e-6f);
        }

        internal override void OnBecameActive()
        {
            bool first = !m_awoken;
            base.OnBecameActive();
            if (first && playOnAwake && enabled && clip != null) Play();
        }
        internal override void OnBecameInactive() { base.OnBecameInactive(); Stop(); }
    }

    public struct AudioConfiguration
    {
        public int numRealVoices;
        public int numVirtualVoices;
    }

    public sealed class AudioSettings
    {
        static AudioConfiguration s_config = new AudioConfiguration { numRealVoices = 32, numVirtualVoices = 512 };

        public static AudioConfiguration GetConfiguration() { return s_config; }
        /// <summary>
        /// Only the stored configuration changes here. In Unity, resetting the audio system also
        /// stops every source that is playing. Unity's AudioConfiguration also holds more fields
        /// than these two, such as sampleRate and speakerMode.
        /// </summary>
        public static bool Reset(AudioConfiguration config)
        {
            s_config = config;
            return true;
        }
    }

    public sealed class AudioReverbFilter : Behaviour
    {
        public float dryLevel;
        public float room;
        public float roomHF;
        public float roomLF;
        public float decayTime = 1f;
        public float decayHFRatio = 0.5f;
        public float reflectionsLevel = -10000f;
        public float reflectionsDelay;
        public float reverbLevel;
        public float reverbDelay = 0.04f;
        public float hfReference = 5000f;
        public float lfReference = 250f;
        public float diffusion = 100f;
        public float density = 100f;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>An exposed parameter never set reads as 0 (0 dB for a volume); a set one reads as set until cleared.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_set = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_set[name] = value;
            return true;
        }

        /// <summary>
        /// Any name succeeds here, exposed or not. Unity returns false for a name that is not an
        /// exposed parameter of the mixer, and SetFloat does the same.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            if (!m_set.TryGetValue(name, out value)) value = 0f;
            return true;
        }

        public bool ClearFloat(string name) { return m_set.Remove(name); }
    }

    public class AudioMixerGroup : Object { }
}
