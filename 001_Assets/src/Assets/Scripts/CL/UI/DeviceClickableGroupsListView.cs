/*
 * A device group list view that shows a placeholder object when it has no data elements, runs the
 * base setup, then passes the model's GUI height and the number of active rows to the display mode
 * switcher.
 */
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class DeviceClickableGroupsListView : TabClickableGroupsListView<DeviceGroupData, DeviceGroupGUI>
    {
        [SerializeField] private GameObject emptyDeviceObject;
        [SerializeField] private ListViewDisplayModeSwitcher listViewDisplayModeSwitcher;

        public override void SetUpView()
        {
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
