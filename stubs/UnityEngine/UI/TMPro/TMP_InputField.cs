// Stand-in for TextMeshPro: TMP_InputField, an editable text shown on a TMP_Text; caret positions count shown characters, string positions count the raw text.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : InputFieldCore
    {
        public class SelectionEvent : UnityEvent<string>
        {
        }

        public class TextSelectionEvent : UnityEvent<string, int, int>
        {
        }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        /// <summary>
        /// Only stored here; TextMeshPro clips and scrolls the text inside this viewport.
        /// </summary>
        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        /// <summary>
        /// Nothing in this class invokes it; TextMeshPro raises it when text is selected.
        /// </summary>
        [SerializeField] private TextSelectionEvent m_OnTextSelection = new TextSelectionEvent();

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public TextSelectionEvent onTextSelection { get => m_OnTextSelection; set => m_OnTextSelection = value; }

        public int stringPosition
        {
            get => stringFocus;
            set => stringAnchor = stringFocus = ClampString(value);
        }

        public int selectionStringAnchorPosition { get => stringAnchor; set => stringAnchor = ClampString(value); }
        public int selectionStringFocusPosition { get => stringFocus; set => stringFocus = ClampString(value); }

        public int caretPosition
        {
            get => ToCaret(stringFocus);
            set => stringAnchor = stringFocus = ToStringPosition(value);
        }

        public int selectionAnchorPosition { get => ToCaret(stringAnchor); set => stringAnchor = ToStringPosition(value); }
        public int selectionFocusPosition { get => ToCaret(stringFocus); set => stringFocus = ToStringPosition(value); }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(text);
        }

        protected override void OnSubmitText(string submitted)
        {
            m_OnSubmit.Invoke(submitted);
        }

        protected override void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(text);
            }
        }

        private bool RichText => m_TextComponent == null || m_TextComponent.richText;

        private int ClampString(int position) => Mathf.Clamp(position, 0, text.Length);

        /// <summary>Shown characters before the string position: a rich text tag counts for none.</summary>
        private int ToCaret(int position)
        {
            int caret = 0;
            for (int i = 0; i < position && i < text.Length; i++)
            {
                int tagEnd = TagEnd(i);
                if (tagEnd >= 0)
                {
                    i = tagEnd;
                    continue;
                }
                caret++;
            }
            return caret;
        }

        /// <summary>The first string position after the given number of shown characters.</summary>
        private int ToStringPosition(int caret)
        {
            int position = 0;
            for (int shown = 0; position < text.Length && shown < caret; position++)
            {
                int tagEnd = TagEnd(position);
                if (tagEnd >= 0)
                {
                    position = tagEnd;
                    continue;
                }
                shown++;
            }
            return Mathf.Min(position, text.Length);
        }

        /// <summary>Where the rich text tag opening at the index closes, or -1 when none opens there.</summary>
        private int TagEnd(int index)
        {
            // Any span from '<' to the next '>' counts as a tag here, while TextMeshPro hides only
            // the tags it recognises.
            return RichText && text[index] == '<' ? text.IndexOf('>', index) : -1;
        }
    }
}
