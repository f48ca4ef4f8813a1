using UnityEngine;

public static class TextureExtension
{
    /// <summary>
    /// Copies through a temporary RenderTexture, which is released afterwards. The result is RGB24, so
    /// alpha is dropped.
    /// </summary>
    public static Texture2D ToTexture2D(this Texture texture)
    {
        RenderTexture renderTexture = new RenderTexture(texture.width, texture.height, 0);
        Graphics.Blit(texture, renderTexture);
        Texture2D texture2D = new Texture2D(texture.width, texture.height,TextureFormat.RGB24,false);
        // The previous active render target is saved and restored around ReadPixels.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        texture2D.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture2D.Apply();
        RenderTexture.active = previous;
        renderTexture.Release();
        return texture2D;
    }
}
