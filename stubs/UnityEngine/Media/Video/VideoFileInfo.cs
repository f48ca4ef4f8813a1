// Stand-in for the Unity engine's video decoder: reads duration, frame count and picture size from an
// MP4/MOV file's header boxes (no frame is decoded). Other containers give a size of 0 and an unknown length.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    internal sealed class VideoFileInfo
    {
        public double Length;
        public ulong FrameCount;
        public double FrameRate;
        public int Width;
        public int Height;

        private double m_MovieLength;
        private string m_Handler;
        private double m_TrackLength;
        private ulong m_TrackSamples;
        private int m_TrackWidth, m_TrackHeight;

        public static VideoFileInfo Read(string path)
        {
            var info = new VideoFileInfo();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(stream))
                info.ReadBoxes(reader, stream.Length);
            if (info.Length <= 0) info.Length = info.m_MovieLength;
            if (info.FrameRate <= 0 && info.Length > 0 && info.FrameCount > 0) info.FrameRate = info.FrameCount / info.Length;
            return info;
        }

        private static uint U32(BinaryReader r) { byte[] b = r.ReadBytes(4); return b.Length < 4 ? 0 : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]); }
        private static ulong U64(BinaryReader r) => (ulong)U32(r) << 32 | U32(r);

        private void ReadBoxes(BinaryReader r, long end)
        {
            Stream s = r.BaseStream;
            while (s.Position + 8 <= end)
            {
                long start = s.Position;
                ulong size = U32(r);
                string type = Encoding.ASCII.GetString(r.ReadBytes(4));
                if (size == 1) size = U64(r);
                else if (size == 0) size = (ulong)(end - start);
                long boxEnd = start + (long)size;
                if (size < 8 || boxEnd > end) return;
                switch (type)
                {
                    case "moov": case "mdia": case "minf": case "stbl": ReadBoxes(r, boxEnd); break;
                    case "trak":
                        m_Handler = null; m_TrackLength = 0; m_TrackSamples = 0; m_TrackWidth = m_TrackHeight = 0;
                        ReadBoxes(r, boxEnd);
                        if (m_Handler == "vide" && FrameCount == 0)
                        {
                            FrameCount = m_TrackSamples;
                            Length = m_TrackLength;
                            FrameRate = m_TrackLength > 0 ? m_TrackSamples / m_TrackLength : 0;
                            Width = m_TrackWidth;
                            Height = m_TrackHeight;
                        }
                        break;
                    case "mvhd": m_MovieLength = ReadDuration(r); break;
                    case "mdhd": m_TrackLength = ReadDuration(r); break;
                    case "hdlr": r.ReadBytes(8); m_Handler = Encoding.ASCII.GetString(r.ReadBytes(4)); break;
                    case "stsz": r.ReadBytes(8); m_TrackSamples = U32(r); break;
                    case "tkhd":
                        s.Position = boxEnd - 8;
                        m_TrackWidth = (int)(U32(r) >> 16);
                        m_TrackHeight = (int)(U32(r) >> 16);
                        break;
                }
                s.Position = boxEnd;
            }
        }

        // mvhd and mdhd: version, flags, creation and modification times, time scale, duration.
        private static double ReadDuration(BinaryReader r)
        {
            int version = r.ReadByte();
            r.ReadBytes(3);
            ulong duration;
            uint scale;
            if (version == 1) { r.ReadBytes(16); scale = U32(r); duration = U64(r); }
            else { r.ReadBytes(8); scale = U32(r); duration = U32(r); }
            return scale > 0 ? (double)duration / scale : 0;
        }
    }
}
