using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Colours as hex text ("#RRGGBB" or "#RRGGBBAA", the '#' optional), as rich-text tags use them.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Text that is not 6 or 8 hex digits gives white.
        /// </summary>
        public static Color HexToColor(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return Color.white;
            }

            if (hex.Length == 6)
            {
                value = value << 8 | 0xFF;
            }

            return new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// "#RRGGBB", with the alpha byte added when the colour is not opaque.
        /// </summary>
        public static string ToHex(Color32 color)
        {
            string hex = "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            return color.a == 255 ? hex : hex + color.a.ToString("X2");
        }
    }
}
