/*
 * Turns button, dropdown and color-picker input into rich-text tag edits on the raw string held by
 * an InputFieldHolder, and shows the formatting under the current selection on those controls.
 * Every operation re-parses the whole string with DecomposeString into an ordered list of tag and
 * text parts. Each text part carries a snapshot of the bold, italic, underline, size, color and
 * link state in force where it starts. PrepareTextParts maps the stored selection onto part
 * indices, splitting text parts so the selection begins and ends on part borders. The tag setters
 * then insert or remove tag parts, writing each change into the input field at once and shifting
 * the positions of every later part, so the list and the string stay aligned through a multi-step
 * edit. Selection state lives in one SelectionParams instance shared by the selection callbacks
 * and the editing methods, and Init must run before Start because Start subscribes through the
 * holder that Init stores.
 */
using Assets.Scripts.CL;
using CL;
using CL.Blocks;
using CL.Blocks.CustomTable;
using CL.Blocks.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;


namespace Assets.Scripts.CL
{
    /// <summary>
    /// Unity component whose public methods are the entry points for the toolbar controls and the
    /// input field; the nested types model the parsed string and one tag edit.
    /// </summary>
    public class TextEditor : MonoBehaviour
    {
        /// <summary>
        /// Dropdown filled from sizeOptions, so its indices match sizeOptions indices; index 0 is
        /// the blank entry standing for no single size, and OnSizeChanged ignores it.
        /// </summary>
        [SerializeField]
        private TMP_Dropdown sizeDropdown = default;
        /// <summary>
        /// Buttons whose pressed state SettingAttributeButtons sets to show whether every selected
        /// text part is bold, italic or underlined.
        /// </summary>
        [SerializeField]
        private TextEditorFunctionButton boldButton = default;
        [SerializeField]
        private TextEditorFunctionButton italicButton = default;
        [SerializeField]
        private TextEditorFunctionButton underlinedButton = default;
        /// <summary>
        /// Initialised in Start with OnColorChosen as its callback, so a picked color is written as
        /// a color tag.
        /// </summary>
        [SerializeField]
        private ColorPickerPanel colorPickerPanel = default;

        /// <summary>
        /// Location string attached to every analytics event sent through SendEvent.
        /// </summary>
        private const string EVENT_LOCATION = "TextEditor";

        private InputFieldHolder inputFieldHolder = default;
        /// <summary>
        /// Supplied by Init and invoked after RemoveAllTags wipes a string that held only markup.
        /// </summary>
        private Action ClearLinksAction;
        /// <summary>
        /// Plain-text length saved after each value change; OnValueChanged compares against it to
        /// notice the switch from empty to non-empty text.
        /// </summary>
        private int previousPlainTextLength;

        /// <summary>
        /// Single shared selection state: SelectText and OnClick write it, FindTextBorders adjusts
        /// it, and the tag setters clear its raw indices after each edit.
        /// </summary>
        private SelectionParams selection = new SelectionParams();

        /// <summary>
        /// Short prefixes used to recognise tags while parsing; the opening ones stop before any
        /// argument so tags such as "&lt;size=18&gt;" still match. Matching is by prefix only, so
        /// any text starting with one of these is taken as that tag. The link opening prefix
        /// matches the mark tag that LINK_OPEN_PART begins with, and the link closing prefix
        /// matches the link close that LINK_CLOSE begins with.
        /// </summary>
        private const string BOLD_OPEN_SEARCH = "<b";
        private const string BOLD_CLOSE_SEARCH = "</b";
        private const string ITALIC_OPEN_SEARCH = "<i";
        private const string ITALIC_CLOSE_SEARCH = "</i";
        private const string UNDERLINE_OPEN_SEARCH = "<u";
        private const string UNDERLINE_CLOSE_SEARCH = "</u";
        private const string SIZE_OPEN_SEARCH = "<s";
        private const string SIZE_CLOSE_SEARCH = "</s";
        private const string COLOR_OPEN_SEARCH = "<c";
        private const string COLOR_CLOSE_SEARCH = "</c";
        private const string LINK_OPEN_SEARCH = "<m";
        private const string LINK_CLOSE_SEARCH = "</l";

        /// <summary>
        /// Full tag strings written into the text; for the fixed tags their lengths are also the
        /// lengths recorded for a parsed tag.
        /// </summary>
        private const string BOLD_OPEN = "<b>";
        private const string BOLD_CLOSE = "</b>";
        private const string ITALIC_OPEN = "<i>";
        private const string ITALIC_CLOSE = "</i>";
        private const string UNDERLINE_OPEN = "<u>";
        private const string UNDERLINE_CLOSE = "</u>";
        private const string SIZE_OPEN_PART = "<size=";
        private const string SIZE_CLOSE = "</size>";
        private const string COLOR_OPEN_PART = "<color=";
        private const string COLOR_CLOSE = "</color>";
        /// <summary>
        /// A link is written as a mark tag followed by a link tag, and LINK_CLOSE closes both, so
        /// each link parses as a single opening part and a single closing part.
        /// </summary>
        private const string LINK_OPEN_PART = "<mark=#EFBA6C55><link=\"";
        private const string LINK_CLOSE = "</link></mark>";
        private const char OPENING_BRACKET = '<';
        private const char CLOSING_BRACKET = '>';
        /// <summary>
        /// Ends the quoted link argument; the parser searches for it to find where a link opening
        /// part ends.
        /// </summary>
        private const string CLOSING_BRACKET_FOR_STRING_ARG = "\">";
        /// <summary>
        /// Fully transparent black used as the no-color marker in TextParams; a color close tag
        /// resets the state to it.
        /// </summary>
        private static Color32 unsetColor = new Color32(0, 0, 0, 0);

        /// <summary>
        /// Sizes below this count as unset; TextParams uses -1 for no size.
        /// </summary>
        private const int MINIMAL_TEXT_SIZE = 8;
        /// <summary>
        /// Offsets where each argument begins: 6 is the length of "&lt;size=", 7 of "&lt;color=",
        /// and 23 of the whole LINK_OPEN_PART, 16 characters of mark tag plus 7 for the start of
        /// the link tag.
        /// </summary>
        private const int ARG_POS_IN_SIZE = 6;
        private const int ARG_POS_IN_COLOR = 7;
        private const int ARG_POS_IN_LINK = 23;

        /// <summary>
        /// Size assumed for text with no size tag; AnalyzeSeveralTextParts treats a size tag of
        /// this value the same as no tag.
        /// </summary>
        private const int DEFAULT_FONT_SIZE = 30;
        /// <summary>
        /// Dropdown entries in ascending order; index 0 is blank and stands for mixed or unknown
        /// size, which is why the size loops below start at index 1 before calling int.Parse.
        /// </summary>
        private List<string> sizeOptions = new List<string>()
        {
            "",
            "10",
            "14",
            "18",
            "22",
            "26",
            "30",
            "36",
            "42",
            "48",
            "60",
            "72"
        };
        /// <summary>
        /// Size last shown on the controls, or -1 when the selection mixes sizes or nothing was
        /// analysed; the increase and decrease buttons step from it.
        /// </summary>
        private int sizeOfChosenText = -1;

        /// <summary>
        /// OnAlignModeChanged casts the dropdown value straight to this enum, so 0 to 3 set
        /// horizontal alignment and 4 to 6 vertical.
        /// </summary>
        private enum AlignModes
        {
            Left,
            Center,
            Right,
            Justified,
            Top,
            Middle,
            Bottom
        }

        /// <summary>
        /// Must be called before Unity runs Start, which subscribes through the stored holder.
        /// Replaces whatever options the dropdown had with sizeOptions so dropdown indices and
        /// sizeOptions indices agree.
        /// </summary>
        public void Init(InputFieldHolder inputFieldHolder, Action clearLinksAction)
        {
            SetInputField(inputFieldHolder);
            ClearLinksAction = clearLinksAction;
            sizeDropdown.ClearOptions();
            sizeDropdown.AddOptions(sizeOptions);
        }

        private void SetInputField(InputFieldHolder inputFieldHolder)
        {
            this.inputFieldHolder = inputFieldHolder;
        }

        /// <summary>
        /// Reads the stored flag, which reflects the last selection callback rather than the live
        /// field.
        /// </summary>
        public bool SelectionNotEmpty()
        { return !selection.IsEmpty; }

        /// <summary>
        /// Hooks SelectText to the holder's selection events and records the starting plain-text
        /// length before any edit arrives.
        /// </summary>
        private void Start()
        {
            inputFieldHolder.SubscribeOnTextSelection(SelectText);
            SavePreviousPlainTextLength();
            colorPickerPanel.Init(OnColorChosen);
        }

        private void SavePreviousPlainTextLength()
        {
            previousPlainTextLength = inputFieldHolder.GetPlainTextLength();
        }

        /// <summary>
        /// Treats a click as a new selection from the raw-string anchor and focus; when they are
        /// equal this collapses to a caret.
        /// </summary>
        public void OnClick()
        {
            SelectText("", inputFieldHolder.GetSelectionStringAnchorPosition(), inputFieldHolder.GetSelectionStringFocusPosition());
            inputFieldHolder.OnClick();
        }

        /// <summary>
        /// Ignored while the field is unfocused, so positions reported after focus is lost do not
        /// overwrite the stored selection. Equal positions become a caret, otherwise SetSelection
        /// stores an inclusive range. Either way the controls are refreshed for what lies at the
        /// caret or across the range, without widening to the whole text.
        /// </summary>
        private void SelectText(string selection, int startPos, int endPos)
        {
            if (inputFieldHolder.IsFocused())
            {
                if (startPos == endPos)
                {
                    this.selection.SetEmptySelection(startPos);
                    TryDisplayTextAttributes(false);
                }
                else
                {
                    this.selection.SetSelection(startPos, endPos, inputFieldHolder);
                    TryDisplayTextAttributes(false);
                }
            }
        }

        /// <summary>
        /// Handles two transitions: typing into an empty field shows the attributes of the whole
        /// text, and emptying the plain text resets selection and controls. If the plain text is
        /// empty while the raw string still has characters, only tags remain, so the string is
        /// cleared and the link callback runs. The length is saved last so the next call compares
        /// against this state.
        /// </summary>
        public void OnValueChanged()
        {
            if (!inputFieldHolder.IsPlainTextEmpty() && previousPlainTextLength == 0)
            {
                TryDisplayTextAttributes(true);
            }

            if (inputFieldHolder.IsPlainTextEmpty())
            {
                SetSelectionEmpty();
                UnsetAllAttributeButtons();

                if (inputFieldHolder.GetTextLength() > 0)
                { RemoveAllTags(); }
            }
            SavePreviousPlainTextLength();
        }

        /// <summary>
        /// Parses the string, then shows the attributes of the selected text parts; with
        /// wholeTextIfEmpty an empty selection is widened to the whole text first. When there is no
        /// text part at all, every control is reset.
        /// </summary>
        private void TryDisplayTextAttributes(bool wholeTextIfEmpty)
        {
            bool textIsNotEmpty;
            List<StringPart> parts;
            int startingPart;
            int endingPart;

            (textIsNotEmpty, parts, startingPart, endingPart) = PrepareTextAndSelection(wholeTextIfEmpty);
            if (textIsNotEmpty == false)
            {
                UnsetAllAttributeButtons();
                return;
            }

            AnalyzeSelectedParts(parts, startingPart, endingPart);
        }

        private void UnsetAllAttributeButtons()
        {
            SetAttributeButtons(false, false, false, -1);
        }

        /// <summary>
        /// sizeOfChosenText changes at once, while the visible control state is applied by a
        /// coroutine.
        /// </summary>
        private void SetAttributeButtons(bool bold, bool italic, bool underlined, int size)
        {
            sizeOfChosenText = size;
            StartCoroutine(SettingAttributeButtons(bold, italic, underlined, size));
        }

        /// <summary>
        /// The yield delays the control updates until the next frame.
        /// </summary>
        private IEnumerator SettingAttributeButtons(bool bold, bool italic, bool underlined, int size)
        {
            yield return null;
            boldButton.SetButtonState(bold);
            italicButton.SetButtonState(italic);
            underlinedButton.SetButtonState(underlined);
            TryChooseSizeFromDropDown(size);
        }

        /// <summary>
        /// Picks the dropdown entry whose text equals the size without firing OnSizeChanged.
        /// Example: 30 selects index 6; a size that is not an entry, such as 20 or -1, selects the
        /// blank index 0 and returns false.
        /// </summary>
        private bool TryChooseSizeFromDropDown(int size)
        {
            int index = sizeOptions.IndexOf(size.ToString());
            if (index == -1)
            {
                sizeDropdown.SetValueWithoutNotify(0);
                return false;
            }
            else
            {
                sizeDropdown.SetValueWithoutNotify(index);
                return true;
            }
        }

        /// <summary>
        /// Clears the string through the holder's non-notifying setter, then runs the callback
        /// given to Init.
        /// </summary>
        private void RemoveAllTags()
        {
            inputFieldHolder.SetTextWithoutNotify("");
            ClearLinksAction();
        }

        /// <summary>
        /// Works on the part range from PrepareTextAndSelection. A lone part should be text after
        /// FindTextBorders moves the range off tags, so a tag there is logged and analysis stops.
        /// Otherwise tags are filtered out and the one or several remaining text parts are
        /// analysed.
        /// </summary>
        private void AnalyzeSelectedParts(List<StringPart> parts, int currentPartStart, int currentPartEnd)
        {
            if (currentPartStart == currentPartEnd)
            {
                var part = parts[currentPartStart];
                if (part.IsTag)
                {
                    Debug.LogError("The only selected part somehow appeared to be a tag. Aborting analysis.");
                    return;
                }
                else
                {
                    AnalyzeOneTextPart(part);
                    return;
                }
            }

            List<StringPart> textsOnly = new List<StringPart>();
            for (int i = currentPartStart; i <= currentPartEnd; i++)
            {
                if (!parts[i].IsTag)
                { textsOnly.Add(parts[i]); }
            }
            if (textsOnly.Count == 0)
            {
                return;
            }
            if (textsOnly.Count == 1)
            {
                AnalyzeOneTextPart(textsOnly[0]);
                return;
            }

            var textParts = new List<TextPart>();
            textParts.AddRange(textsOnly.Select(s => (TextPart)s));
            AnalyzeSeveralTextParts(textParts);
        }

        /// <summary>
        /// A size tag in force supplies the shown size, otherwise DEFAULT_FONT_SIZE. Example: text
        /// inside "&lt;size=18&gt;" gives 18 and selects the "18" entry.
        /// </summary>
        private void AnalyzeOneTextPart(StringPart part)
        {
            TextPart textPart = (TextPart)part;
            int fontSize;
            if (textPart.IsSizeSet)
            {
                fontSize = int.Parse(textPart.GetArgument(TagType.SizeOpen));
            }
            else
            {
                fontSize = DEFAULT_FONT_SIZE;
            }

            SetAttributeButtons(textPart.IsBold, textPart.IsItalic, textPart.IsUnderlined, fontSize);
        }

        /// <summary>
        /// A style is shown only when every text part has it. For size: if the first part is
        /// unsized or sized at DEFAULT_FONT_SIZE, the result is 30 when every part is likewise,
        /// else -1; otherwise every part must carry the first part's exact size string. Example:
        /// parts at 18 and 18 give 18, while 18 and unsized give -1, which leaves the dropdown on
        /// its blank entry.
        /// </summary>
        private void AnalyzeSeveralTextParts(List<TextPart> parts)
        {
            var referenceText = parts[0];
            var textsBold = referenceText.IsBold && parts.All(tp => { return tp.IsBold; });
            var textsItalic = referenceText.IsItalic && parts.All(tp => { return tp.IsItalic; });
            var textsUnderlined = referenceText.IsUnderlined && parts.All(tp => { return tp.IsUnderlined; });

            int textsSize;
            if (referenceText.IsSizeSet == false || (referenceText.IsSizeSet && referenceText.GetArgument(TagType.SizeOpen) == DEFAULT_FONT_SIZE.ToString()))
            {
                if (parts.All(tp => !tp.IsSizeSet || (tp.IsSizeSet && tp.GetArgument(TagType.SizeOpen) == DEFAULT_FONT_SIZE.ToString())))
                {
                    textsSize = DEFAULT_FONT_SIZE;
                }
                else
                {
                    textsSize = -1;
                }
            }
            else
            {
                var referenceSize = referenceText.GetArgument(TagType.SizeOpen);
                if (parts.All(tp => tp.IsSizeSet && tp.GetArgument(TagType.SizeOpen) == referenceSize))
                {
                    textsSize = int.Parse(referenceSize);
                }
                else
                {
                    textsSize = -1;
                }
            }

            SetAttributeButtons(textsBold, textsItalic, textsUnderlined, textsSize);
        }

        /// <summary>
        /// Puts the visible selection back after an edit rewrote the text; when the visible range
        /// is empty, as after SelectWholeText set it to -1 and -1, only focus is restored.
        /// </summary>
        private void TryRecoverSelection()
        {
            if (!selection.IsVisibleSelectionEmpty())
            {
                inputFieldHolder.SetSelectionAnchorPosition(selection.VisibleStart);
                inputFieldHolder.SetSelectionFocusPosition(selection.VisibleEnd);
            }
            inputFieldHolder.Select();
        }

        /// <summary>
        /// Each style handler logs its event first, then toggles the tag over the selection or,
        /// with no selection, over the whole text.
        /// </summary>
        public void BoldPressed()
        {
            SendEvent(UserEventType.EventType.Bold, "Bold pressed");
            ProcessTagButtonWithoutArgument(TagType.BoldOpen, TagType.BoldClose);
        }

        public void ItalicPressed()
        {
            SendEvent(UserEventType.EventType.Italic, "Italic pressed");
            ProcessTagButtonWithoutArgument(TagType.ItalicOpen, TagType.ItalicClose);
        }

        public void UnderlinedPressed()
        {
            SendEvent(UserEventType.EventType.Underline, "Underline pressed");
            ProcessTagButtonWithoutArgument(TagType.UnderlinedOpen, TagType.UnderlinedClose);
        }

        /// <summary>
        /// value indexes the dropdown options; 0 is the blank entry and does nothing. The option
        /// text becomes the size argument, so choosing "18" writes "&lt;size=18&gt;".
        /// </summary>
        public void OnSizeChanged(int value)
        {
            if (value == 0) { return; }
            string text = sizeDropdown.options[value].text;
            SendEvent(UserEventType.EventType.ChangeTextSize, "Change text size to " + text);
            ProcessTagButtonWithArgument(TagType.SizeOpen, TagType.SizeClose, text);
        }

        /// <summary>
        /// The event is sent even when nothing changes, and an empty selection changes nothing. If
        /// the current size is not an entry, the first larger entry is used: 20 goes to 22 and -1
        /// goes to 10. Otherwise the next entry is used, and 72, the last, stays.
        /// </summary>
        public void IncreaseSizePressed()
        {
            SendEvent(UserEventType.EventType.IncreaseTextSize, "Increase text size pressed");

            if (selection.IsEmpty) { return; }
            int actualIndex = sizeOptions.IndexOf(sizeOfChosenText.ToString());

            if (actualIndex == -1)
            {
                for (int i = 1; i < sizeOptions.Count; i++)
                {
                    if (sizeOfChosenText < int.Parse(sizeOptions[i]))
                    {
                        ProcessTagButtonWithArgument(TagType.SizeOpen, TagType.SizeClose, sizeOptions[i]);
                        return;
                    }
                }
            }
            else
            {
                if (actualIndex != sizeOptions.Count - 1)
                {
                    ProcessTagButtonWithArgument(TagType.SizeOpen, TagType.SizeClose, sizeOptions[actualIndex + 1]);
                }
            }
        }

        /// <summary>
        /// Mirror of IncreaseSizePressed: an unlisted size goes to the largest entry below it, so
        /// 20 goes to 18, while -1 finds none and nothing changes. A listed size moves one entry
        /// down, except 10 at index 1, the smallest, which stays.
        /// </summary>
        public void DecreaseSizePressed()
        {
            SendEvent(UserEventType.EventType.DecreaseTextSize, "Decrease text size pressed");

            if (selection.IsEmpty) { return; }
            int actualIndex = sizeOptions.IndexOf(sizeOfChosenText.ToString());

            if (actualIndex == -1)
            {
                for (int i = sizeOptions.Count - 1; i > 0; i--)
                {
                    if (sizeOfChosenText > int.Parse(sizeOptions[i]))
                    {
                        ProcessTagButtonWithArgument(TagType.SizeOpen, TagType.SizeClose, sizeOptions[i]);
                        return;
                    }
                }
            }
            else
            {
                if (actualIndex > 1)
                {
                    ProcessTagButtonWithArgument(TagType.SizeOpen, TagType.SizeClose, sizeOptions[actualIndex - 1]);
                }
            }
        }

        /// <summary>
        /// Clears the raw range and reloads the field's current positions; emptiness is taken from
        /// whether the string anchor and focus are equal.
        /// </summary>
        public void ResetSelectionOnTextChanged()
        {
            selection.ResetSelectionOnTextChanged(inputFieldHolder);
        }

        /// <summary>
        /// The color is converted to Color32 before ToHex, and the hex string becomes the color tag
        /// argument.
        /// </summary>
        public void OnColorChosen(Color color)
        {
            SendEvent(UserEventType.EventType.TextColorChosen, "Text color chosen");
            string hexColor = ColorHelper.ToHex((Color32)color);
            ProcessTagButtonWithArgument(TagType.ColorOpen, TagType.ColorClose, hexColor);
        }

        /// <summary>
        /// The int is cast straight to AlignModes; a value outside 0 to 6 makes SetAlignBy throw.
        /// </summary>
        public void OnAlignModeChanged(int value)
        {
            var mode = (AlignModes)value;
            SendEvent(UserEventType.EventType.TextAlignModeChanged, string.Format("Text align mode changed to {0}", mode));
            SetAlignBy(mode);
        }

        /// <summary>
        /// Alignment goes through the holder to the whole field, not to the selection, and no tags
        /// are written.
        /// </summary>
        private void SetAlignBy(AlignModes mode)
        {
            switch (mode)
            {
                case AlignModes.Left:
                    SetHorizontalAlign(HorizontalAlignmentOptions.Left);
                    break;
                case AlignModes.Center:
                    SetHorizontalAlign(HorizontalAlignmentOptions.Center);
                    break;
                case AlignModes.Right:
                    SetHorizontalAlign(HorizontalAlignmentOptions.Right);
                    break;
                case AlignModes.Justified:
                    SetHorizontalAlign(HorizontalAlignmentOptions.Justified);
                    break;
                case AlignModes.Top:
                    SetVerticalAlign(VerticalAlignmentOptions.Top);
                    break;
                case AlignModes.Middle:
                    SetVerticalAlign(VerticalAlignmentOptions.Middle);
                    break;
                case AlignModes.Bottom:
                    SetVerticalAlign(VerticalAlignmentOptions.Bottom);
                    break;
                default:
                    throw new System.ArgumentException();
            }
        }

        private void SetHorizontalAlign(HorizontalAlignmentOptions alignment)
        {
            inputFieldHolder.SetHorizontalAlignment(alignment);
        }

        private void SetVerticalAlign(VerticalAlignmentOptions alignment)
        {
            inputFieldHolder.SetVerticalAlignment(alignment);
        }

        /// <summary>
        /// Wraps the selection in link tags whose argument is the id. Unlike the style buttons it
        /// does not fall back to the whole text; an empty selection only logs an error.
        /// TryDetectLink later parses this argument back as an int.
        /// </summary>
        public void CreateLink(int id)
        {
            if (selection.IsEmpty)
            {
                Debug.LogError("Selection is empty - won't create text tooltip");
                return;
            }
            ProcessTagButtonWithArgument(TagType.LinkOpen, TagType.LinkClose, id.ToString());
        }

        /// <summary>
        /// Opening and closing kinds come in pairs; HasTagOrProperty on text parts treats both
        /// members of a pair as the same property.
        /// </summary>
        public enum TagType
        {
            BoldOpen,
            BoldClose,
            ItalicOpen,
            ItalicClose,
            UnderlinedOpen,
            UnderlinedClose,
            SizeOpen,
            SizeClose,
            ColorOpen,
            ColorClose,
            LinkOpen,
            LinkClose
        }

        /// <summary>
        /// Shared path for bold, italic and underline: parse and map the selection, widening an
        /// empty one to the whole text, let SetTags add or remove the tag pair, then forget the raw
        /// indices and restore the visible selection. Nothing happens when the string holds no text
        /// part.
        /// </summary>
        private void ProcessTagButtonWithoutArgument(TagType openingTag, TagType closingTag)
        {
            bool textIsNotEmpty;
            List<StringPart> parts;
            int startingPart;
            int endingPart;

            (textIsNotEmpty, parts, startingPart, endingPart) = PrepareTextAndSelection(true);

            if (textIsNotEmpty == false)
            {
                return;
            }

            TagSetterDetails details = new TagSetterDetails(parts,
                startingPart,
                endingPart,
                openingTag,
                closingTag);
            SetTags(details);
            selection.ResetSelectionIndexes();
            TryRecoverSelection();
            return;
        }

        /// <summary>
        /// Same path as ProcessTagButtonWithoutArgument for size, color and link, with the argument
        /// carried in ArgumentedTagSetterDetails so SetTagsWithArgument can compare and write it.
        /// </summary>
        private void ProcessTagButtonWithArgument(TagType openingTag, TagType closingTag, string argument)
        {
            bool textIsNotEmpty;
            List<StringPart> parts;
            int startingPart;
            int endingPart;

            (textIsNotEmpty, parts, startingPart, endingPart) = PrepareTextAndSelection(true);

            if (textIsNotEmpty == false)
            {
                return;
            }

            ArgumentedTagSetterDetails details = new ArgumentedTagSetterDetails(parts,
                startingPart,
                endingPart,
                openingTag,
                closingTag,
                argument);
            SetTagsWithArgument(details);
            selection.ResetSelectionIndexes();
            TryRecoverSelection();
        }

        /// <summary>
        /// Caret at 0, used when the plain text becomes empty.
        /// </summary>
        private void SetSelectionEmpty()
        {
            selection.SetEmptySelection(0);
        }

        /// <summary>
        /// Returns false with an empty list when the raw string is empty. Otherwise, with
        /// wholeTextIfEmpty, an empty selection becomes 0 to length - 1 over the raw string before
        /// PrepareTextParts maps it to parts.
        /// </summary>
        private (bool textIsNotEmpty, List<StringPart> parts, int currentPartStart, int currentPartEnd) PrepareTextAndSelection(bool wholeTextIfEmpty)
        {
            if (TextIsEmpty())
            {
                return (false, new List<StringPart>(), 0, 0);
            }

            // actualising selection in an empty since the selected text might have been removed
            if (selection.IsEmpty & wholeTextIfEmpty)
            {
                selection.SelectWholeText(inputFieldHolder.GetTextLength());
            }

            (bool textIsNotEmpty, List<StringPart> parts, int currentPartStart, int currentPartEnd) = PrepareTextParts();
            return (textIsNotEmpty, parts, currentPartStart, currentPartEnd);
        }

        private bool TextIsEmpty()
        {
            return inputFieldHolder.GetTextLength() < 1;
        }

        /// <summary>
        /// After parsing, FindTextBorders turns the raw range into the first and last selected text
        /// parts, and the two splits make those parts start and end exactly at the selection. A
        /// split at the start inserts a part before the range, so both indices move up by one.
        /// Example: text part 10..20 with selection 14..17 becomes 10..13, 14..17 and 18..20, and
        /// the middle part is the whole range. A string of tags only returns false with -1 indices.
        /// </summary>
        private (bool textIsNotEmpty, List<StringPart> parts, int currentPartStart, int currentPartEnd) PrepareTextParts()
        {
            var parts = DecomposeString(inputFieldHolder.GetText());
            if (parts.Any(p => p.IsText) == false)
            {
                return (false, parts, -1, -1);
            }

            int currentPartStart;
            int currentPartEnd;
            (currentPartStart, currentPartEnd) = FindTextBorders(parts);

            if (TrySplitStartingTextPart(parts, currentPartStart))
            {
                currentPartStart++;
                currentPartEnd++;
            }

            TrySplitEndingTextPart(parts, currentPartEnd);
            return (true, parts, currentPartStart, currentPartEnd);
        }

        /// <summary>
        /// Walks the raw string once. At each '&lt;' that starts a known tag, any open text part is
        /// closed at the previous character, a tag part is added and the index jumps past the tag;
        /// other characters open a new text part only if none is open. The one TextParams instance
        /// is changed by each tag as it is read, and each TextPart copies it on creation, so a part
        /// records the styles in force where it starts. Example: "&lt;b&gt;hi&lt;/b&gt;" gives
        /// BoldOpen 0..2, bold text 3..4 and BoldClose 5..8.
        /// </summary>
        private List<StringPart> DecomposeString(string text)
        {
            List<StringPart> parts = new List<StringPart>();
            if (text.Length < 1)
            {
                return parts;
            }

            bool textIsNowWritten = false;
            TextParams textParams = new TextParams();
            // Placeholder so the final end position can always be set; it is never added to the
            // list, and for non-empty text it is replaced at index 0 because the first character
            // always starts some part.
            StringPart currentStringPart = new TagPart(0);

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == OPENING_BRACKET && TagPart.TryCreateTagPart(i, text.Substring(i), textParams, out var newPart))
                {
                    if (textIsNowWritten)
                    {
                        currentStringPart.SetEndPosition(i - 1);
                    }
                    currentStringPart = newPart;
                    parts.Add(currentStringPart);
                    // Together with the loop's own increment this moves past the last tag
                    // character.
                    i += currentStringPart.Length - 1;
                    textIsNowWritten = false;
                    continue;
                }
                if (!textIsNowWritten)
                {
                    currentStringPart = new TextPart(i, textParams);
                    parts.Add(currentStringPart);
                    textIsNowWritten = true;
                }
            }
            // Closes whichever part runs to the end of the string.
            currentStringPart.SetEndPosition(text.Length - 1);

            return parts;
        }

        /// <summary>
        /// Maps selection.Start and selection.End to the parts containing them and moves them off
        /// tags, writing the adjusted raw positions back into selection, so calling it changes the
        /// stored selection.
        /// </summary>
        private (int newIndexStart, int newIndexEnd) FindTextBorders(List<StringPart> parts)
        {
            int currentPartStart = parts.FindIndex(part => part.StartPosition <= selection.Start && part.EndPosition >= selection.Start);
            var currentPartEnd = parts.FindIndex(part => part.StartPosition <= selection.End && part.EndPosition >= selection.End);

            var lastTextPart = parts.Last(p => p.IsText);
            // A caret just past the last text part lies in no part or in a trailing tag; it is
            // moved back to the end of the last text part, found by walking left from the final
            // part, and that part is both start and end.
            if (selection.Start == selection.End && selection.Start == lastTextPart.EndPosition + 1)
            {
                currentPartStart = parts.Count - 1;
                while (parts[currentPartStart].IsTag)
                {
                    currentPartStart--;
                    selection.Start = parts[currentPartStart].EndPosition;
                    selection.End = parts[currentPartStart].EndPosition;
                }
                return (currentPartStart, currentPartStart);
            }

            // A start on a tag moves right to the next part's start, and an end on a tag moves
            // left to the previous part's end, so both land on text.
            while (parts[currentPartStart].IsTag)
            {
                currentPartStart++;
                selection.Start = parts[currentPartStart].StartPosition;
            }

            while (parts[currentPartEnd].IsTag)
            {
                currentPartEnd--;
                selection.End = parts[currentPartEnd].EndPosition;
            }
            return (currentPartStart, currentPartEnd);
        }

        /// <summary>
        /// When the selection begins inside a text part, that part keeps the characters before the
        /// selection and a copy with the same styles covers the rest; returns true so the caller
        /// shifts its indices.
        /// </summary>
        private bool TrySplitStartingTextPart(List<StringPart> parts, int currentPartStart)
        {
            if (selection.Start != parts[currentPartStart].StartPosition)
            {
                int positionBeforeSplit = parts[currentPartStart].EndPosition;
                parts[currentPartStart].SetEndPosition(selection.Start - 1);
                var secondHalf = TextPart.CopyTextPartAndSetBorders(parts[currentPartStart], selection.Start, positionBeforeSplit);
                parts.Insert(currentPartStart + 1, secondHalf);
                return true;
            }

            return false;
        }

        /// <summary>
        /// When the selection ends inside a text part, the part is cut at selection.End and a
        /// styled copy covering the remaining characters is inserted after it; the selected part
        /// indices stay as they are.
        /// </summary>
        private bool TrySplitEndingTextPart(List<StringPart> parts, int currentPartEnd)
        {
            if (selection.End != parts[currentPartEnd].EndPosition)
            {
                var endPositionBeforeSplit = parts[currentPartEnd].EndPosition;
                parts[currentPartEnd].SetEndPosition(selection.End);
                var firstHalf = TextPart.CopyTextPartAndSetBorders(parts[currentPartEnd], parts[currentPartEnd].EndPosition + 1, endPositionBeforeSplit);
                parts.Insert(currentPartEnd + 1, firstHalf);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses by the text parts in the range: if none have the style it is added, if all have
        /// it it is removed through the inverse flag, and if only some have it the whole range is
        /// made styled. Example: selecting both letters of "a&lt;b&gt;b&lt;/b&gt;" is the mixed
        /// case and ends with both bold.
        /// </summary>
        private void SetTags(TagSetterDetails details)
        {
            if (GetAllTextPartsInsideRange(details).All(part => !part.HasTagOrProperty(details.OpeningTag)))
            {
                SetTagsEvenText(details, false);
            }
            else if (GetAllTextPartsInsideRange(details).All(part => part.HasTagOrProperty(details.OpeningTag)))
            {
                SetTagsEvenText(details, true);
            }
            else
            {
                SetTagsOddText(details, false);
            }
        }

        /// <summary>
        /// Acts only if some selected text lacks this tag with this exact argument, so reapplying
        /// the same size or color changes nothing. An end already carrying the argument gets no new
        /// tag. Then same-type tags inside the range are removed, different-argument tags in the
        /// tag run before the start and surplus closing tags after the end are dropped, and tags
        /// are inserted so neighbouring text with another value keeps it. Each step reads the part
        /// indices the previous steps updated.
        /// </summary>
        private void SetTagsWithArgument(ArgumentedTagSetterDetails details)
        {
            if (GetAllTextPartsInsideRange(details).Any(part => !part.HasTagOrPropertyWithArgument(details.OpeningTag, details.Argument)))
            {
                if (!details.Parts[details.PartOfStartSelection].HasTagOrPropertyWithArgument(details.OpeningTag, details.Argument))
                {
                    SetOpeningTagWithArgument(details);
                }
                if (!details.Parts[details.PartOfEndSelection].HasTagOrPropertyWithArgument(details.OpeningTag, details.Argument))
                {
                    SetClosingTagWithArgument(details);
                }

                RemoveAllTagsInRange(details);
                RemoveExtraOpeningTagsWithArgumentBeforeMe(details);
                RemoveExtraClosingTagsWithArgumentAfterMe(details);
                InsertSplittingTagWithArgumentBeforeMe(details);
                InsertSplittingTagWithArgumentAfterMe(details);
            }
        }

        /// <summary>
        /// Scans only the run of tags directly before the first selected part, stopping at text,
        /// and removes same-type tags whose argument differs. After a removal, i is raised so the
        /// loop revisits the same index, which now holds the part that followed.
        /// </summary>
        private void RemoveExtraOpeningTagsWithArgumentBeforeMe(ArgumentedTagSetterDetails details)
        {
            if (details.PartOfStartSelection > 0)
            {
                for (int i = details.PartOfStartSelection - 1; i >= 0; i--)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].IsSameTagWithDifferentArgument(details.OpeningTag, details.Argument))
                    {
                        RemovePart(details, i);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// In the run of tags directly after the last selected part, keeps the first closing tag of
        /// this type and removes later ones; decrementing i rechecks the index the following part
        /// moved into.
        /// </summary>
        private void RemoveExtraClosingTagsWithArgumentAfterMe(ArgumentedTagSetterDetails details)
        {
            bool isFirstOpeningTag = false;
            if (details.PartOfEndSelection < details.Parts.Count - 1)
            {
                for (int i = details.PartOfEndSelection + 1; i < details.Parts.Count; i++)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].EqualsToTag(details.ClosingTag))
                    {
                        if (!isFirstOpeningTag)
                        {
                            isFirstOpeningTag = true;
                        }
                        else
                        {
                            RemovePart(details, i);
                            i--;
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks back from the selection, passing tags and other text, to the nearest text part
        /// that has this property with a different argument. If no closing tag of this type was
        /// passed on the way, a closing tag is inserted right after that text, so the earlier span
        /// ends before the new one opens.
        /// </summary>
        private void InsertSplittingTagWithArgumentBeforeMe(ArgumentedTagSetterDetails details)
        {
            bool isTagAlreadyClosed = false;

            if (details.PartOfStartSelection > 0)
            {
                for (int i = details.PartOfStartSelection - 1; i >= 0; i--)
                {
                    if (details.Parts[i].IsTag)
                    {
                        if (details.Parts[i].EqualsToTag(details.ClosingTag))
                        {
                            isTagAlreadyClosed = true;
                        }
                    }
                    else if (details.Parts[i].HasTextPropertyWithDifferentArgument(details.ClosingTag, details.Argument))
                    {
                        if (!isTagAlreadyClosed)
                        {
                            InsertTagPartWithArgument(details, i + 1, false);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks at the first text part after the selection. If it carries this property with
        /// another argument and no opening tag with that argument already sits between the
        /// selection and it, an opening tag with that argument is inserted just before it, so it
        /// keeps its own value after the new span closes.
        /// </summary>
        private void InsertSplittingTagWithArgumentAfterMe(ArgumentedTagSetterDetails details)
        {
            int nextTextIndex = details.Parts.FindIndex(details.PartOfEndSelection + 1, p => p.IsText);
            if (nextTextIndex < 0)
            {
                return;
            }

            var nextTextPart = details.Parts[nextTextIndex];
            if (!nextTextPart.HasTextPropertyWithDifferentArgument(details.OpeningTag, details.Argument))
            {
                return;
            }

            var arg = nextTextPart.GetArgument(details.OpeningTag);
            bool openingTagSet = false;

            if (details.PartOfEndSelection < details.Parts.Count - 1)
            {
                for (int i = details.PartOfEndSelection + 1; i < nextTextIndex; i++)
                {
                    if (details.Parts[i].HasTagOrPropertyWithArgument(details.OpeningTag, arg))
                    {
                        openingTagSet = true;
                    }
                }
            }
            if (!openingTagSet)
            {
                InsertTagPartWithCustomArgument(details, nextTextIndex, true, arg);
            }
        }

        /// <summary>
        /// Case where all text in range agrees. The inverse flag swaps what SetOpeningTag and
        /// SetClosingTag look for and insert, so the same two calls either add the style or take it
        /// away.
        /// </summary>
        private void SetTagsEvenText(TagSetterDetails details, bool inversedOperation)
        {
            SetOpeningTag(details, inversedOperation);
            SetClosingTag(details, inversedOperation);
        }

        /// <summary>
        /// Mixed case: an end already styled gets no new tag, then every same-type tag strictly
        /// inside the range is removed so the range forms one styled run.
        /// </summary>
        private void SetTagsOddText(TagSetterDetails details, bool inversedOperation)
        {
            if (!details.Parts[details.PartOfStartSelection].HasTagOrProperty(details.ClosingTag))
            {
                SetOpeningTag(details, inversedOperation);
            }
            if (!details.Parts[details.PartOfEndSelection].HasTagOrProperty(details.ClosingTag))
            {
                SetClosingTag(details, inversedOperation);
            }

            RemoveAllTagsInRange(details);
        }

        /// <summary>
        /// When adding, a closing tag of this type in the tag run just before the start is removed,
        /// joining the selection to the preceding styled run; only if there is none is an opening
        /// tag inserted before the first part. When removing, an opening tag there is removed,
        /// otherwise a closing tag is inserted. Example: adding bold to "cd" in
        /// "&lt;b&gt;ab&lt;/b&gt;cd" removes "&lt;/b&gt;".
        /// </summary>
        private void SetOpeningTag(TagSetterDetails details, bool inversedOperation)
        {
            int preOpeningTagIndex = FindPreOpeningTag(details, inversedOperation);
            if (preOpeningTagIndex >= 0)
            {
                RemovePart(details, preOpeningTagIndex);
            }
            else
            {
                InsertTagPart(details, details.PartOfStartSelection, !inversedOperation);
            }
        }

        /// <summary>
        /// Mirror of SetOpeningTag at the far end: when adding, an opening tag just after the end
        /// is removed to merge with the following run, otherwise a closing tag goes after the last
        /// selected part; when removing, the roles swap. Continuing the example, no part follows
        /// "cd", so "&lt;/b&gt;" is appended and the text becomes "&lt;b&gt;abcd&lt;/b&gt;".
        /// </summary>
        private void SetClosingTag(TagSetterDetails details, bool inversedOperation)
        {
            int postClosingTagIndex = FindPostClosingTag(details, inversedOperation);
            if (postClosingTagIndex >= 0)
            {
                RemovePart(details, postClosingTagIndex);
            }
            else
            {
                InsertTagPart(details, details.PartOfEndSelection + 1, inversedOperation);
            }
        }

        /// <summary>
        /// Same merging idea with arguments: a closing tag of this type whose stored argument
        /// equals Argument in the run before the start is removed. Otherwise a color opening tag
        /// may be placed before an underline opening tag, and failing that the opening tag goes
        /// before the first selected part.
        /// </summary>
        private void SetOpeningTagWithArgument(ArgumentedTagSetterDetails details)
        {
            int preOpeningTagIndex = FindPreOpeningTagWithArgument(details);
            if (preOpeningTagIndex >= 0)
            {
                RemovePart(details, preOpeningTagIndex);
            }
            else
            {
                if (TryInsertColorInterferingWithUnderline(details))
                {
                    return;
                }
                InsertTagPartWithArgument(details, details.PartOfStartSelection, true);
            }
        }

        /// <summary>
        /// Only for color, and only when the first selected part is underlined text: walks left to
        /// the nearest underline opening tag and inserts the color opening tag before it, so the
        /// underline opens inside the colored span. Returns false in the other cases.
        /// </summary>
        private bool TryInsertColorInterferingWithUnderline(ArgumentedTagSetterDetails details)
        {
            if (details.OpeningTag == TagType.ColorOpen)
            {
                var currentPart = details.Parts[details.PartOfStartSelection];

                if (currentPart.IsText && ((TextPart)currentPart).IsUnderlined)
                {
                    var index = details.PartOfStartSelection;

                    while (index >= 0)
                    {
                        index--;
                        if (details.Parts[index].EqualsToTag(TagType.UnderlinedOpen))
                        {
                            InsertTagPartWithArgument(details, index, true);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// When an opening tag with the same argument sits in the tag run after the end, it is
        /// removed so the span continues into it; otherwise a closing tag is inserted after the
        /// last selected part.
        /// </summary>
        private void SetClosingTagWithArgument(ArgumentedTagSetterDetails details)
        {
            int postClosingTagIndex = FindAfterClosingTagWithArgument(details);
            if (postClosingTagIndex >= 0)
            {
                RemovePart(details, postClosingTagIndex);
            }
            else
            {
                InsertTagPartWithArgument(details, details.PartOfEndSelection + 1, false);
            }
        }

        /// <summary>
        /// Text parts from the first to the last selected part inclusive, tags skipped.
        /// </summary>
        private IEnumerable<StringPart> GetAllTextPartsInsideRange(TagSetterDetails details)
        {
            return details.Parts.GetRange(details.PartOfStartSelection, details.SelectedPartsCount).Where(part => part.IsText);
        }

        /// <summary>
        /// Removes same-type opening and closing tags strictly between the first and last selected
        /// parts. RemovePart lowers PartOfEndSelection, and i is decremented so the part that moved
        /// into i is checked too.
        /// </summary>
        private void RemoveAllTagsInRange(TagSetterDetails details)
        {
            for (int i = details.PartOfStartSelection + 1; i < details.PartOfEndSelection; i++)
            {
                if (details.Parts[i].EqualsToTag(details.OpeningTag) || details.Parts[i].EqualsToTag(details.ClosingTag))
                {
                    RemovePart(details, i);
                    i--;
                    continue;
                }
            }
        }

        /// <summary>
        /// Searches only the contiguous tags just before the selection, stopping at the first text
        /// part. Adding looks for the closing tag, removing for the opening one; -1 means none.
        /// </summary>
        private int FindPreOpeningTag(TagSetterDetails details, bool inversedOperation)
        {
            if (details.PartOfStartSelection > 0)
            {
                for (int i = details.PartOfStartSelection - 1; i >= 0; i--)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].HasTagOrProperty(inversedOperation ? details.OpeningTag : details.ClosingTag))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Counterpart after the selection: adding looks for the opening tag, removing for the
        /// closing one, in the contiguous tags that follow; -1 means none.
        /// </summary>
        private int FindPostClosingTag(TagSetterDetails details, bool inversedOperation)
        {
            if (details.PartOfEndSelection < details.Parts.Count - 1)
            {
                for (int i = details.PartOfEndSelection + 1; i < details.Parts.Count; i++)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].HasTagOrProperty(inversedOperation ? details.ClosingTag : details.OpeningTag))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Like FindPreOpeningTag for adding, but the closing tag must also hold the given
        /// argument.
        /// </summary>
        private int FindPreOpeningTagWithArgument(ArgumentedTagSetterDetails details)
        {
            if (details.PartOfStartSelection > 0)
            {
                for (int i = details.PartOfStartSelection - 1; i >= 0; i--)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].HasTagOrPropertyWithArgument(details.ClosingTag, details.Argument))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Like FindPostClosingTag for adding, but the opening tag must also hold the given
        /// argument.
        /// </summary>
        private int FindAfterClosingTagWithArgument(ArgumentedTagSetterDetails details)
        {
            if (details.PartOfEndSelection < details.Parts.Count - 1)
            {
                for (int i = details.PartOfEndSelection + 1; i < details.Parts.Count; i++)
                {
                    if (details.Parts[i].IsText)
                    {
                        break;
                    }
                    if (details.Parts[i].HasTagOrPropertyWithArgument(details.OpeningTag, details.Argument))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The new tag part takes the start of the part it is inserted before, or the raw string
        /// length when appended after every part; its end is start plus tag length minus one.
        /// Example: "&lt;/b&gt;" inserted before a part at 12 spans 12..15.
        /// </summary>
        private void InsertTagPart(TagSetterDetails details, int partIndex, bool opening, string argument = "")
        {
            var (type, text) = details.GetTag(opening);

            var tagStartPosition = partIndex < details.Parts.Count ? details.Parts[partIndex].StartPosition : inputFieldHolder.GetTextLength();
            var part = new TagPart(tagStartPosition, tagStartPosition + text.Length - 1, type, argument);
            InsertTag(details, partIndex, part, text);
        }

        /// <summary>
        /// As InsertTagPart, but with an explicit argument instead of details.Argument, used to
        /// reopen a neighbour's own value.
        /// </summary>
        private void InsertTagPartWithCustomArgument(ArgumentedTagSetterDetails details, int partIndex, bool opening, string argument)
        {
            var (type, text) = details.GetTagWithCustomArgument(opening, argument);
            var tagStartPosition = partIndex < details.Parts.Count ? details.Parts[partIndex].StartPosition : inputFieldHolder.GetTextLength();
            var part = new TagPart(tagStartPosition, tagStartPosition + text.Length - 1, type, argument);
            InsertTag(details, partIndex, part, text);
        }

        private void InsertTagPartWithArgument(ArgumentedTagSetterDetails details, int partIndex, bool opening)
        {
            InsertTagPart(details, partIndex, opening, details.Argument);
        }

        /// <summary>
        /// Keeps three things in step: selection part indices move up when the insert lands at or
        /// before them, every later part moves right by the tag length, and the field text gets the
        /// tag at the part's start. An insert at PartOfStartSelection therefore sits before the
        /// first selected part, while one at PartOfEndSelection + 1 leaves both indices unchanged.
        /// </summary>
        private void InsertTag(TagSetterDetails details, int partIndex, TagPart partToInsert, string stringToInsert)
        {
            if (partIndex <= details.PartOfStartSelection)
            {
                details.PartOfStartSelection++;
            }
            if (partIndex <= details.PartOfEndSelection)
            {
                details.PartOfEndSelection++;
            }

            details.Parts.Insert(partIndex, partToInsert);
            // Offsets begin after partIndex, that is at the part that sat there before the insert.
            ApplyOffsetToFollowingParts(details.Parts, partIndex, stringToInsert.Length);
            inputFieldHolder.Insert(partToInsert.StartPosition, stringToInsert);
        }

        /// <summary>
        /// Inverse of InsertTag: indices at or after the removed part move down, its characters are
        /// cut from the field text, and later parts move left by its length. The offset runs before
        /// RemoveAt while partIndex still names the removed part. Example: removing a 4-character
        /// tag at 5..8 moves a part at 9..12 to 5..8.
        /// </summary>
        private void RemovePart(TagSetterDetails details, int partIndex)
        {
            if (partIndex <= details.PartOfStartSelection)
            {
                details.PartOfStartSelection--;
            }
            if (partIndex <= details.PartOfEndSelection)
            {
                details.PartOfEndSelection--;
            }

            var stringPart = details.Parts[partIndex];
            var textBeforePart = inputFieldHolder.GetSubstring(0, stringPart.StartPosition);
            var textAfterPart = inputFieldHolder.GetSubstring(stringPart.EndPosition + 1);

            inputFieldHolder.SetText(textBeforePart + textAfterPart);

            var lengthOfRemovedString = stringPart.Length;
            ApplyOffsetToFollowingParts(details.Parts, partIndex, -lengthOfRemovedString);
            details.Parts.RemoveAt(partIndex);
        }

        private void ApplyOffsetToFollowingParts(List<StringPart> parts, int modifiedIndex, int offset)
        {
            for (int i = modifiedIndex + 1; i < parts.Count; i++)
            {
                parts[i].ApplyOffset(offset);
            }
        }

        /// <summary>
        /// Markup piece in the parsed list; records its kind and an argument, empty when none was
        /// given. It answers tag queries by kind and never reports a text property.
        /// </summary>
        public class TagPart : StringPart
        {
            private TagType tag;

            public override bool IsTag
            { get { return true; } }

            public override bool IsText
            { get { return false; } }

            private string argument = "";

            /// <summary>
            /// Bare placeholder with no end position; DecomposeString uses it before the first part
            /// is found.
            /// </summary>
            public TagPart(int startPosition) : base(startPosition) { }

            /// <summary>
            /// Tries to read a known tag at the start of text, which is the rest of the string from
            /// the '&lt;'. Reading also updates textParams to the state after this tag.
            /// </summary>
            public static bool TryCreateTagPart(int startPosition, string text, TextParams textParams, out TagPart part)
            {
                var detectionResult = GetTagInfoFromRawText(text, textParams);

                if (!detectionResult.tagFound)
                {
                    part = null;
                    return false;
                }
                else
                {
                    part = new TagPart(startPosition, detectionResult.tagInfo);
                    return true;
                }
            }

            private TagPart(int startPosition, TagInfo tagInfo) : base(startPosition)
            {
                tag = tagInfo.TagType;
                argument = tagInfo.Argument;
                EndPosition = startPosition + tagInfo.Length - 1;
            }

            public TagPart(int startPosition, int endPosition, TagType tag) : base(startPosition)
            {
                this.tag = tag;
                EndPosition = endPosition;
            }

            public TagPart(int startPosition, int endPosition, TagType tag, string argument) : this(startPosition, endPosition, tag)
            {
                this.argument = argument;
            }

            public void SetTag(TagType type)
            {
                tag = type;
            }

            public override bool HasTagOrProperty(TagType tagType)
            {
                return tag == tagType;
            }

            public override bool EqualsToTag(TagType tag)
            {
                return this.tag == tag;
            }

            /// <summary>
            /// Kind and argument must both match, compared as exact strings.
            /// </summary>
            public override bool HasTagOrPropertyWithArgument(TagType tagType, string argument)
            {
                return tag == tagType && this.argument == argument;
            }

            public override bool IsSameTagWithDifferentArgument(TagType tagType, string argument)
            {
                return tag == tagType && this.argument != argument;
            }

            public override bool HasTextPropertyWithDifferentArgument(TagType tagType, string argument)
            {
                return false;
            }

            public override string GetArgument(TagType tagType)
            {
                if (tag == tagType)
                { return argument; }
                return "";
            }
        }

        /// <summary>
        /// Run of visible characters with its own copy of the style state at its start, so later
        /// changes to the parser's TextParams or to other parts do not affect it. Tag queries on it
        /// ask whether that style is in force.
        /// </summary>
        public class TextPart : StringPart
        {
            public override bool IsTag
            { get { return false; } }

            public override bool IsText
            { get { return true; } }

            private TextParams textParams;
            public bool IsBold
            { get { return textParams.BoldText; } }
            public bool IsItalic
            { get { return textParams.ItalicText; } }
            public bool IsUnderlined
            { get { return textParams.UnderlinedText; } }
            public bool IsColored
            { get { return textParams.IsTextColorAssigned(); } }
            public bool IsSizeSet
            { get { return textParams.IsTextSizeAssigned(); } }

            public TextPart(int startPosition, TextParams textParams) : base(startPosition)
            {
                this.textParams = new TextParams(textParams);
            }

            public TextPart(int startPosition, int endPosition, TextPart textToCopyParams) : base(startPosition, endPosition)
            {
                this.textParams = new TextParams(textToCopyParams.textParams);
            }

            /// <summary>
            /// Used by the splits; the copy gets the source's styles and the given borders. Passing
            /// a tag part throws.
            /// </summary>
            public static TextPart CopyTextPartAndSetBorders(StringPart partToCopy, int startPosition, int EndPosition)
            {
                if (!partToCopy.IsText)
                {
                    throw new ArgumentException();
                }

                return new TextPart(startPosition, EndPosition, (TextPart)partToCopy);
            }

            /// <summary>
            /// Both tags of a pair map to the same property, so callers may pass either.
            /// </summary>
            public override bool HasTagOrProperty(TagType tagType)
            {
                switch (tagType)
                {
                    case TagType.BoldOpen:
                    case TagType.BoldClose:
                        return IsBold;
                    case TagType.ItalicOpen:
                    case TagType.ItalicClose:
                        return IsItalic;
                    case TagType.UnderlinedOpen:
                    case TagType.UnderlinedClose:
                        return IsUnderlined;
                    case TagType.SizeOpen:
                    case TagType.SizeClose:
                        return IsSizeSet;
                    case TagType.ColorOpen:
                    case TagType.ColorClose:
                        return IsColored;
                    case TagType.LinkOpen:
                    case TagType.LinkClose:
                        return textParams.IsLinkAssigned();
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Only size and color compare arguments, against SizeString and ColorString; every
            /// other type, link included, returns false here.
            /// </summary>
            public override bool HasTagOrPropertyWithArgument(TagType tagType, string argument)
            {
                if (HasTagOrProperty(tagType))
                {
                    if (tagType == TagType.SizeOpen || tagType == TagType.SizeClose)
                    {
                        return textParams.SizeString == argument;
                    }
                    if (tagType == TagType.ColorOpen || tagType == TagType.ColorClose)
                    {
                        return textParams.ColorString == argument;
                    }
                }

                return false;
            }

            /// <summary>
            /// Text never equals a tag, so tag searches pass over it.
            /// </summary>
            public override bool EqualsToTag(TagType tag)
            {
                return false;
            }

            public override bool IsSameTagWithDifferentArgument(TagType tagType, string argument)
            {
                return false;
            }

            /// <summary>
            /// True when the property is in force with another value; for link, when a link is
            /// assigned with another argument.
            /// </summary>
            public override bool HasTextPropertyWithDifferentArgument(TagType tagType, string argument)
            {
                if (tagType == TagType.SizeOpen || tagType == TagType.SizeClose)
                { return HasTagOrProperty(tagType) && textParams.SizeString != argument; }
                if (tagType == TagType.ColorOpen || tagType == TagType.ColorClose)
                { return HasTagOrProperty(tagType) && textParams.ColorString != argument; }
                if (tagType == TagType.LinkOpen || tagType == TagType.LinkClose)
                { return (textParams.IsLinkAssigned() && textParams.Link.argument != argument); }
                return false;
            }

            /// <summary>
            /// Returns the current value even when unset, so an unsized part gives "-1"; callers
            /// check IsSizeSet first.
            /// </summary>
            public override string GetArgument(TagType tagType)
            {
                if (tagType == TagType.SizeOpen || tagType == TagType.SizeClose)
                { return textParams.SizeString; }
                if (tagType == TagType.ColorOpen || tagType == TagType.ColorClose)
                { return textParams.ColorString; }
                if (tagType == TagType.LinkOpen || tagType == TagType.LinkClose)
                { return textParams.Link.argument; }
                return "";
            }
        }

        /// <summary>
        /// Result of recognising a tag: its kind, how many characters it spans in the raw string,
        /// and its argument or an empty string.
        /// </summary>
        private struct TagInfo
        {
            public readonly TagType TagType;
            public readonly int Length;
            public readonly string Argument;

            public TagInfo(TagType tagType, int length, string argument)
            {
                this.TagType = tagType;
                this.Length = length;
                this.Argument = argument;
            }

            public TagInfo(TagType tagType, int length)
            {
                this.TagType = tagType;
                this.Length = length;
                this.Argument = "";
            }
        }

        /// <summary>
        /// Style state at a point in the string. DecomposeString keeps one instance that each tag
        /// changes, and every TextPart holds its own copy.
        /// </summary>
        public class TextParams
        {
            public bool BoldText;
            public bool ItalicText;
            public bool UnderlinedText;
            public (bool assigned, string argument) Link = (false, string.Empty);
            /// <summary>
            /// -1 means no size tag in force; see IsTextSizeAssigned.
            /// </summary>
            public int TextSize = -1;
            /// <summary>
            /// Written with int.ToString, so comparisons with tag arguments are plain string
            /// comparisons.
            /// </summary>
            public string SizeString
            { get { return TextSize.ToString(); } }
            /// <summary>
            /// unsetColor means no color tag in force.
            /// </summary>
            public Color32 TextColor = unsetColor;
            public string ColorString
            { get { return ColorHelper.ToHex(TextColor); } }

            public TextParams()
            { }

            /// <summary>
            /// Field-by-field copy; all fields are value types or strings, so later changes to
            /// either instance do not reach the other.
            /// </summary>
            public TextParams(TextParams other)
            {
                this.BoldText = other.BoldText;
                this.ItalicText = other.ItalicText;
                this.UnderlinedText = other.UnderlinedText;
                this.TextSize = other.TextSize;
                this.TextColor = other.TextColor;
                this.Link = other.Link;
            }
            /// <summary>
            /// Any size below MINIMAL_TEXT_SIZE, including the -1 default, counts as unset.
            /// </summary>
            public bool IsTextSizeAssigned()
            { return TextSize >= MINIMAL_TEXT_SIZE; }
            public bool IsTextColorAssigned()
            { return !(TextColor.CompareRGB(unsetColor)); }
            public bool IsLinkAssigned()
            { return Link.assigned; }
        }

        /// <summary>
        /// Piece of the raw string with inclusive start and end positions. Positions are shifted
        /// with ApplyOffset when tags are added or removed before them, so they keep pointing at
        /// the same characters.
        /// </summary>
        public abstract class StringPart
        {
            public int StartPosition { get; protected set; }
            public int EndPosition { get; protected set; }
            /// <summary>
            /// Inclusive range, so a part at 3..4 has length 2.
            /// </summary>
            public int Length { get { return EndPosition - StartPosition + 1; } }
            public abstract bool IsTag { get; }
            public abstract bool IsText { get; }

            public StringPart(int startPosition)
            {
                this.StartPosition = startPosition;
            }

            public StringPart(int startPosition, int endPosition)
            {
                this.StartPosition = startPosition;
                this.EndPosition = endPosition;
            }

            public void SetEndPosition(int position)
            {
                EndPosition = position;
            }

            public void ApplyOffset(int offset)
            {
                StartPosition += offset;
                EndPosition += offset;
            }

            public abstract bool HasTagOrProperty(TagType tagType);
            public abstract bool HasTagOrPropertyWithArgument(TagType tagType, string argument);
            public abstract bool EqualsToTag(TagType tagType);
            public abstract bool IsSameTagWithDifferentArgument(TagType tagType, string argument);
            public abstract bool HasTextPropertyWithDifferentArgument(TagType tagType, string argument);
            public abstract string GetArgument(TagType tagType);
        }

        /// <summary>
        /// Start and End are an inclusive raw-string range used for parsing; VisibleStart,
        /// VisibleEnd, StringStart and StringEnd are positions read from the holder. -1 marks an
        /// unset value.
        /// </summary>
        private class SelectionParams
        {
            public int Start = -1;
            public int End = -1;
            public int VisibleStart = -1;
            public int VisibleEnd = -1;
            public int StringStart = -1;
            public int StringEnd = -1;
            public bool IsEmpty = true;

            public void SetEmptySelection(int caretPosition)
            {
                this.Start = caretPosition;
                this.End = caretPosition;
                IsEmpty = true;
            }

            /// <summary>
            /// End is made inclusive by subtracting one. Example: positions 7 and 3 give Start 3
            /// and End 6, four characters. The visible and string positions come from the holder,
            /// not from the arguments.
            /// </summary>
            public void SetSelection(int pos1, int pos2, InputFieldHolder inputFieldHolder)
            {
                this.Start = Mathf.Min(pos1, pos2);
                this.End = Mathf.Max(pos1 - 1, pos2 - 1);
                this.VisibleStart = inputFieldHolder.GetSelectionAnchorPosition();
                this.VisibleEnd = inputFieldHolder.GetSelectionFocusPosition();
                this.StringStart = inputFieldHolder.GetSelectionStringAnchorPosition();
                this.StringEnd = inputFieldHolder.GetSelectionStringFocusPosition();
                IsEmpty = false;
            }

            public void ResetSelectionOnTextChanged(InputFieldHolder inputFieldHolder)
            {
                Start = -1;
                End = -1;
                this.VisibleStart = inputFieldHolder.GetSelectionAnchorPosition();
                this.VisibleEnd = inputFieldHolder.GetSelectionFocusPosition();
                this.StringStart = inputFieldHolder.GetSelectionStringAnchorPosition();
                this.StringEnd = inputFieldHolder.GetSelectionStringFocusPosition();
                IsEmpty = StringStart == StringEnd;
            }

            /// <summary>
            /// Clears raw and string positions but keeps the visible ones, which
            /// TryRecoverSelection reads next.
            /// </summary>
            public void ResetSelectionIndexes()
            {
                Start = -1;
                End = -1;
                StringStart = -1;
                StringEnd = -1;
            }

            private void ResetVisibleSelectionIndexes()
            {
                VisibleStart = -1;
                VisibleEnd = -1;
            }

            public bool IsVisibleSelectionEmpty()
            {
                return VisibleStart == VisibleEnd;
            }

            /// <summary>
            /// Covers every raw character including tags; FindTextBorders later moves the ends onto
            /// text. Visible positions become -1, so TryRecoverSelection will not restore a range.
            /// </summary>
            public void SelectWholeText(int textLength)
            {
                Start = 0;
                End = textLength - 1;
                ResetVisibleSelectionIndexes();
            }

            public void PrintSelectionRange()
            {
                Debug.Log(string.Format("Selection start: {0}, end: {1}", Start, End));
            }

            public override string ToString()
            {
                return string.Format("Selection start: {0}, end: {1}, visible start: {2}, visible end: {3}",
                    Start, End, VisibleStart, VisibleEnd);
            }
        }

        /// <summary>
        /// Working state for one tag edit: the parts list and the part indices of the first and
        /// last selected text, which InsertTag and RemovePart keep current as the list changes.
        /// </summary>
        private class TagSetterDetails
        {
            public readonly List<StringPart> Parts;
            public int PartOfStartSelection;
            public int PartOfEndSelection;
            public readonly TagType OpeningTag;
            public readonly TagType ClosingTag;

            public TagSetterDetails(List<StringPart> parts, int partOfStartSelection, int partOfEndSelection, TagType openingTag, TagType closingTag)
            {
                Parts = parts;
                PartOfStartSelection = partOfStartSelection;
                PartOfEndSelection = partOfEndSelection;
                OpeningTag = openingTag;
                ClosingTag = closingTag;
            }

            /// <summary>
            /// Inclusive count, so a range from part 2 to part 4 holds 3 parts.
            /// </summary>
            public int SelectedPartsCount
            { get { return PartOfEndSelection - PartOfStartSelection + 1; } }
            public virtual (TagType type, string tag) GetTag(bool opening)
            {
                var type = opening ? OpeningTag : ClosingTag;
                return (type, GetTagByType(type));
            }
        }

        /// <summary>
        /// Adds the argument written into opening tags; GetTag uses it, while
        /// GetTagWithCustomArgument takes another one.
        /// </summary>
        private class ArgumentedTagSetterDetails : TagSetterDetails
        {
            public string Argument;

            public ArgumentedTagSetterDetails(List<StringPart> parts, int partOfStartSelection, int partOfEndSelection, TagType openingTag, TagType closingTag, string argument)
                : base(parts, partOfStartSelection, partOfEndSelection, openingTag, closingTag)
            {
                this.Argument = argument;
            }

            public override (TagType type, string tag) GetTag(bool opening)
            {
                var type = opening ? OpeningTag : ClosingTag;
                return (type, GetTagByType(type, Argument));
            }

            public (TagType type, string tag) GetTagWithCustomArgument(bool opening, string arg)
            {
                var type = opening ? OpeningTag : ClosingTag;
                return (type, GetTagByType(type, arg));
            }
        }

        /// <summary>
        /// Builds the literal tag text; only the size, color and link openings use the argument.
        /// Example: SizeOpen with "18" gives "&lt;size=18&gt;", and LinkOpen with "5" gives
        /// LINK_OPEN_PART followed by 5, a quote and a bracket.
        /// </summary>
        private static string GetTagByType(TagType type, string argument = "")
        {
            switch (type)
            {
                case TagType.BoldOpen:
                    return BOLD_OPEN;
                case TagType.BoldClose:
                    return BOLD_CLOSE;
                case TagType.ItalicOpen:
                    return ITALIC_OPEN;
                case TagType.ItalicClose:
                    return ITALIC_CLOSE;
                case TagType.UnderlinedOpen:
                    return UNDERLINE_OPEN;
                case TagType.UnderlinedClose:
                    return UNDERLINE_CLOSE;
                case TagType.SizeOpen:
                    return SIZE_OPEN_PART + argument + CLOSING_BRACKET;
                case TagType.SizeClose:
                    return SIZE_CLOSE;
                case TagType.ColorOpen:
                    return COLOR_OPEN_PART + argument + CLOSING_BRACKET;
                case TagType.ColorClose:
                    return COLOR_CLOSE;
                case TagType.LinkOpen:
                    return LINK_OPEN_PART + argument + CLOSING_BRACKET_FOR_STRING_ARG;
                case TagType.LinkClose:
                    return LINK_CLOSE;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Checks the prefixes in a fixed order and returns the first match. Fixed tags take the
        /// length of their full constant; tags with arguments end at the first closing bracket, or
        /// at the quote and bracket pair for links, and the argument is what lies between its
        /// offset and that end. As a side effect textParams is moved to the state after the tag.
        /// Returns false with a default TagInfo when nothing matches.
        /// </summary>
        private static (bool tagFound, TagInfo tagInfo) GetTagInfoFromRawText(string text, TextParams textParams)
        {
            if (text.StartsWith(BOLD_OPEN_SEARCH))
            {
                textParams.BoldText = true;
                return (true, new TagInfo(TagType.BoldOpen, BOLD_OPEN.Length));
            }
            if (text.StartsWith(BOLD_CLOSE_SEARCH))
            {
                textParams.BoldText = false;
                return (true, new TagInfo(TagType.BoldClose, BOLD_CLOSE.Length));
            }
            if (text.StartsWith(ITALIC_OPEN_SEARCH))
            {
                textParams.ItalicText = true;
                return (true, new TagInfo(TagType.ItalicOpen, ITALIC_OPEN.Length));
            }
            if (text.StartsWith(ITALIC_CLOSE_SEARCH))
            {
                textParams.ItalicText = false;
                return (true, new TagInfo(TagType.ItalicClose, ITALIC_CLOSE.Length));
            }
            if (text.StartsWith(UNDERLINE_OPEN_SEARCH))
            {
                textParams.UnderlinedText = true;
                return (true, new TagInfo(TagType.UnderlinedOpen, UNDERLINE_OPEN.Length));
            }
            if (text.StartsWith(UNDERLINE_CLOSE_SEARCH))
            {
                textParams.UnderlinedText = false;
                return (true, new TagInfo(TagType.UnderlinedClose, UNDERLINE_CLOSE.Length));
            }
            if (text.StartsWith(SIZE_OPEN_SEARCH))
            {
                // Example: for "<size=18>" the first '>' is at 8, so the tag is 9 long and the
                // argument is the 2 characters from 6, "18".
                int tagLength = text.IndexOf(CLOSING_BRACKET) + 1;
                string arg = text.Substring(ARG_POS_IN_SIZE, tagLength - ARG_POS_IN_SIZE - 1);
                textParams.TextSize = int.Parse(arg);
                return (true, new TagInfo(TagType.SizeOpen, tagLength, arg));
            }
            if (text.StartsWith(SIZE_CLOSE_SEARCH))
            {
                textParams.TextSize = -1;
                return (true, new TagInfo(TagType.SizeClose, SIZE_CLOSE.Length));
            }
            if (text.StartsWith(COLOR_OPEN_SEARCH))
            {
                // Same scheme with the argument at 7; "<color=abc>" gives length 11 and argument
                // "abc".
                int length = text.IndexOf(CLOSING_BRACKET) + 1;
                string arg = text.Substring(ARG_POS_IN_COLOR, length - ARG_POS_IN_COLOR - 1);
                textParams.TextColor = ColorHelper.HexToColor(arg);
                return (true, new TagInfo(TagType.ColorOpen, length, arg));
            }
            if (text.StartsWith(COLOR_CLOSE_SEARCH))
            {
                textParams.TextColor = unsetColor;
                return (true, new TagInfo(TagType.ColorClose, COLOR_CLOSE.Length));
            }
            if (text.StartsWith(LINK_OPEN_SEARCH))
            {
                // Example: for a link opening with argument "5", the quote and bracket pair is
                // found at 24, so the part is 26 long, covering both the mark and link tags, and
                // the argument is the 1 character from 23.
                int quotationMarkLength = CLOSING_BRACKET_FOR_STRING_ARG.Length;

                var tagLength = text.IndexOf(CLOSING_BRACKET_FOR_STRING_ARG, System.StringComparison.OrdinalIgnoreCase) + quotationMarkLength;
                var arg = text.Substring(ARG_POS_IN_LINK, tagLength - ARG_POS_IN_LINK - quotationMarkLength);
                textParams.Link = (true, arg);
                return (true, new TagInfo(TagType.LinkOpen, tagLength, arg));
            }
            if (text.StartsWith(LINK_CLOSE_SEARCH))
            {
                // The part spans the whole LINK_CLOSE length, so the mark close that follows the
                // link close is consumed with it.
                textParams.Link = (false, string.Empty);
                return (true, new TagInfo(TagType.LinkClose, LINK_CLOSE.Length));
            }
            return (false, new TagInfo());
        }

        /// <summary>
        /// Works from the current selection, which FindTextBorders may adjust. A selection that
        /// starts at the first part or ends at the last cannot sit between two tags and reports no
        /// link. Otherwise it walks left from the part before the selection: a link close met first
        /// means no link, while a link open starts a forward search for its close, abandoned if
        /// another link open comes first. The returned positions are part-list indices, not string
        /// offsets, and the closing index stays -1 if no close is found.
        /// </summary>
        public (bool linkDetected, int linkId, int startPosition, int endPosition) TryDetectLink()
        {
            if (TextIsEmpty())
            {
                return (false, -1, -1, -1);
            }

            var parts = DecomposeString(inputFieldHolder.GetText());
            int currentPartStart;
            int currentPartEnd;
            (currentPartStart, currentPartEnd) = FindTextBorders(parts);

            if (currentPartStart == 0 || currentPartEnd == parts.Count - 1)
            {
                return (false, -1, -1, -1);
            }

            for (int i = currentPartStart - 1; i >= 0; i--)
            {
                if (parts[i].IsTag && parts[i].EqualsToTag(TagType.LinkClose))
                {
                    return (false, -1, -1, -1);
                }
                if (parts[i].IsTag && parts[i].EqualsToTag(TagType.LinkOpen))
                {
                    int openingIndex = i;
                    int closingIndex = -1;

                    for (int j = currentPartStart + 1; j < parts.Count; j++)
                    {
                        if (parts[j].IsTag && parts[j].EqualsToTag(TagType.LinkOpen))
                        {
                            return (false, -1, -1, -1);
                        }
                        if (parts[j].IsTag && parts[j].EqualsToTag(TagType.LinkClose))
                        {
                            closingIndex = j;
                            break;
                        }
                    }
                    string arg = parts[i].GetArgument(TagType.LinkOpen);
                    int linkId;
                    // A non-numeric argument is logged and ends the search with no link.
                    if (int.TryParse(arg, out linkId))
                    {
                        return (true, linkId, openingIndex, closingIndex);
                    }
                    else
                    {
                        Debug.LogError("Could not parse link argument: " + arg);
                        break;
                    }
                }
            }
            return (false, -1, -1, -1);
        }

        /// <summary>
        /// Re-parses the current text so indices from TryDetectLink name the same parts, then
        /// rebuilds the string without the opening and closing parts, keeping what lies between.
        /// Example: "a", a 3-character opening at 1..3, "bc", a 4-character closing at 6..9 and
        /// "d": cutting the opening leaves 8 characters, the first 6 - 3 = 3 are "abc", and from 9
        /// - 3 + 1 = 7 on is "d", giving "abcd".
        /// </summary>
        public void DeleteTag(int openingPartIndex, int closingPartIndex)
        {
            var parts = DecomposeString(inputFieldHolder.GetText());

            string textBeforeTag = inputFieldHolder.GetSubstring(0, parts[openingPartIndex].StartPosition);
            string textAfterTag = inputFieldHolder.GetSubstring(parts[openingPartIndex].EndPosition + 1);
            string textBetweenStartingAndEndingTag = textBeforeTag + textAfterTag;
            string textBetweenTags = textBetweenStartingAndEndingTag.Substring(0, parts[closingPartIndex].StartPosition - parts[openingPartIndex].Length);
            string textAfterEndingTag = "";
            // Skips the tail when the closing tag ends the string.
            if (textBetweenStartingAndEndingTag.Length > parts[closingPartIndex].EndPosition - parts[openingPartIndex].Length + 1)
            {
                textAfterEndingTag = textBetweenStartingAndEndingTag.Substring(parts[closingPartIndex].EndPosition - parts[openingPartIndex].Length + 1);
            }
            string finalText = textBetweenTags + textAfterEndingTag;
            inputFieldHolder.SetText(finalText);
        }

        /// <summary>
        /// Every user action is reported here with the fixed location and a readable description,
        /// before any change is attempted.
        /// </summary>
        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
