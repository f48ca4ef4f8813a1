// Stand-in for the Unity engine's UI: RawImage, a graphic showing a texture (state only, nothing drawn).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetMaterialDirty();
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture => m_Texture;
    }
}
