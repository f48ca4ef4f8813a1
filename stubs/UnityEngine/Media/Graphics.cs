// Stand-in for the Unity engine: Graphics.Blit and GL.Clear on render targets that hold pixels (no drawing).
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        // Copies the source, scaled to the destination by nearest pixel, and makes the destination active.
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (dest == null || source == null) return;
            Color32[] src = source.ReadAllPixels();
            Color32[] dst = dest.ReadAllPixels();
            int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
            if (src == null || src.Length < sw * sh || sw == 0 || sh == 0) return;
            for (int y = 0; y < dh; y++)
            {
                int sy = Math.Min(sh - 1, y * sh / dh);
                for (int x = 0; x < dw; x++) dst[y * dw + x] = src[sy * sw + Math.Min(sw - 1, x * sw / dw)];
            }
        }

        // A material's shader is not run: the copy is made as without one.
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest);

    }

    public static class GL
    {
        // Clears the active render target's colour (depth is not kept).
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) => Clear(clearDepth, clearColor, backgroundColor, 1f);

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            RenderTexture target = RenderTexture.active;
            if (!clearColor || target == null) return;
            Array.Fill(target.ReadAllPixels(), (Color32)backgroundColor);
        }
    }
}
