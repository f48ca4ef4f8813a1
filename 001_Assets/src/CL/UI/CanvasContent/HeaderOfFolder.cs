/*
 * Clickable folder header. Init sets the displayed label and stores a block, and a click asks the
 * canvas to scroll to that stored block and highlight it.
 */
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;

namespace CL.UI.CanvasContent
{
    public class HeaderOfFolder : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI folderText;

        private Block blockData;

        public void Init(string label, Block blockData)
        {
            folderText.text = label;
            this.blockData = blockData;
        }

        public void OnClick()
        {
            CanvasCL.Instance.ScrollToBlockAndHighlightIt(blockData);
        }
    }
}
