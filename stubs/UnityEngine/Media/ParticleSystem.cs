// Stand-in for the Unity engine: ParticleSystem with the main and size-over-lifetime modules it keeps.
// No particle is simulated: the system emits (in simulated Time) from Play until Stop or, unless looping,
// for its duration, and stays alive for one start lifetime after.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this()
            {
                this.constant = constant;
                curveMultiplier = 1f;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public float constant { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // The modules are views on the system: setting a property through a copy changes the system.
        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public float simulationSpeed { get => m_System.m_SimulationSpeed; set => m_System.m_SimulationSpeed = value; }
            public MinMaxGradient startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public MinMaxCurve startSize { get => m_System.m_StartSize; set => m_System.m_StartSize = value; }
            public float startSizeMultiplier { get => m_System.m_StartSize.constant; set => m_System.m_StartSize.constant = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public float startLifetimeMultiplier { get => m_System.m_StartLifetime.constant; set => m_System.m_StartLifetime.constant = value; }
            public MinMaxCurve startDelay { get => m_System.m_StartDelay; set => m_System.m_StartDelay = value; }
            public float startDelayMultiplier { get => m_System.m_StartDelay.constant; set => m_System.m_StartDelay.constant = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal SizeOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_SizeOverLifetimeEnabled; set => m_System.m_SizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { get => m_System.m_SizeOverLifetime; set => m_System.m_SizeOverLifetime = value; }
            public float sizeMultiplier { get => m_System.m_SizeOverLifetime.curveMultiplier; set => m_System.m_SizeOverLifetime.curveMultiplier = value; }
        }

        private float m_Duration = 5f;
        private bool m_Loop = true;
        private bool m_PlayOnAwake = true;
        private float m_SimulationSpeed = 1f;
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        private MinMaxCurve m_StartSize = 1f;
        private MinMaxCurve m_StartLifetime = 5f;
        private MinMaxCurve m_StartDelay = 0f;
        private bool m_SizeOverLifetimeEnabled;
        private MinMaxCurve m_SizeOverLifetime = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 1f));

        private bool m_Playing;
        private bool m_Paused;
        private float m_Elapsed;     // simulated seconds of emission before the (re)start
        private float m_StartedAt;
        private float m_StoppedEmittingAt = float.NegativeInfinity;

        public ParticleSystem()
        {
            // As in the engine, a system that plays on awake is playing from its creation.
            if (m_PlayOnAwake) Play(false);
        }

        public MainModule main => new MainModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);

        [Obsolete("startColor property is deprecated. Use main.startColor instead.")]
        public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }
        [Obsolete("startSize property is deprecated. Use main.startSize instead.")]
        public float startSize { get => m_StartSize.constant; set => m_StartSize = value; }

        private float Elapsed => m_Playing && !m_Paused ? m_Elapsed + (Time.time - m_StartedAt) * m_SimulationSpeed : m_Elapsed;

        private bool EmittingNow()
        {
            if (!m_Playing || m_Paused) return false;
            if (m_Loop) return true;
            float end = m_StartDelay.constant + m_Duration;
            if (Elapsed < end) return true;
            if (float.IsNegativeInfinity(m_StoppedEmittingAt))
                m_StoppedEmittingAt = Time.time - (Elapsed - end) / Math.Max(0.0001f, m_SimulationSpeed);
            return false;
        }

        public bool isEmitting => EmittingNow();
        public bool isPlaying => EmittingNow() || (m_Playing && !m_Paused && IsAlive());
        public bool isPaused => m_Paused;
        public bool isStopped => !m_Playing && !IsAlive();

        public float time
        {
            get
            {
                float t = Elapsed;
                return m_Loop && m_Duration > 0f ? t % m_Duration : Math.Min(t, m_Duration);
            }
            set
            {
                m_Elapsed = value;
                m_StartedAt = Time.time;
            }
        }

        // Alive while emitting or while particles emitted last still live (one start lifetime).
        public bool IsAlive() => IsAlive(true);

        public bool IsAlive(bool withChildren)
        {
            if (EmittingNow()) return true;
            return Time.time < m_StoppedEmittingAt + m_StartLifetime.constant / Math.Max(0.0001f, m_SimulationSpeed);
        }

        public void Play() => Play(true);

        /// <summary>
        /// withChildren is ignored here, and only this system plays. In Unity the flag also applies
        /// the call to every child particle system under this one's transform, and the same holds
        /// for the withChildren argument of Pause, Stop, Clear and IsAlive.
        /// </summary>
        public void Play(bool withChildren)
        {
            if (m_Paused) { m_Paused = false; m_StartedAt = Time.time; return; }
            if (EmittingNow()) return;
            m_Playing = true;
            m_Elapsed = 0f;
            m_StartedAt = Time.time;
            m_StoppedEmittingAt = float.NegativeInfinity;
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            if (!m_Playing || m_Paused) return;
            m_Elapsed = Elapsed;
            m_Paused = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            bool wasEmitting = EmittingNow();
            m_Playing = false;
            m_Paused = false;
            m_Elapsed = 0f;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_StoppedEmittingAt = float.NegativeInfinity;
            else if (wasEmitting) m_StoppedEmittingAt = Time.time;
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            if (!EmittingNow()) m_StoppedEmittingAt = float.NegativeInfinity;
        }

    }
}
