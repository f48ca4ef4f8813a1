// Stand-in for NativeGallery (yasirkula), the device's photo gallery: the picker answers at once with the path a test
// put in NextPickedPath (taken once), or null (cancelled); images are loaded and encoded with the engine's ImageConversion (PNG only).
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public enum MediaType { Image = 1, Video = 2, Audio = 4 }

    public delegate void MediaPickCallback(string path);

    /// <summary>What the next pick answers (set by a test); null: the user cancelled.</summary>
    public static string NextPickedPath { get; set; }

    public static Permission GetMixedMediaFromGallery(MediaPickCallback callback, MediaType mediaTypes, string title = "")
    {
        var path = NextPickedPath;
        NextPickedPath = null;
        callback?.Invoke(path);
        return Permission.Granted;
    }

    /// <summary>Loads the image; one larger than maxSize on a side is scaled down to fit. Null when it can't be read.</summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath)) return null;
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
        if (!texture.LoadImage(File.ReadAllBytes(imagePath))) return null;
        int longest = Mathf.Max(texture.width, texture.height);
        if (maxSize > 0 && longest > maxSize)
        {
            float scale = (float)maxSize / longest;
            int w = Mathf.Max(1, Mathf.RoundToInt(texture.width * scale)), h = Mathf.Max(1, Mathf.RoundToInt(texture.height * scale));
            var scaled = new Texture2D(w, h, TextureFormat.RGBA32, generateMipmaps, linearColorSpace);
            var pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = texture.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
            scaled.SetPixels(pixels);
            scaled.Apply();
            texture = scaled;
        }
        if (markTextureNonReadable) texture.Apply(false, true);
        return texture;
    }

    // The engine stand-in has no JPEG encoder, so a JPEG request gets PNG bytes (every reader here tells them by signature).
    public static byte[] GetTextureBytes(Texture2D texture, bool isJpeg) => texture.EncodeToPNG();
}
