// Stand-in for the Unity engine's UI: Dropdown, whose chosen option is shown on a Text caption.
namespace UnityEngine.UI
{
    public class Dropdown : DropdownCore
    {
        [SerializeField] private Text m_CaptionText;

        public Text captionText { get => m_CaptionText; set => m_CaptionText = value; }

        protected override void ShowCaption(string text)
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = text;
            }
        }
    }
}
