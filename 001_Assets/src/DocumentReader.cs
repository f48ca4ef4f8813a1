using PdfiumViewer;
using UnityEngine;

public abstract class DocumentReader
{
    public abstract int GetPageCount();
    public abstract (Texture2D, Vector2) GetPageAsTexture(int page);
    public abstract void Dispose();
}

public class PdfReader : DocumentReader
{
    private PdfDocument document;

    /// <summary>
    /// Render resolution; the texture size in pixels scales with this value.
    /// </summary>
    private const int DPI = 200;

    public PdfReader(string path)
    {
        document = PdfDocument.Load(path);
    }

    public override int GetPageCount()
    {
        return document.PageCount;
    }

    /// <summary>
    /// Returns the rendered texture and the page size as PdfiumViewer reports it, not in pixels.
    /// </summary>
    public override (Texture2D, Vector2) GetPageAsTexture(int page)
    {
        if (page >= GetPageCount() || page < 0)
            throw new System.ArgumentOutOfRangeException("pdf page is out of range");
        
        var size = document.PageSizes[page];
        using (var image = document.Render(page, DPI, DPI, false))
        {
            return (ImageToTexture(image), new Vector2(size.Width, size.Height));
        }
    }

    public override void Dispose()
    {
        document.Dispose();
    }

    /// <summary>
    /// Copies pixel by pixel with GetPixel and SetPixel, which is slow for large pages.
    /// System.Drawing rows run from the top and Texture2D rows from the bottom, so row y lands on
    /// row Height - 1 - y of the texture.
    /// </summary>
    private Texture2D ImageToTexture(System.Drawing.Image image)
    {
        using (var bitmap = new System.Drawing.Bitmap(image))
        {
            var texture = new Texture2D(bitmap.Width, bitmap.Height);
            
            for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
            {
                var color = bitmap.GetPixel(x, y);
                texture.SetPixel(x, bitmap.Height - 1 - y, new Color32(color.R, color.G, color.B, color.A));
            }
            
            texture.Apply();
            return texture;
        }
    }
}
