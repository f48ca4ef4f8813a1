/*
 * Editing view for a sensor table block. On Init it runs the base setup, then hands its add-row,
 * delete-row and export buttons to the block.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableBlockView : BaseWidgetWithShowModeEditingView<SensorTableBlock>
    {
        [SerializeField] private Button addRowButton;
        [SerializeField] private Button deleteRowButton;
        [SerializeField] private Button exportToCSVButton;

        public override void Init(SensorTableBlock entity)
        {
            base.Init(entity);
            entity.InitButtons(addRowButton, deleteRowButton, exportToCSVButton);
        }

    }
}
