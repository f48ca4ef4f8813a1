/*
 * A group entry that also shows the sensor sprite from its data; a click opens the group by id in
 * DeviceTabController before the base click handling runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class DeviceGroupGUI : TabGroupGUI<DeviceGroupData>
    {
        [SerializeField] private Image imageSensor;


        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            imageSensor.sprite = data.SensorImage;
        }

        public override void OnClick()
        {
            DeviceTabController.Instance.OpenGroup(data.Id);
            base.OnClick();
        }
    }
}
