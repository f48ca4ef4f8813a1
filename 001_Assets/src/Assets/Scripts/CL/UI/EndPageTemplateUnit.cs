/*
 * Adds a block spanning the full width of the current cell field through the add-block command.
 */
namespace Assets.Scripts.CL.UI
{
    using System.Threading.Tasks;
    using UnityEngine;

    public class EndPageTemplateUnit : SimpleTemplateUnit
    {
        public override void OnClick()
        {
            AddBlockByButtonCommand.Execute(() =>
            {
                Block newBlock = Object.Instantiate(widgetPrefab, CanvasCL.Instance.GetBlocksRoot());
                var location = newBlock.Location;
                // The width is set on the location before the location is applied, and the size is
                // taken from that location afterwards.
                location.SetWidth(CanvasCL.Instance.CurrentCellField.Width);
                newBlock.SetLocationAndUpdateCanvasContent(location);
                newBlock.SetSizeFromLocation();
                CanvasCL.Instance.CreateBlockByButton(newBlock, data.Label);
                return Task.FromResult(newBlock);
            });
        }
    }
}
