// Stand-in for the Unity engine's UI: Slider, a value kept between minValue and maxValue that fires onValueChanged when it changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private RectTransform m_HandleRect;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        /// <summary>
        /// Only stored: Unity moves the handle's anchors to follow the value, which this stub never
        /// does.
        /// </summary>
        public RectTransform handleRect { get => m_HandleRect; set => m_HandleRect = value; }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                m_WholeNumbers = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }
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
