// Stand-in for TextMeshPro: the style and alignment enums of TMP_Text.
namespace TMPro
{
    /// <summary>
    /// TextMeshPro's FontStyles also has Strikethrough, SmallCaps and more.
    /// </summary>
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }

    public enum HorizontalAlignmentOptions
    {
        Left = 1,
        Center = 2,
        Right = 4,
        Justified = 8,
        Flush = 16,
        Geometry = 32
    }

    public enum VerticalAlignmentOptions
    {
        Top = 256,
        Middle = 512,
        Bottom = 1024,
        Baseline = 2048,
        Geometry = 4096,
        Capline = 8192
    }
}
