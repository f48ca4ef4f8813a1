/*
 * Converts between text and QR images. Encode builds a 256-pixel module matrix, paints it into a
 * texture and resizes it. Both Decode overloads read RGBA pixels from a camera or a texture and
 * pass them to one shared ZXing reader. Decode returns null when the reader throws and an empty
 * string when no code is found.
 */
using System;
using UnityEngine;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

public class QRCodeGenerator
{
    private const int CREATE_QR_CODE_SIDE_SIZE = 256;
    private static readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric();

    public static Texture2D Encode(string text, int sideSize)
    {
        // The symbol is always rendered at 256×256 whatever sideSize is; sideSize only reaches the
        // final resize.
        var matrix = new MultiFormatWriter().encode(text, BarcodeFormat.QR_CODE, CREATE_QR_CODE_SIDE_SIZE, CREATE_QR_CODE_SIDE_SIZE,
            new QrCodeEncodingOptions { Width = CREATE_QR_CODE_SIDE_SIZE, Height = CREATE_QR_CODE_SIDE_SIZE }.Hints);
        var texture = new Texture2D(CREATE_QR_CODE_SIDE_SIZE, CREATE_QR_CODE_SIDE_SIZE);

        texture.SetPixels32(ToPixels(matrix));
        texture.Apply();
        return texture.ResizeToRecommendedParameters(sideSize);
    }

    public static string Decode(WebCamTexture texture)
    {
        return Decode(texture.GetPixels32(), texture.width, texture.height);
    }

    public static string Decode(Texture2D texture)
    {
        return Decode(texture.GetPixels32(), texture.width, texture.height);
    }

    private static string Decode(Color32[] pixels, int width, int height)
    {
        Result result;
        try
        {
            // RGBA32 tells the luminance source to read four bytes per pixel, which is the layout
            // ToBytes produces.
            result = reader.Decode(new RGBLuminanceSource(ToBytes(pixels), width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
        catch
        (Exception e)
        {
            Debug.Log($"Failed decode pixels: {e.Message}");
            return null;
        }

        return result == null ? "" : result.Text;
    }

    /// <summary>
    /// Rows of the code from the top, black on white.
    /// </summary>
    private static Color32[] ToPixels(BitMatrix matrix)
    {
        var pixels = new Color32[matrix.Width * matrix.Height];
        // Indexing is row-major: with width 256, module (x 3, y 2) lands at 2*256+3 = 515.
        for (int y = 0; y < matrix.Height; y++)
            for (int x = 0; x < matrix.Width; x++)
                pixels[y * matrix.Width + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
        return pixels;
    }

    private static byte[] ToBytes(Color32[] pixels)
    {
        var bytes = new byte[pixels.Length * 4];
        for (int i = 0; i < pixels.Length; i++)
        {
            bytes[i * 4] = pixels[i].r;
            bytes[i * 4 + 1] = pixels[i].g;
            bytes[i * 4 + 2] = pixels[i].b;
            bytes[i * 4 + 3] = pixels[i].a;
        }
        return bytes;
    }
}
