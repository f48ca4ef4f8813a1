// Stand-in for the Unity engine: Texture2D, a readable pixel buffer (rows bottom-up) in a given format.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        internal Color32[] m_Pixels;
        private TextureFormat m_Format;
        private bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// mipChain and linear are ignored, so only one level is kept and no colour space is
        /// marked, whereas Unity allocates a mip chain and can mark the texture linear.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format => m_Format;
        public override int width { get => m_Width; set => throw new Exception("Texture2D.width can't be set."); }
        public override int height { get => m_Height; set => throw new Exception("Texture2D.height can't be set."); }

        private void Allocate(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        internal override Color32[] ReadAllPixels() => m_Pixels;

        private void CheckReadable()
        {
            if (!m_Readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        // Keeps what the format can hold: no alpha in RGB formats, only alpha in Alpha8.
        private Color32 Stored(Color32 c)
        {
            // Only dropped channels are modelled and every channel keeps 8 bits, so RGB565 pixels
            // keep precision that Unity cuts to 5 or 6 bits per channel.
            switch (m_Format)
            {
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                case TextureFormat.DXT1:
                    c.a = 255; break;
                case TextureFormat.Alpha8:
                    c.r = c.g = c.b = 255; break;
                case TextureFormat.R8:
                case TextureFormat.R16:
                    c.g = c.b = 0; c.a = 255; break;
            }
            return c;
        }

        private int Index(int x, int y)
        {
            // Coordinates outside the texture wrap or clamp as wrapMode says.
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return y * m_Width + x;
        }

        private int Wrap(int v, int size)
        {
            if (v >= 0 && v < size) return v;
            if (wrapMode == TextureWrapMode.Repeat) return ((v % size) + size) % size;
            return v < 0 ? 0 : size - 1;
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return m_Pixels.Length == 0 ? new Color() : (Color)m_Pixels[Index(x, y)];
        }


        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            if (m_Pixels.Length == 0) return new Color();
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(bottom, top, ty);
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Stored(color);
        }


        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return result;
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Stored(colors[j * blockWidth + i]);
        }

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckReadable();
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Stored(colors[j * blockWidth + i]);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + w + " > " + m_Width + " or " + y + " + " + h + " > " + m_Height + ")");
        }

        // The pixels are the texture's memory here: Apply only honours makeNoLongerReadable.
        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable) m_Readable = false;
        }

        // Block compression is not modelled: the pixels stay as they are.
        public void Compress(bool highQuality) { }

        // Copies from the active render target, with the source rectangle's origin at the bottom left.
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            CheckReadable();
            RenderTexture rt = RenderTexture.active;
            int srcW = rt != null ? rt.width : Screen.width;
            int srcH = rt != null ? rt.height : Screen.height;
            Color32[] src = rt != null ? rt.ReadAllPixels() : null;
            int sx0 = (int)source.x, sy0 = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = sx0 + i, sy = sy0 + j, dx = destX + i, dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= srcW || sy >= srcH || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    // With no active render target there are no screen pixels here, so each copied
                    // pixel is opaque black, while Unity reads what was rendered to the screen.
                    m_Pixels[dy * m_Width + dx] = Stored(src != null ? src[sy * srcW + sx] : new Color32(0, 0, 0, 255));
                }
        }

        public byte[] GetRawTextureData()
        {
            CheckReadable();
            int bpp = BytesPerPixel(m_Format);
            var data = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color32 c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: data[o] = c.a; break;
                    case TextureFormat.R8: data[o] = c.r; break;
                    case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
                    case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
                    case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
                    // Formats not listed, such as RGB565, DXT1 or the half and float ones, come
                    // out as four RGBA bytes per pixel, while Unity returns their own layout, such
                    // as two bytes per pixel for RGB565 and compressed blocks for DXT1.
                    default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
                }
            }
            return data;
        }

        // Formats the stand-in keeps as bytes; any other format is kept as RGBA32.
        private static int BytesPerPixel(TextureFormat format) => format switch
        {
            TextureFormat.Alpha8 => 1,
            TextureFormat.R8 => 1,
            TextureFormat.RGB24 => 3,
            _ => 4
        };

        // Used by ImageConversion.LoadImage: the texture takes the decoded image's size and pixels.
        internal void TakeImage(int width, int height, Color32[] pixels, bool markNonReadable)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = pixels;
            if (m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.ARGB32 && m_Format != TextureFormat.RGBA32)
                m_Format = TextureFormat.RGBA32;
            if (markNonReadable) m_Readable = false;
        }
    }
}
