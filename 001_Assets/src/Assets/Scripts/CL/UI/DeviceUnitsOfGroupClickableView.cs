/*
 * After the base set-up, passes the model's total GUI height and the number of active rows to the
 * display mode switcher, which picks how the card list is shown.
 */
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    ///     GUI that display unit's clickable list(name/icon) inside a group
    /// </summary>
    public class DeviceUnitsOfGroupClickableView :
        UnitsOfGroupClickableListView<DeviceUnitData, DeviceUnitGUI>
    {
        [SerializeField] private ListViewDisplayModeSwitcher listViewDisplayModeSwitcher;
        
        public override void SetUpView()
        {
            base.SetUpView();

            var totalHeight = model.GetGUIHeight();

            listViewDisplayModeSwitcher.UpdateDisplayMode(totalHeight, viewElementsSetter.GetAmountOfActiveRows());
        }
    }
}
