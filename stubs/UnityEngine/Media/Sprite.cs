// Stand-in for the Unity engine: Sprite, a rectangle of a texture with a pivot and pixels-per-unit.
using System;

namespace UnityEngine
{
    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;
        private Vector4 m_Border;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);

        // pivot is given relative to the rect (0..1); the sprite keeps it in pixels, as the engine reports it.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
            // extrude, meshType and generateFallbackPhysicsShape are not kept, whereas Unity
            // builds the sprite's mesh and physics shape from them.
            return new Sprite
            {
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                m_Border = border,
                name = ""
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        /// <summary>
        /// This is always false here, while in Unity it is true for a sprite packed into an atlas.
        /// </summary>
        public bool packed => false;

        // Local bounds in world units around the pivot.
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(center, new Vector3(size.x, size.y, 0.2f));
            }
        }
    }
}
