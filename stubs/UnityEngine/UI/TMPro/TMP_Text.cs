// Stand-in for TextMeshPro: TMP_Text and TextMeshProUGUI, a graphic holding a rich text; its preferred size is a plain estimate from the visible characters.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>Height of one line as a share of the font size.</summary>
        private const float LineHeightRatio = 1.2f;
        private static readonly Regex Tag = new Regex("<[^>]*>");
        private static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>");

        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] private HorizontalAlignmentOptions m_HorizontalAlignment = HorizontalAlignmentOptions.Left;
        [SerializeField] private VerticalAlignmentOptions m_VerticalAlignment = VerticalAlignmentOptions.Top;
        [SerializeField] private bool m_isRichText = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= "";
                if (m_text == value) return;
                m_text = value;
                SetVerticesDirty();
            }
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public HorizontalAlignmentOptions horizontalAlignment { get => m_HorizontalAlignment; set => m_HorizontalAlignment = value; }
        public VerticalAlignmentOptions verticalAlignment { get => m_VerticalAlignment; set => m_VerticalAlignment = value; }
        public bool richText { get => m_isRichText; set => m_isRichText = value; }

        /// <summary>The text as shown: without its rich text tags when rich text is on.</summary>
        public string GetParsedText() => m_isRichText ? Tag.Replace(m_text, "") : m_text;

        /// <summary>Longest shown line times the advance per character (as in the Font stand-in).</summary>
        public float preferredWidth => TextMeasure.LongestLine(GetParsedText()) * m_fontSize * Font.AdvanceRatio;

        public float preferredHeight => TextMeasure.LineCount(GetParsedText()) * m_fontSize * LineHeightRatio;

        /// <summary>The links of the text, in order; nothing is laid out, so no character geometry.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var info = new TMP_TextInfo();
                if (m_isRichText)
                {
                    foreach (Match match in LinkTag.Matches(m_text))
                    {
                        info.linkInfo.Add(new TMP_LinkInfo(match.Groups[1].Value));
                    }
                }
                return info;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
