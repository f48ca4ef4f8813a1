// Stand-in for the Unity engine: Renderer and its kinds (SpriteRenderer, SpriteMask, LineRenderer,
// ParticleSystemRenderer). Nothing is drawn: they keep their settings; bounds follow the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = value == null ? new Material[0] : new[] { value };
        }

        public Material material
        {
            // This returns the shared material itself, while Unity gives a per-renderer copy on
            // first access, so edits made here reach every renderer that shares it.
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        // World bounds; a plain renderer has none of its own, so they are a point at the transform.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Seen when enabled, active and inside the main camera's view.
        public bool isVisible
        {
            get
            {
                // Only Camera.main's view counts here, while Unity counts a renderer as visible
                // when any camera, the scene view included, renders it or its shadows.
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Camera cam = Camera.main;
                return cam != null && cam.ViewBounds().Intersects(bounds);
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                Bounds local = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                // The size is scaled but not rotated, so a rotated sprite keeps an upright box,
                // while Unity's bounds enclose the rotated sprite.
                Vector3 size = Vector3.Scale(local.size, new Vector3(Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z)));
                return new Bounds(transform.TransformPoint(local.center), size);
            }
        }
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                if (value < 0) value = 0;
                if (value < m_Positions.Count) m_Positions.RemoveRange(value, m_Positions.Count - value);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }

        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Count == 0) return base.bounds;
                Vector3 first = useWorldSpace ? m_Positions[0] : transform.TransformPoint(m_Positions[0]);
                var b = new Bounds(first, Vector3.zero);
                foreach (Vector3 p in m_Positions) b.Encapsulate(useWorldSpace ? p : transform.TransformPoint(p));
                return b;
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
