/*
 * Holds one card in a device's unit list: the label and channel number go to the base, along with
 * the card sprite and the owning group entry.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class DeviceUnitData : UnitOfGroupDataWithStringID
    {
        public readonly Sprite CardImage;
        public readonly DeviceGroupData DeviceGroupData;

        public DeviceUnitData(string label, int id, Sprite cardImage, DeviceGroupData deviceGroupData) : base(label,
            id)
        {
            CardImage = cardImage;
            DeviceGroupData = deviceGroupData;
        }
    }
}
