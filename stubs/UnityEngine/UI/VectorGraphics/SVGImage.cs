// Stand-in for Vector Graphics: SVGImage, a graphic showing a vector sprite (state only, nothing drawn).
using UnityEngine;
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public class SVGImage : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public override Texture mainTexture => m_Sprite != null ? m_Sprite.texture : null;
    }
}
