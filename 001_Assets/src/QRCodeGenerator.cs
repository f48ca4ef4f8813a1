using System;
using UnityEngine;
using ZXing;
using ZXing.QrCode;

/// <summary>
/// Builds QR textures from text and reads QR content back from camera or texture pixels.
/// </summary>
public class QRCodeGenerator
{
    private const int CREATE_QR_CODE_SIDE_SIZE = 256;
    private static readonly IBarcodeReader reader = new BarcodeReader();

    public static Texture2D Encode(string text, int sideSize)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Width = CREATE_QR_CODE_SIDE_SIZE,
                Height = CREATE_QR_CODE_SIDE_SIZE
            }
        };
        // The QR is always rendered at 256 by 256 and only then resized to sideSize.
        var texture = new Texture2D(CREATE_QR_CODE_SIDE_SIZE, CREATE_QR_CODE_SIDE_SIZE);

        texture.SetPixels32(writer.Write(text));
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

    /// <summary>
    /// Returns null when ZXing throws, and an empty string when nothing was found, so callers can
    /// tell the two apart.
    /// </summary>
    private static string Decode(Color32[] pixels, int width, int height)
    {
        Result result;
        try
        {
            result = reader.Decode(pixels, width, height);
        }
        catch
        (Exception e)
        {
            Debug.Log($"Failed decode pixels: {e.Message}");
            return null;
        }

        return result == null ? "" : result.Text;
    }
}
