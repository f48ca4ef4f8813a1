// Stand-in for the Unity engine: ImageConversion, PNG decode/encode of a Texture2D's pixels (zlib from
// System.IO.Compression); a JPEG gives only its size from its header (its pixels are not decoded).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || data.Length == 0) return false;
            Color32[] pixels;
            int width, height;
            try
            {
                if (!DecodePng(data, out width, out height, out pixels) && !ReadJpegSize(data, out width, out height, out pixels))
                    return false;
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // When decoding fails, this stub leaves the texture as it was. In Unity, a failed
                // load replaces the texture's contents with a small red question-mark image before
                // returning false.
                return false;
            }
            tex.TakeImage(width, height, pixels, markNonReadable);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24 && tex.format != TextureFormat.RGB565;
            int w = tex.width, h = tex.height, bpp = alpha ? 4 : 3;
            Color32[] px = tex.m_Pixels;
            var raw = new byte[h * (1 + w * bpp)];
            int o = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0; // filter: none
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            using var ms = new MemoryStream();
            ms.Write(PngSignature, 0, PngSignature.Length);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w);
            WriteBE(ihdr, 4, h);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(ms, "IHDR", ihdr);
            using (var z = new MemoryStream())
            {
                using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
                WriteChunk(ms, "IDAT", z.ToArray());
            }
            WriteChunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        private static void WriteBE(byte[] b, int o, int v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static int ReadBE(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBE(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteBE(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static uint[] s_CrcTable;

        private static uint Crc32(byte[] data, int offset, int count, uint crc)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = offset; i < offset + count; i++) crc = s_CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        // Non-interlaced PNG of any colour type and bit depth; pixels returned bottom row first.
        private static bool DecodePng(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data.Length < 33) return false;
            for (int i = 0; i < 8; i++) if (data[i] != PngSignature[i]) return false;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = ReadBE(data, p);
                string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
                int body = p + 8;
                if (type == "IHDR")
                {
                    width = ReadBE(data, body); height = ReadBE(data, body + 4);
                    depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                }
                else if (type == "PLTE") palette = data.AsSpan(body, len).ToArray();
                else if (type == "tRNS") trns = data.AsSpan(body, len).ToArray();
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                p = body + len + 4;
            }
            if (width <= 0 || height <= 0) return false;
            pixels = new Color32[width * height];
            if (interlace != 0) return true; // Adam7 is not decoded: the size is kept, the pixels stay clear.

            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            int bitsPerPixel = channels * depth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            var raw = new byte[height * (stride + 1)];
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = zs.Read(raw, read, raw.Length - read)) > 0) read += n;
            }

            var prev = new byte[stride];
            var line = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                int filter = raw[rowStart];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[rowStart + 1 + i];
                    int a = i >= bpp ? line[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    line[i] = (byte)(filter switch
                    {
                        1 => x + a,
                        2 => x + b,
                        3 => x + (a + b) / 2,
                        4 => x + Paeth(a, b, c),
                        _ => x
                    });
                }
                int outRow = (height - 1 - y) * width;
                for (int x = 0; x < width; x++) pixels[outRow + x] = PngPixel(line, x, depth, colorType, palette, trns);
                (prev, line) = (line, prev);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // Sample i of a row, scaled to 8 bits (16-bit samples keep their high byte).
        private static int Sample(byte[] line, int i, int depth)
        {
            if (depth == 8) return line[i];
            if (depth == 16) return line[i * 2];
            int perByte = 8 / depth, shift = 8 - depth * (i % perByte + 1);
            return (line[i / perByte] >> shift) & ((1 << depth) - 1);
        }

        private static Color32 PngPixel(byte[] line, int x, int depth, int colorType, byte[] palette, byte[] trns)
        {
            switch (colorType)
            {
                case 0:
                {
                    int v = Sample(line, x, depth);
                    bool clear = trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == (depth == 16 ? (line[x * 2] << 8) | line[x * 2 + 1] : v);
                    byte g = (byte)(depth < 8 ? v * 255 / ((1 << depth) - 1) : v);
                    return new Color32(g, g, g, (byte)(clear ? 0 : 255));
                }
                case 3:
                {
                    int i = Sample(line, x, depth);
                    if (palette == null || i * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
                    byte alpha = trns != null && i < trns.Length ? trns[i] : (byte)255;
                    return new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], alpha);
                }
                case 4:
                {
                    byte g = (byte)Sample(line, x * 2, depth);
                    return new Color32(g, g, g, (byte)Sample(line, x * 2 + 1, depth));
                }
                case 2:
                    return new Color32((byte)Sample(line, x * 3, depth), (byte)Sample(line, x * 3 + 1, depth), (byte)Sample(line, x * 3 + 2, depth), 255);
                default:
                    return new Color32((byte)Sample(line, x * 4, depth), (byte)Sample(line, x * 4 + 1, depth), (byte)Sample(line, x * 4 + 2, depth), (byte)Sample(line, x * 4 + 3, depth));
            }
        }

        // JPEG: the size from the first start-of-frame marker; the pixels are left opaque grey.
        private static bool ReadJpegSize(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            int p = 2;
            while (p + 9 < data.Length)
            {
                if (data[p] != 0xFF) { p++; continue; }
                int marker = data[p + 1];
                if (marker == 0xFF) { p++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { p += 2; continue; }
                int len = (data[p + 2] << 8) | data[p + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (data[p + 5] << 8) | data[p + 6];
                    width = (data[p + 7] << 8) | data[p + 8];
                    if (width <= 0 || height <= 0) return false;
                    pixels = new Color32[width * height];
                    Array.Fill(pixels, new Color32(128, 128, 128, 255));
                    return true;
                }
                p += 2 + len;
            }
            return false;
        }
    }
}
