// Stand-in for the Unity engine's UI: Graphic and MaskableGraphic; a dirty graphic rebuilds its vertices and material at Canvas.ForceUpdateCanvases; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> dirtyGraphics = new List<Graphic>();
        private static Material defaultGraphicMaterial;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;
        private CanvasRenderer canvasRendererComponent;
        private bool verticesDirty;
        private bool materialDirty;

        /// <summary>
        /// Unity uses Canvas.GetDefaultCanvasMaterial; here one material is built from the
        /// UI/Default shader.
        /// </summary>
        public static Material defaultMaterial => defaultGraphicMaterial ??= new Material(Shader.Find("UI/Default"));

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// Unity passes the material through the object's IMaterialModifier components, such as
        /// Mask; here it comes back unchanged.
        /// </summary>
        public virtual Material materialForRendering => material;
        /// <summary>
        /// Unity's returns a white texture when none is set.
        /// </summary>
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (canvasRendererComponent == null)
                {
                    canvasRendererComponent = GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
                }
                return canvasRendererComponent;
            }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
            MarkDirty();
        }

        public virtual void SetMaterialDirty()
        {
            materialDirty = true;
            MarkDirty();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected virtual void UpdateGeometry()
        {
            // The mesh is dropped; Unity also applies IMeshModifier components and sets it on the
            // CanvasRenderer.
            OnPopulateMesh(new VertexHelper());
        }

        protected virtual void UpdateMaterial()
        {
            canvasRenderer.materialCount = 1;
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        /// <summary>Default mesh: one quad over the rectangle in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = rectTransform != null ? rectTransform.rect : new Rect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal static void RebuildDirty()
        {
            var graphics = dirtyGraphics.ToArray();
            dirtyGraphics.Clear();
            foreach (Graphic graphic in graphics)
            {
                if (graphic != null && graphic.IsActive())
                {
                    graphic.Rebuild();
                }
            }
        }

        private void Rebuild()
        {
            if (verticesDirty)
            {
                verticesDirty = false;
                UpdateGeometry();
            }
            if (materialDirty)
            {
                materialDirty = false;
                UpdateMaterial();
            }
        }

        private void MarkDirty()
        {
            if (!dirtyGraphics.Contains(this))
            {
                dirtyGraphics.Add(this);
            }
        }
    }

    /// <summary>
    /// Empty here; Unity's adds stencil masking and RectMask2D clipping.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }
}
