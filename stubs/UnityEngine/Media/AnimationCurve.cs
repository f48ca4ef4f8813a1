// Stand-in for the Unity engine: AnimationCurve, the keys it keeps (not evaluated), and Keyframe.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keyframe holds only time and value, with no tangents. So Linear sets no slope, unlike
    /// Unity's Linear, which sets tangents.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_Keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Keys.Clone();
            set => m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToArray();
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
