// Stand-in for the Unity engine: Texture, the base of every image; keeps its size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // Pixels as the engine orders them: rows from the bottom up; null where the texture holds none.
        internal virtual Color32[] ReadAllPixels() => null;
    }
}
