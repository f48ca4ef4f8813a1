/*
 * Hands out colors from a fixed palette shared by all instances, in order, and takes them back in
 * reverse order, using one counter per instance.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ColorDispenser
    {
        // change this to adjust the number of colors available in the color dispenser
        private static Color32[] colors = new Color32[]
        {
            new Color32(31, 76, 0, 255),     // green
            new Color32(41, 43, 151, 255),   // blue
            new Color32(142, 28, 235, 255),  // purple
            new Color32(60, 193, 211, 255),  // cyan
            new Color32(0, 0, 0, 255),       // black
            new Color32(235, 104, 28, 255),  // orange
            new Color32(202, 58, 111, 255),  // magenta
            new Color32(236, 196, 0, 255),   // yellow
            new Color32(0, 236, 68, 255),    // lime
        };

        private const int DEFAULT_COLOR = 0;
        private int currentColorID;

        /// <summary>
        /// Returns the next palette entry and advances the counter. Once all nine entries are
        /// taken, it keeps returning the first one (green) without advancing. Example: three calls
        /// give green, then blue, then purple.
        /// </summary>
        public Color GetColor()
        {
            if (currentColorID < colors.Length)
            {
                return colors[currentColorID++];
            }
            return colors[DEFAULT_COLOR];
        }

        /// <summary>
        /// Only steps the counter back. So after green, blue and purple have been handed out, one
        /// release makes the next GetColor return purple again, whichever color was actually freed.
        /// </summary>
        public void ReleaseColor()
        {
            currentColorID--;

            if (currentColorID < 0)
            {
                Debug.LogError("Current color ID is out of range.");
                currentColorID = DEFAULT_COLOR;
            }
        }
    }

}
