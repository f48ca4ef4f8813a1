// Stand-in for the Unity engine's UI: ColorBlock and Navigation, the value settings of a Selectable.
namespace UnityEngine.UI
{
    [System.Serializable]
    public struct ColorBlock
    {
        /// <summary>
        /// Unity's also has selectedColor, colorMultiplier and fadeDuration.
        /// </summary>
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    [System.Serializable]
    public struct Navigation
    {
        [System.Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        /// <summary>
        /// Unity's Navigation also holds explicit selectOn targets.
        /// </summary>
        public Mode mode { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
}
