// Stand-in for the Unity engine's UI: Text, a graphic holding a string; its preferred size is a plain estimate from the characters.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        /// <summary>Height of one line as a share of the font size.</summary>
        private const float LineHeightRatio = 1.2f;

        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle;

        public virtual string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public Font font { get => m_Font; set => m_Font = value; }
        public int fontSize { get => m_FontSize; set => m_FontSize = value; }
        public FontStyle fontStyle { get => m_FontStyle; set => m_FontStyle = value; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>Longest line times the font's advance per character.</summary>
        public virtual float preferredWidth => TextMeasure.LongestLine(m_Text) * m_FontSize * Font.AdvanceRatio;

        public virtual float preferredHeight => TextMeasure.LineCount(m_Text) * m_FontSize * LineHeightRatio;
    }

    internal static class TextMeasure
    {
        public static int LongestLine(string text)
        {
            int longest = 0;
            foreach (string line in (text ?? "").Split('\n'))
            {
                longest = Mathf.Max(longest, line.Length);
            }
            return longest;
        }

        public static int LineCount(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length;
        }
    }
}
