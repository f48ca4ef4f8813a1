// Stand-in for the Unity engine's UI: the state both dropdowns share (options, chosen value, its event); the stand-in's own base of Dropdown and TMP_Dropdown. No list is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class DropdownCore : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            options.ForEach(text => m_Options.Add(new OptionData(text)));
            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            options.ForEach(image => m_Options.Add(new OptionData(image)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text (empty when there is none) on the caption.</summary>
        public void RefreshShownValue()
        {
            // Only the caption text is set here; Unity also shows the chosen option's image on a
            // caption image.
            OptionData chosen = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            ShowCaption(chosen?.text ?? "");
        }

        protected abstract void ShowCaption(string text);

        /// <summary>The value is kept to the options' indexes.</summary>
        private void Set(int input, bool sendCallback)
        {
            // With no options this clamps to 0, whereas Unity leaves the value unchanged when the
            // list is empty.
            int newValue = Mathf.Clamp(input, 0, Mathf.Max(0, m_Options.Count - 1));
            if (m_Value == newValue)
            {
                return;
            }

            m_Value = newValue;
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
