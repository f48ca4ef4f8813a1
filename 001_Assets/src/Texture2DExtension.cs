/*
 * Produces new textures from existing ones by compositing an overlay onto a base, resizing on the
 * GPU, rotating a quarter turn, or tests for all-black pixels. Resizing goes through a temporary
 * RenderTexture in the width-and-height overload, which both the long-side overload and
 * OverlayAndGlueTexture2D call.
 */
using UnityEngine;

public static class Texture2DExtension
{
    public static Texture2D OverlayAndGlueTexture2D(this Texture2D texture2D, Texture2D overlayingTexture2D)
    {
        Texture2D combination = new Texture2D(texture2D.width, texture2D.height);

        combination.SetPixels(texture2D.GetPixels());

        // The overlay is scaled so its long side equals the base width, reduced further if it is
        // taller than the base, then centered along the other axis.
        overlayingTexture2D = ResizeToRecommendedParameters(overlayingTexture2D, combination.width);
        if (overlayingTexture2D.height > combination.height)
            overlayingTexture2D = ResizeToRecommendedParameters(overlayingTexture2D, overlayingTexture2D.width * combination.height / overlayingTexture2D.height, combination.height);

        int widthOffset = 0;
        int heightOffset = 0;

        // Equal widths mean the overlay was wider than tall, so it is centered vertically;
        // otherwise it is centered horizontally. The overlay always fits within the base.
        if (combination.width == overlayingTexture2D.width)
            heightOffset = (combination.height - overlayingTexture2D.height) / 2;
        else
            widthOffset = (combination.width - overlayingTexture2D.width) / 2;

        for (int x = 0; x < overlayingTexture2D.width; x++)
            for (int y = 0; y < overlayingTexture2D.height; y++)
            {
                Color color = overlayingTexture2D.GetPixel(x, y);
                // Fully transparent pixels are skipped, and any other pixel replaces the base
                // pixel outright, with no blending.
                if (color.a > 0)
                {
                    combination.SetPixel(x + widthOffset, y + heightOffset, color);
                }
            }
        combination.Apply(true);
        return combination;
    }

    //Not Original sample https://docs.unity3d.com/ru/current/ScriptReference/Graphics.Blit.html
    public static Texture2D ResizeToRecommendedParameters(this Texture2D texture2D, int longSide)
    {
        int width;
        int height;
        float ratio = texture2D.width * 1f / texture2D.height;

        // The longer side gets longSide and the other follows the aspect ratio, truncated, so
        // 1920x1080 with 512 gives 512x288. Square textures take the else branch.
        if (texture2D.width > texture2D.height)
        {
            width = longSide;
            height = (int)(longSide / ratio);
        }
        else
        {
            height = longSide;
            width = (int)(longSide * ratio);
        }

        return ResizeToRecommendedParameters(texture2D, width, height);
    }

    public static Texture2D ResizeToRecommendedParameters(this Texture2D texture2D, int width, int height)
    {
        var dst = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
        var rt = new RenderTexture(width, height, 16);
        // The previous active render target is restored and rt is released after reading.
        var previous = RenderTexture.active;
        RenderTexture.active = rt;
        // Blit scales the source to the render texture's size, which performs the resize, and
        // ReadPixels then copies from the active target.
        Graphics.Blit(texture2D, rt);
        dst.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        RenderTexture.active = previous;
        rt.Release();
        // Keeping the texture readable matters because OverlayAndGlueTexture2D calls GetPixel on
        // the resized result.
        dst.Apply(true, false);
        return dst;
    }

    // https://answers.unity.com/questions/943061/editing-for-texture2d-to-be-half-size-image-vertic.html
    public static Texture2D RotateTexture(this Texture2D originalTexture, bool clockwise)
    {
        Color32[] original = originalTexture.GetPixels32();
        Color32[] rotated = new Color32[original.Length];
        int w = originalTexture.width;
        int h = originalTexture.height;

        int iRotated, iOriginal;

        for (int j = 0; j < h; ++j)
        {
            for (int i = 0; i < w; ++i)
            {
                // Source pixel (i, j) goes to row i and column h-1-j of the h-wide output, so
                // width and height swap.
                iRotated = (i + 1) * h - j - 1;
                // With clockwise, the source is read from the point-reflected index, which turns
                // the result a further 180 degrees.
                iOriginal = clockwise ? original.Length - 1 - (j * w + i) : j * w + i;
                rotated[iRotated] = original[iOriginal];
            }
        }

        Texture2D rotatedTexture = new Texture2D(h, w);
        rotatedTexture.SetPixels32(rotated);
        rotatedTexture.Apply();
        return rotatedTexture;
    }

    public static bool IsBlack(this Texture2D texture)
    {
        foreach (Color pixel in texture.GetPixels())
        {
            // Any pixel other than opaque black, transparent black included, makes this false.
            if (pixel != Color.black)
                return false;
        }
        return true;
    }
}
