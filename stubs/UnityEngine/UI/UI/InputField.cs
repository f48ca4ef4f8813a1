// Stand-in for the Unity engine's UI: InputField, an editable text shown on a Text component.
namespace UnityEngine.UI
{
    public class InputField : InputFieldCore
    {
        [SerializeField] private Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;

        public Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }

        protected override void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                // Shown as is; Unity shows asteriskChar for password input.
                m_TextComponent.text = text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(text);
            }
        }
    }
}
