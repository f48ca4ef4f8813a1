/*
 * Wraps a TextMeshPro input field and its placeholder, giving access to text, caret, selection and
 * alignment. It also supports a pupil mode, in which the placeholder mirrors every edit of the
 * field and a callback is told each new placeholder text. The caret rectangle is looked up in
 * Start, so ResetCaretRect works only after Start has run.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CL.Blocks.CustomTable
{
    public class InputFieldHolder : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private TMP_Text placeholder;
        /// <summary>
        /// A no-op default lets SetPlaceholderText run before any callback has been set.
        /// </summary>
        private Action<string> onPlaceholderValueChanged = (a) => { };

        /// <summary>
        /// Grey at about half opacity, used for text in pupil mode; the normal color below is
        /// near-opaque black.
        /// </summary>
        private readonly Color32 placeholderTextColor = new Color32(50, 50, 50, 128);
        private readonly Color32 normalTextColor = new Color32(0, 0, 0, 225);

        // Ставим по дефолту в нормальное положение, если были сдвинуты через точку текста
        private RectTransform caretRect;

        private void Start()
        {
            // Looks for a child named "Caret" under the text viewport. If there is none, Find
            // returns null and GetComponent throws.
            caretRect = GetTextViewport().Find("Caret").GetComponent<RectTransform>();
        }

        public void SubscribeOnTextSelection(UnityAction<string, int, int> action)
        {
            inputField.onTextSelection.AddListener(action);
        }

        public void SubscribeOnValueChanged(UnityAction<string> action)
        {
            inputField.onValueChanged.AddListener(action);
        }

        public void UnsubscribeOnValueChanged(UnityAction<string> action)
        {
            inputField.onValueChanged.RemoveListener(action);
        }

        public int GetCaretPosition()
        {
            return inputField.caretPosition;
        }

        public int GetTextLength()
        {
            // Counts raw characters, rich-text tags included.
            return inputField.text.Length;
        }

        public string GetText()
        {
            return inputField.text;
        }

        public string GetPlaceholderText()
        {
            return placeholder.text;
        }

        public bool IsPlaceHolderEmpty()
        {
            return string.IsNullOrEmpty(placeholder.text);
        }

        private string GetPlainText()
        {
            // The non-greedy pattern removes each span in angle brackets: "<b>ab</b>c" becomes
            // "abc", and so does any non-tag text such as "a<x>b", which becomes "ab".
            return Regex.Replace(inputField.text, "<.*?>", "");
        }

        public bool IsPlainTextEmpty()
        {
            return string.IsNullOrEmpty(GetPlainText());
        }

        public int GetPlainTextLength()
        {
            // Differs from GetTextLength by the tag characters: "<b>ab</b>" gives 2 here and 9
            // there.
            return GetPlainText().Length;
        }

        public bool IsInputFieldEmpty()
        {
            return string.IsNullOrEmpty(inputField.text);
        }

        public bool IsFocused()
        {
            return inputField.isFocused;
        }

        public VerticalAlignmentOptions GetVerticalAlignment()
        {
            return inputField.textComponent.verticalAlignment;
        }

        public HorizontalAlignmentOptions GetHorizontalAlignment()
        {
            return inputField.textComponent.horizontalAlignment;
        }

        public RectTransform GetTextRect()
        {
            return inputField.textComponent.rectTransform;
        }

        public float GetTextPreferredHeight()
        {
            return inputField.textComponent.preferredHeight;
        }

        public RectTransform GetTextViewport()
        {
            return inputField.textViewport;
        }

        public int GetSelectionAnchorPosition()
        {
            return inputField.selectionAnchorPosition;
        }

        public int GetSelectionFocusPosition()
        {
            return inputField.selectionFocusPosition;
        }

        /// <summary>
        /// Возвращает позицию начала выделенной строки.
        /// </summary>
        public int GetSelectionStringAnchorPosition()
        {
            return inputField.selectionStringAnchorPosition;
        }

        /// <summary>
        /// Возвращает конец выделенной строки.
        /// </summary>
        public int GetSelectionStringFocusPosition()
        {
            return inputField.selectionStringFocusPosition;
        }

        public string GetSubstring(int startPosition, int endPosition)
        {
            return inputField.text.Substring(startPosition, endPosition);
        }

        public string GetSubstring(int startPosition)
        {
            return inputField.text.Substring(startPosition);
        }

        public void SetCaretPosition(int position)
        {
            inputField.caretPosition = position;
        }

        public void SetText(string text)
        {
            // Assigning text raises onValueChanged, unlike SetTextWithoutNotify.
            inputField.text = text;
        }

        public void SetTextWithoutNotify(string text)
        {
            inputField.SetTextWithoutNotify(text);
        }

        public void SetPlaceholderText(string text)
        {
            placeholder.text = text;

            // Fires on every set, including the empty string, and passes the text as stored in the
            // placeholder.
            onPlaceholderValueChanged(placeholder.text);
        }

        public void SetOnPlaceholderValueChangedCallback(Action<string> onPlaceholderValueChanged)
        {
            // Replaces the previous callback rather than adding to it; passing null makes later
            // SetPlaceholderText calls throw.
            this.onPlaceholderValueChanged = onPlaceholderValueChanged;
        }

        public void SetSelectionAnchorPosition(int position)
        {
            inputField.selectionAnchorPosition = position;
        }

        public void SetSelectionFocusPosition(int position)
        {
            inputField.selectionFocusPosition = position;
        }

        /// <summary>
        /// Установка начала выделенной строки.
        /// </summary>
        public void SetSelectionStringAnchorPosition(int position)
        {
            inputField.selectionStringAnchorPosition = position;
        }

        /// <summary>
        /// Установка конца выделенной строки.
        /// </summary>
        public void SetSelectionStringFocusPosition(int position)
        {
            inputField.selectionStringFocusPosition = position;
        }

        public void Insert(int startPosition, string text)
        {
            // The insert position is in raw text, so tag characters count toward it.
            inputField.text = inputField.text.Insert(startPosition, text);
        }

        public void UpdateInteractableState(bool isInteractable)
        {
            inputField.interactable = isInteractable;
        }

        public void SetVerticalAlignment(VerticalAlignmentOptions alignment)
        {
            inputField.textComponent.verticalAlignment = alignment;
        }

        public void SetHorizontalAlignment(HorizontalAlignmentOptions alignment)
        {
            inputField.textComponent.horizontalAlignment = alignment;
        }

        /// <summary>
        /// When true, the placeholder first takes the current text and then follows every edit
        /// through the onValueChanged listener. When false, the placeholder is emptied and that
        /// listener is removed.
        /// </summary>
        public void ConfigurePlaceholder(bool pupilEditing)
        {
            if (pupilEditing)
            {
                SetPlaceholderText(inputField.text);
                SubscribeOnValueChanged(SetPlaceholderText);
            }
            else
            {
                SetPlaceholderText("");
                UnsubscribeOnValueChanged(SetPlaceholderText);
            }
        }

        public void SetInputTextParameters(bool pupilEditing)
        {
            if (pupilEditing)
            {
                // Pupil-mode text is drawn in the grey placeholder color and in italics.
                inputField.textComponent.color = placeholderTextColor;
                inputField.textComponent.fontStyle = FontStyles.Italic;
            }
            else
            {
                inputField.textComponent.color = normalTextColor;
                inputField.textComponent.fontStyle = FontStyles.Normal;
            }
        }

        /// <summary>
        /// The placeholder text is copied into the field without notify, so the copy does not fire
        /// SetPlaceholderText or its callback. Only edits made after the subscription update the
        /// placeholder.
        /// </summary>
        public void PrepareToPupilMode()
        {
            SetInputTextParameters(true);

            SetTextWithoutNotify(GetPlaceholderText());
            SubscribeOnValueChanged(SetPlaceholderText);
        }

        public void Select()
        {
            inputField.Select();
        }

        public void ActivateInputField()
        {
            inputField.ActivateInputField();
        }

        /// <summary>
        /// Перемещает курсор в конец текста, если нажали на область эдитора, больше не относящиюся к тексту.
        /// </summary>
        public void OnClick()
        {
            // With no selection and the caret at the end of the plain text, the string position is
            // moved to the end of the raw text. For "<b>ab</b>" a caret at 2 gives a string
            // position of 9, past the closing tag.
            if (!IsFocused())
                return;

            // Если не выбран текст и каретка в конце.
            if (GetSelectionStringAnchorPosition() == GetSelectionStringFocusPosition() &&
                inputField.caretPosition == GetPlainTextLength())
            {
                // Перемещаем, что бы работала attachMode
                inputField.stringPosition = GetTextLength();
            }
        }

        /// <summary>
        /// Переставляет эдитор под текст в начале/конце отрывка/комментария, при наборе текста, через клавишу.
        /// </summary>
        public void ResetCaretRect()
        {
            // Zeroes only the vertical offsets and keeps the horizontal ones: offsetMin (5, 12)
            // becomes (5, 0).
            caretRect.offsetMin = new Vector2(caretRect.offsetMin.x, 0f);
            caretRect.offsetMax = new Vector2(caretRect.offsetMax.x, 0f);
        }
    }
}
