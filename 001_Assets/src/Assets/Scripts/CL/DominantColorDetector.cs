using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public static class DominantColorDetector
    {
        public static Color GetDominantColor(Sprite sprite)
        {
            // Only every n-th pixel is read. So we reduce amount of calculations.
            const int compression = 4;

            // get color data
            Color32[] pixels = sprite.texture.GetPixels32();

            // here we will count color occurances 
            Dictionary<int, int> colorCount = new Dictionary<int, int>();

            // iterate over compressed pixels and do calculations
            for (int i = 0; i < pixels.Length; i += compression)
            {
                // Reading every 4th array index samples about a quarter of the pixels, and a whole
                // texture is read, not just the sprite's rect.
                var p = pixels[i];

                // skip transparent pixels
                if (p.a < 32) continue;

                // compress colors to 32k (32 levels per channel) to make color easier countable
                p.r = (byte)((p.r >> 3) << 3);
                // Clearing the low 3 bits groups similar shades, for example 205 and 200 both
                // become 200.
                p.g = (byte)((p.g >> 3) << 3);
                p.b = (byte)((p.b >> 3) << 3);

                // merge channels
                int color = (p.r << 16) | (p.g << 8) | p.b;

                // Ties keep whichever color Aggregate meets first, which depends on dictionary
                // order.
                if (colorCount.TryGetValue(color, out int count))
                    // color already in dictionary
                    colorCount[color] = count + 1;
                else
                    // we met color for the first time
                    colorCount[color] = 1;
            }

            // if we read empty texture
            if (colorCount.Count == 0) return Color.black;

            // find color with max count
            int maxKey = colorCount.Aggregate((a, b) => a.Value > b.Value ? a : b).Key;

            // convert compressed color into sRGB
            byte r = (byte)((maxKey >> 16) & 0xFF);
            // The result is the bucket's lower bound, for example 200 rather than a value up to
            // 207.
            byte g = (byte)((maxKey >> 8) & 0xFF);
            byte b = (byte)(maxKey & 0xFF);

            return new Color32(r, g, b, 255);
        }
    }
}
