/*
 * List entry for a block: with data it shows the block's template label and the icon for its block
 * type, and with null it hides itself. Clicking scrolls the canvas to the block and highlights it.
 */
using Assets.Scripts.CL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.CanvasContent
{
    public class SingleFolder : ClickableDataHolderGUI<Block>
    {
        [SerializeField]
        private TextMeshProUGUI folderText;

        [SerializeField]
        private Image iconImage;

        public override void SetData(Block data)
        {
            base.SetData(data);
            if (data != null)
            {
                ShowModel(true);
                UpdateGUI(data);
            }
            else
            {
                TurnOff();
            }
        }

        private void UpdateGUI(Block data)
        {
            folderText.text = data.TemplateLabel;
            iconImage.sprite = BlockTemplatesInfoHolder.Instance.GetSpriteByBlockType(data.GetBlockType());
        }

        /// <summary>
        /// Replaces only the text; the next SetData call restores the template label.
        /// </summary>
        public void UpdateLabel(string label)
        {
            folderText.text = label;
        }

        public void TurnOff()
        {
            ShowModel(false);
        }

        public override void OnClick()
        {
            CanvasCL.Instance.ScrollToBlockAndHighlightIt(data);
        }
    }
}
