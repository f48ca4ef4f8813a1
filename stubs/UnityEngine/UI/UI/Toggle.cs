// Stand-in for the Unity engine's UI: Toggle, an on/off control that fires onValueChanged when its value changes and keeps to its ToggleGroup.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        /// <summary>
        /// In an active group, switching on turns the others off, and the last toggle on stays on
        /// unless the group allows switching off.
        /// </summary>
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }

            bool inGroup = m_Group != null && m_Group.isActiveAndEnabled && IsActive();
            if (inGroup && !value && !m_Group.allowSwitchOff && !m_Group.AnyOtherToggleOn(this))
            {
                // Unity instead forces the toggle back on and still fires onValueChanged with
                // true; here nothing changes and no event fires.
                return;
            }

            // Unity also shows or hides the toggle's checkmark graphic; this stub has none.
            m_IsOn = value;
            if (inGroup && value)
            {
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }
    }
}
