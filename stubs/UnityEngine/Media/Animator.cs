// Stand-in for the Unity engine: Animator with its parameters, layer weights and a current state whose
// time runs with simulated Time. No controller graph is evaluated: states change only through Play, and a
// state has no clip data, so it lasts one second.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        internal const float StateLength = 1f;

        private readonly Dictionary<int, object> m_Parameters = new Dictionary<int, object>();
        private readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        private float m_Speed = 1f;
        private string m_StateName = "";
        private float m_StateNormalizedAtStart;
        private float m_StateStartedAt = Time.time;
        private AnimationClip m_StateClip;

        public float speed
        {
            get => m_Speed;
            set
            {
                // The state keeps the time it reached at the old speed.
                float now = NormalizedTime();
                m_Speed = value;
                Enter(m_StateName, now);
            }
        }

        // A stable hash of a name, used for states and parameters alike.
        public static int StringToHash(string name)
        {
            uint h = 2166136261u;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619u; }
            return (int)h;
        }

        private float NormalizedTime() => m_StateNormalizedAtStart + (Time.time - m_StateStartedAt) * m_Speed / StateLength;

        private void Enter(string stateName, float normalizedTime)
        {
            if (stateName != m_StateName || m_StateClip == null) m_StateClip = new AnimationClip { name = stateName, length = StateLength };
            m_StateName = stateName;
            m_StateNormalizedAtStart = normalizedTime;
            m_StateStartedAt = Time.time;
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        // A normalizedTime of negative infinity keeps the time when the state is already current, else starts at 0.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            stateName ??= "";
            if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = stateName == m_StateName ? NormalizedTime() : 0f;
            Enter(stateName, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo(m_StateName, NormalizedTime(), StateLength);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (m_StateClip == null) Enter(m_StateName, NormalizedTime());
            return new[] { new AnimatorClipInfo(m_StateClip) };
        }

        private T Get<T>(int id) => m_Parameters.TryGetValue(id, out object v) && v is T t ? t : default;

        public void SetBool(string name, bool value) => m_Parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_Parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);

        public void SetFloat(string name, float value) => m_Parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Parameters[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        // A trigger stays set until reset: no transition consumes it here.
        public void SetTrigger(string name) => m_Parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_Parameters[id] = true;
        public void ResetTrigger(string name) => m_Parameters[StringToHash(name)] = false;
        public void ResetTrigger(int id) => m_Parameters[id] = false;

        public void SetLayerWeight(int layerIndex, float weight) => m_LayerWeights[layerIndex] = weight;
    }

    public struct AnimatorStateInfo
    {
        private readonly int m_ShortNameHash;
        private readonly int m_FullPathHash;

        internal AnimatorStateInfo(string stateName, float normalizedTime, float length)
        {
            m_ShortNameHash = Animator.StringToHash(stateName);
            m_FullPathHash = Animator.StringToHash("Base Layer." + stateName);
            this.normalizedTime = normalizedTime;
            this.length = length;
        }

        public float normalizedTime { get; }
        public float length { get; }

        // Matches the state's short name or its full path ("Base Layer.Name").
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_ShortNameHash || hash == m_FullPathHash;
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip)
        {
            this.clip = clip;
        }

        public AnimationClip clip { get; }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}
