// Stand-in for the Unity engine's UI: Scrollbar, a value from 0 to 1 and a handle size, firing onValueChanged when the value changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>
        /// Unity's Scrollbar also rounds the value to numberOfSteps; this stub has no steps.
        /// </summary>
        public float value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp01(input);
            if (m_Value == newValue)
            {
                return;
            }

            m_Value = newValue;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }
}
