// Stand-in for the Unity engine: AudioMixer and AudioMixerGroup. Every parameter name counts as exposed:
// SetFloat keeps the value, GetFloat reads it back (0 dB before it is set).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public AudioMixer()
        {
            name = "";
        }

        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name)) return false;
            m_Values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            if (string.IsNullOrEmpty(name)) { value = 0f; return false; }
            m_Values.TryGetValue(name, out value);
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
