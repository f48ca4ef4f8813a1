/*
 * Binds the generic two-list groups view to the device group and unit types.
 */
using Assets.Scripts.CL.UI;

using UnityEngine;

namespace CL.UI
{
    public class DeviceView : GroupsView<DeviceGroupData, DeviceGroupGUI, DeviceUnitData, DeviceUnitGUI, DeviceClickableGroupsListView, DeviceUnitsOfGroupClickableView>
    {
    }
}
