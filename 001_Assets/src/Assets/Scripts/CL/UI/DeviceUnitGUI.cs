/*
 * Shows one device card. SetData shows the model for non-null data, and UpdateGUI adds the card
 * sprite. OnClick creates a widget under the canvas blocks root and registers it as a block with
 * the card label. If the widget has sensor logic, it attaches the live sensor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class DeviceUnitGUI : UnitOfGroupGUI<DeviceUnitData>
    {
        [SerializeField] WidgetLogicHolder widgetLogicHolder;
        [SerializeField] private Image cardImage;

        public override void SetData(DeviceUnitData data)
        {
            base.SetData(data);
            
            if (data != null)
            {
                ShowModel(true);
            }
        }

        protected override void UpdateGUI()
        {
            base.UpdateGUI();

            cardImage.sprite = data.CardImage;
        }

        public override void OnClick()
        {
            var widgetLogic = Instantiate(widgetLogicHolder, CanvasCL.Instance.GetBlocksRoot());

            CanvasCL.Instance.CreateBlockByButton(widgetLogic.GetBlockLogic(), data.Label);
            
            var (result, widgetSensorFunctionality) = widgetLogic.TryGetSensorLogic();

            if (result)
            {
                // The sensor is identified by the group entry's Id, and the channel by the card's
                // ID set from its channel number.
                widgetSensorFunctionality.AttachLiveSensor(new SensorDataForWidget(data.DeviceGroupData.Id, data.ID));
            }
        }
    }
}
