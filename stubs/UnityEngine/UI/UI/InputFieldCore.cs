// Stand-in for the Unity engine's UI: the state both text input fields share (text, limit, content type, focus, selection, their events); the stand-in's own base of InputField and TMP_InputField.
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class InputFieldCore : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool focused;
        private bool activateNextUpdate;
        protected int stringAnchor;
        protected int stringFocus;

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public bool isFocused => focused;

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        /// <summary>Zero means no limit; a longer text is cut at the limit.</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Mathf.Max(0, value);
                SetText(m_Text, true);
            }
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                SetText(m_Text, true);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        /// <summary>Focus comes at the next LateUpdate, which selects the whole text, as the engine does.</summary>
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                activateNextUpdate = true;
            }
        }

        /// <summary>Ends editing: the selection collapses and onEndEdit gets the text.</summary>
        public void DeactivateInputField()
        {
            activateNextUpdate = false;
            if (!focused)
            {
                return;
            }

            focused = false;
            stringAnchor = stringFocus;
            UpdateLabel();
            m_OnEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift)
        {
            stringFocus = m_Text.Length;
            if (!shift) stringAnchor = stringFocus;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        /// <summary>Submitting an idle field starts editing it; submitting while editing ends the edit.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (focused)
            {
                OnSubmitText(m_Text);
                DeactivateInputField();
            }
            else
            {
                ActivateInputField();
            }
        }

        protected virtual void OnSubmitText(string submitted)
        {
        }

        protected virtual void LateUpdate()
        {
            if (!activateNextUpdate)
            {
                return;
            }

            activateNextUpdate = false;
            focused = true;
            stringAnchor = 0;
            stringFocus = m_Text.Length;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Shows the text on the field's text component.</summary>
        protected abstract void UpdateLabel();

        private void SetText(string value, bool sendCallback)
        {
            string newText = Validate(value ?? "");
            if (m_CharacterLimit > 0 && newText.Length > m_CharacterLimit)
            {
                newText = newText.Substring(0, m_CharacterLimit);
            }
            if (m_Text == newText)
            {
                return;
            }

            m_Text = newText;
            stringAnchor = Mathf.Min(stringAnchor, m_Text.Length);
            stringFocus = Mathf.Min(stringFocus, m_Text.Length);
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Number fields keep only the characters a number of their kind may hold.</summary>
        private string Validate(string value)
        {
            // Only the two number types filter here. Unity's InputField also filters Alphanumeric,
            // Name, EmailAddress and Pin fields through its character validation, and it sets
            // keyboard and line type from the content type; in this stub every other type keeps
            // the text as given.
            if (m_ContentType != ContentType.IntegerNumber && m_ContentType != ContentType.DecimalNumber)
            {
                return value;
            }

            var result = new StringBuilder();
            foreach (char ch in value)
            {
                bool accept = char.IsDigit(ch)
                    || (ch == '-' && result.Length == 0)
                    || (ch == '.' && m_ContentType == ContentType.DecimalNumber && result.ToString().IndexOf('.') < 0);
                if (accept)
                {
                    result.Append(ch);
                }
            }
            return result.ToString();
        }
    }
}
