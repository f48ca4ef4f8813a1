// Stand-in for the Unity engine: AudioSource and AudioListener. Nothing is heard; a source keeps its settings
// and its playhead runs in simulated (unscaled) time: it plays until Stop or, unless looping, to the clip's end.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_Offset;      // playhead when (re)started or paused
        private float m_StartedAt;   // unscaled time of the (re)start
        private float m_PendingTime; // playhead set while stopped, used by the next Play
        private float m_OneShotEnd;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool bypassEffects { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        private static float Now => Time.unscaledTime;

        // The playhead now, and whether the clip has run to its end (never when looping).
        private float Playhead(out bool finished)
        {
            finished = false;
            if (!m_Playing) return m_PendingTime;
            if (m_Paused) return m_Offset;
            float length = clip != null ? clip.length : 0f;
            float position = m_Offset + (Now - m_StartedAt) * System.Math.Abs(pitch);
            if (length <= 0f) { finished = true; return 0f; }
            if (loop) return position % length;
            if (position >= length) { finished = true; return 0f; }
            return position;
        }

        public bool isPlaying
        {
            get
            {
                Playhead(out bool finished);
                return (m_Playing && !m_Paused && !finished) || Now < m_OneShotEnd;
            }
        }

        public float time
        {
            get => Playhead(out _);
            set
            {
                if (!m_Playing) { m_PendingTime = value; return; }
                m_Offset = value;
                m_StartedAt = Now;
            }
        }

        public int timeSamples
        {
            get => clip != null ? (int)(time * clip.frequency) : 0;
            set { if (clip != null) time = (float)value / clip.frequency; }
        }

        public void Play()
        {
            if (clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_Offset = m_PendingTime;
            m_PendingTime = 0f;
            m_StartedAt = Now;
        }

        /// <summary>
        /// The delay is ignored here, so playback starts at once. In Unity this deprecated overload
        /// holds back the start by that many samples at a 44.1 kHz rate.
        /// </summary>
        public void Play(ulong delay) => Play();

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_PendingTime = 0f;
            m_OneShotEnd = 0f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Offset = Playhead(out bool finished);
            if (finished) { Stop(); return; }
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_StartedAt = Now;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float end = Now + clip.length / System.Math.Max(0.01f, System.Math.Abs(pitch));
            if (end > m_OneShotEnd) m_OneShotEnd = end;
        }
    }

    public sealed class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        public static float volume
        {
            get => s_Volume;
            set => s_Volume = Mathf.Clamp01(value);
        }

        public static bool pause { get; set; }
    }
}
