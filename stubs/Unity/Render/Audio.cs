// Stand-in for UnityEngine AudioSource, AudioClip, AudioListener and UnityEngine.Video.VideoPlayer (plain: nothing is heard or shown; playing lasts the clip's length in real time).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public partial class AudioClip : Object
    {
        int m_Samples, m_Channels, m_Frequency;

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels must be positive");
            if (frequency <= 0) throw new ArgumentException("Frequency must be positive");
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }
    }

    public partial class AudioSource : Behaviour
    {
        AudioClip m_Playing;
        float m_Start, m_OneShotEnd = float.NegativeInfinity, m_Volume = 1f;

        public AudioClip clip { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

        static float Now => Time.unscaledTime;
        /// <summary>
        /// Only the start time is kept, so changing pitch during playback rescales the whole time
        /// already played; in Unity a pitch change only affects playback from that moment on.
        /// </summary>
        float Elapsed => (Now - m_Start) * Mathf.Abs(pitch);
        bool Active => enabled && gameObject.activeInHierarchy;

        public bool isPlaying => Active && ((!ReferenceEquals(m_Playing, null) && (loop || Elapsed < m_Playing.length)) || Now < m_OneShotEnd);

        // Playback position in seconds within the clip being played.
        public float time
        {
            get
            {
                if (ReferenceEquals(m_Playing, null)) return 0f;
                float len = m_Playing.length;
                return len <= 0f ? 0f : loop ? Elapsed % len : Mathf.Min(Elapsed, len);
            }
        }

        public void Play()
        {
            if (!Active) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (ReferenceEquals(clip, null)) return;
            m_Playing = clip;
            m_Start = Now;
        }

        public void Stop() { m_Playing = null; m_OneShotEnd = float.NegativeInfinity; }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (ReferenceEquals(clip, null)) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!Active) return;
            m_OneShotEnd = Mathf.Max(m_OneShotEnd, Now + clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-6f));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        // Like Unity: a temporary "One shot audio" object plays the clip and is destroyed after its length.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }

    public partial class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get => s_Volume; set => s_Volume = Mathf.Clamp01(value); }
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Video
{
    public partial class VideoPlayer : Behaviour
    {
        bool m_Playing;
        public string url { get; set; }
        public bool isPlaying => m_Playing && enabled && gameObject.activeInHierarchy;
        /// <summary>
        /// Playing here needs a non-empty url, and no clip source is modeled, whereas Unity's
        /// VideoPlayer can also play an assigned VideoClip.
        /// </summary>
        public void Play() { if (enabled && gameObject.activeInHierarchy && !string.IsNullOrEmpty(url)) m_Playing = true; }
    }
}
