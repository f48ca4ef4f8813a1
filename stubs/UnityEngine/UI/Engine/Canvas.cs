// Stand-in for the Unity engine's UI: Canvas, CanvasGroup and CanvasRenderer (state only, nothing drawn).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;

        /// <summary>Rebuilds every graphic marked dirty since the last update.</summary>
        public static void ForceUpdateCanvases()
        {
            Graphic.RebuildDirty();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>Holds what a graphic hands over for drawing; nothing is drawn.</summary>
    public sealed class CanvasRenderer : Component
    {
        private readonly List<Material> materials = new List<Material>();

        public int materialCount
        {
            get => materials.Count;
            set
            {
                while (materials.Count < value) materials.Add(null);
                if (materials.Count > value) materials.RemoveRange(value, materials.Count - value);
            }
        }
        public Mesh mesh { get; private set; }
        public Texture texture { get; private set; }

        public void SetMaterial(Material material, int index)
        {
            if (index >= materials.Count) materialCount = index + 1;
            materials[index] = material;
        }

        public void SetTexture(Texture texture) => this.texture = texture;
        public void SetMesh(Mesh mesh) => this.mesh = mesh;
    }
}
