// Stand-in for PdfiumViewer (and the few System.Drawing Image/Bitmap members its caller uses, since System.Drawing.Common
// does not run on Linux): page count and sizes come from poppler's `pdfinfo` where installed, else from the file's own
// page objects; pages are rendered by poppler's `pdftoppm` where installed (otherwise Render throws).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfiumViewer
{
    public class PdfException : Exception
    {
        public PdfException(string message) : base(message) { }
    }

    public class PdfDocument : IDisposable
    {
        private readonly string path;
        private readonly List<SizeF> pageSizes;

        /// <summary>Sizes of the pages in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes => pageSizes.AsReadOnly();
        public int PageCount => pageSizes.Count;

        private PdfDocument(string path, List<SizeF> sizes)
        {
            this.path = path;
            pageSizes = sizes;
        }

        public static PdfDocument Load(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("PDF file not found.", path);
            var sizes = ExternalTool.Find("pdfinfo") != null ? SizesFromPdfInfo(path) : SizesFromFile(File.ReadAllBytes(path));
            if (sizes.Count == 0) throw new PdfException("Unable to read the pages of " + path);
            return new PdfDocument(path, sizes);
        }

        private static List<SizeF> SizesFromPdfInfo(string path)
        {
            var sizes = new List<SizeF>();
            if (ExternalTool.Run("pdfinfo", new[] { "-f", "1", "-l", "100000", path }, out var output, out var error) != 0)
                throw new PdfException(error.Trim());
            foreach (Match m in Regex.Matches(output, @"^Page\s+\d+\s+size:\s+([\d.]+)\s+x\s+([\d.]+)", RegexOptions.Multiline))
                sizes.Add(new SizeF(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)));
            return sizes;
        }

        // Uncompressed page objects: each /Type /Page with its own /MediaBox, or the one of its /Pages parent (inherited).
        private static List<SizeF> SizesFromFile(byte[] data)
        {
            var sizes = new List<SizeF>();
            var inherited = new SizeF(612, 792);
            // Only objects written out as plain text are read, so pages held in compressed object
            // streams give no sizes here (Load then throws PdfException), whereas PDFium reads
            // them. A page without its own /MediaBox takes the box of the last /Pages object read
            // before it in the file, or 612 by 792 points if none came first, rather than
            // following the page tree as PDFium does.
            foreach (Match obj in Regex.Matches(Encoding.Latin1.GetString(data), @"\bobj\b(.*?)\bendobj\b", RegexOptions.Singleline))
            {
                var body = obj.Groups[1].Value;
                var box = Regex.Match(body, @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
                float F(int g) => float.Parse(box.Groups[g].Value, CultureInfo.InvariantCulture);
                SizeF? size = box.Success ? new SizeF(F(3) - F(1), F(4) - F(2)) : null;
                if (Regex.IsMatch(body, @"/Type\s*/Pages\b")) inherited = size ?? inherited;
                else if (Regex.IsMatch(body, @"/Type\s*/Page\b")) sizes.Add(size ?? inherited);
            }
            return sizes;
        }

        /// <summary>Renders a page (0-based) at the given resolution through pdftoppm.</summary>
        public Image Render(int page, float dpiX, float dpiY, bool forPrinting)
        {
            // forPrinting is ignored in this stub; PdfiumViewer passes it on to PDFium as the
            // print rendering flag.
            if (page < 0 || page >= PageCount) throw new ArgumentOutOfRangeException(nameof(page));
            if (ExternalTool.Find("pdftoppm") == null) throw new PdfException("pdftoppm (poppler-utils) is not installed on this machine.");
            var prefix = Path.Combine(Path.GetTempPath(), "pdfpage-" + Guid.NewGuid().ToString("N"));
            var n = (page + 1).ToString(CultureInfo.InvariantCulture);
            try
            {
                var args = new[] { "-f", n, "-l", n, "-rx", dpiX.ToString(CultureInfo.InvariantCulture), "-ry", dpiY.ToString(CultureInfo.InvariantCulture), "-singlefile", path, prefix };
                if (ExternalTool.Run("pdftoppm", args, out _, out var error) != 0) throw new PdfException(error.Trim());
                return Bitmap.FromPpm(File.ReadAllBytes(prefix + ".ppm"));
            }
            finally
            {
                if (File.Exists(prefix + ".ppm")) File.Delete(prefix + ".ppm");
            }
        }

        /// <summary>
        /// Does nothing here, as no native document is held; PdfiumViewer's Dispose closes the
        /// PDFium document.
        /// </summary>
        public void Dispose() { }
    }
}

namespace System.Drawing
{
    public abstract class Image : IDisposable
    {
        // ARGB, rows from the top.
        internal int[] pixels;
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        /// <summary>
        /// Only drops the pixel array; System.Drawing's Image frees its GDI+ image.
        /// </summary>
        public void Dispose() => pixels = null;
    }

    public class Bitmap : Image
    {
        private Bitmap(int width, int height, int[] argb)
        {
            Width = width;
            Height = height;
            pixels = argb;
        }

        public Bitmap(Image original) : this(original.Width, original.Height, (int[])original.pixels.Clone()) { }

        public Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) throw new ArgumentOutOfRangeException(x < 0 || x >= Width ? nameof(x) : nameof(y));
            return Color.FromArgb(pixels[y * Width + x]);
        }

        // Binary PPM (P6, 8 bits a channel), as pdftoppm writes it.
        internal static Bitmap FromPpm(byte[] data)
        {
            int p = 0;
            string Token()
            {
                while (p < data.Length && (char.IsWhiteSpace((char)data[p]) || data[p] == '#'))
                    if (data[p] == '#') while (p < data.Length && data[p] != '\n') p++; else p++;
                int start = p;
                while (p < data.Length && !char.IsWhiteSpace((char)data[p])) p++;
                return Encoding.ASCII.GetString(data, start, p - start);
            }
            if (Token() != "P6") throw new FormatException("Not a binary PPM image.");
            int w = int.Parse(Token()), h = int.Parse(Token()), max = int.Parse(Token());
            if (max > 255) throw new FormatException("16-bit PPM is not read here.");
            p++;
            var argb = new int[w * h];
            for (int i = 0; i < argb.Length; i++, p += 3)
                argb[i] = unchecked((int)0xFF000000) | data[p] << 16 | data[p + 1] << 8 | data[p + 2];
            return new Bitmap(w, h, argb);
        }
    }
}
