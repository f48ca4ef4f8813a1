// Stand-in for the Unity engine's UI: ToggleGroup, which keeps at most one of its toggles on.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        private readonly List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!toggles.Contains(toggle))
            {
                toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            toggles.Remove(toggle);
        }

        /// <summary>Turns every other registered toggle off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // Unity throws an ArgumentException when the toggle is not registered with the group;
            // this stub does not check.
            foreach (Toggle other in toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn()
        {
            return toggles.Any(t => t.isOn);
        }

        internal bool AnyOtherToggleOn(Toggle toggle)
        {
            return toggles.Any(t => t != toggle && t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return toggles.Where(t => t.isOn);
        }

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (Toggle toggle in toggles.ToArray())
            {
                if (sendCallback) toggle.isOn = false;
                else toggle.SetIsOnWithoutNotify(false);
            }
            m_AllowSwitchOff = oldAllowSwitchOff;
        }
    }
}
