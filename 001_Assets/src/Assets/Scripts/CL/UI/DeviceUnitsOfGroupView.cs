/*
 * Device unit list that, after the base setup, passes the model's GUI height and active row count
 * to the display mode switcher.
 */
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class DeviceUnitsOfGroupView : UnitsOfGroupListView<DeviceUnitData, DeviceUnitGUI>
    {
        [SerializeField] private ListViewDisplayModeSwitcher listViewDisplayModeSwitcher;

        public override void SetUpView()
        {
            base.SetUpView();
            
            float guiHeight = model.GetGUIHeight();
            listViewDisplayModeSwitcher.UpdateDisplayMode(guiHeight, viewElementsSetter.GetAmountOfActiveRows());
        }
    }
}
