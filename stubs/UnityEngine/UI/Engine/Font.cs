// Stand-in for the Unity engine's UI: Font, FontStyle and CharacterInfo, with a plain fixed-ratio glyph advance.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public struct CharacterInfo
    {
        public int advance;
    }

    /// <summary>No glyphs are rasterised: every character advances by 0.6 of the font size (wider when bold).</summary>
    public class Font : Object
    {
        public const float AdvanceRatio = 0.6f;

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal)
        {
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            float ratio = style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? AdvanceRatio * 1.1f : AdvanceRatio;
            info = new CharacterInfo { advance = Mathf.RoundToInt(size * ratio) };
            return true;
        }
    }
}
