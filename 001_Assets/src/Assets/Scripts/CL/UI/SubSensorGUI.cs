/*
 * Displays one selectable sub-sensor row. SetData initializes and shows the row, or hides it for
 * null data. The button forwards the row's sensor data to the supplied callback, and a separate
 * toggle records selection.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SubSensorGUI : ClickableDataHolderGUI<SubSensorDataAndCallbacks>
    {
        [SerializeField] private TextMeshProUGUI subSensorName;
        [SerializeField] private Button subSensorButton;
        [SerializeField] private Image imageOfSensorButton;
        [SerializeField] private Toggle sensorToggle;

        public override void SetData(SubSensorDataAndCallbacks newData)
        {
            base.SetData(newData);

            if (newData != null)
            {
                Init();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }

        private void Init()
        {
            // Clearing listeners first keeps a reused row from firing OnClick more than once per
            // press.
            subSensorButton.onClick.RemoveAllListeners();
            subSensorButton.onClick.AddListener(OnClick);
            // The caption is looked up from the sensor controller by sensor ID and channel.
            subSensorName.text = SensorsController.Instance.GetSensor(data.SubSensorData.SensorData.ID).GetCaption(data.SubSensorData.SensorData.Channel);
            subSensorButton.interactable = data.IsInteractable;
        }

        public override void OnClick()
        {
            this.data.OnClickChosenSubSensor(data.SubSensorData.SensorData);
        }

        public void SetToggle(bool isOn)
        {
            sensorToggle.isOn = isOn;
        }

        /// <summary>
        /// Selection is read from the toggle, not from button clicks.
        /// </summary>
        public bool IsSelected()
        {
            return sensorToggle.isOn;
        }

        public SensorDataForWidget GetSensorData()
        {
            return data.SubSensorData.SensorData;
        }
    }
}
