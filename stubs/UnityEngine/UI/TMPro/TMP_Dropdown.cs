// Stand-in for TextMeshPro: TMP_Dropdown, whose chosen option is shown on a TMP_Text caption.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : DropdownCore
    {
        [SerializeField] private TMP_Text m_CaptionText;

        public TMP_Text captionText { get => m_CaptionText; set => m_CaptionText = value; }

        protected override void ShowCaption(string text)
        {
            if (m_CaptionText != null)
            {
                m_CaptionText.text = text;
            }
        }
    }
}
