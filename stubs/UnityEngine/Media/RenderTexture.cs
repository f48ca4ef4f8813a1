// Stand-in for the Unity engine: RenderTexture, a render target that holds pixels (Graphics.Blit and GL.Clear
// write them, Texture2D.ReadPixels reads the active one).
using System;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private Color32[] m_Pixels;
        private bool m_Created;

        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        /// <summary>
        /// readWrite is ignored here, while in Unity it chooses whether the target converts between
        /// linear and sRGB colour.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public override int width
        {
            get => m_Width;
            set { if (value != m_Width) { m_Width = value; m_Pixels = null; } }
        }

        public override int height
        {
            get => m_Height;
            set { if (value != m_Height) { m_Height = value; m_Pixels = null; } }
        }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
            m_Pixels = null;
        }

        // The target's pixels, created (clear) on first use.
        internal override Color32[] ReadAllPixels()
        {
            if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height) m_Pixels = new Color32[Math.Max(0, m_Width * m_Height)];
            m_Created = true;
            return m_Pixels;
        }
    }
}
