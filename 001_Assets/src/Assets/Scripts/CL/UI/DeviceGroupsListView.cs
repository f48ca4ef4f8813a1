/*
 * Device group list that shows a placeholder object while it has no data. After the base setup, it
 * passes the model's GUI height and the number of active rows to the display mode switcher.
 */
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class DeviceGroupsListView : TabGroupsListView<DeviceGroupData, DeviceGroupGUI>
    {
        [SerializeField] private GameObject emptyDeviceObject;
        [SerializeField] private ListViewDisplayModeSwitcher listViewDisplayModeSwitcher;

        public override void SetUpView()
        {
            // The empty state is set from the data count before the base builds the rows.
            SetEmptyListState(dataElements.Count == 0);
            base.SetUpView();
            
            float guiHeight = model.GetGUIHeight();
            listViewDisplayModeSwitcher.UpdateDisplayMode(guiHeight, viewElementsSetter.GetAmountOfActiveRows());
        }

        private void SetEmptyListState(bool state)
        {
            emptyDeviceObject.SetActive(state);
        }

    }

}
