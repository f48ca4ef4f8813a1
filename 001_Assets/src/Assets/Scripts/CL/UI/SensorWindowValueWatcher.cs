/*
 * Shows one sensor's live value as text rounded to three decimals, with the unrounded value in a
 * tooltip. SetSensor creates a WidgetValuesHolder for the sensor with both value callbacks, marked
 * as not needed for recording, and launches it. Terminate stops and clears that holder.
 * hasValuesHolder lets Terminate do nothing when no holder is set.
 */
using System;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class SensorWindowValueWatcher : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textSensorValue;
        [SerializeField] private DirectToolTipHolder toolTipHolder;

        private int digitsAfterComma = 3;
        private bool hasValuesHolder;
        private WidgetValuesHolder valuesHolder;

        private void OnGotValue(SensorTimedValue sensorTimedValue)
        {
            // Math.Round rounds half to even by default, and the text uses the current culture's
            // number format. For example, 1.23456 is shown as 1.235.
            textSensorValue.text = System.Math.Round(sensorTimedValue.Value, digitsAfterComma).ToString();
            toolTipHolder.SetRawText(sensorTimedValue.Value.ToString());
        }
        
        private void OnGotValuePool(SensorTimedValuePool sensorTimedValues)
        {
            // Only the first value of a pool is shown, so an empty pool would throw here.
            float value = sensorTimedValues.ValuePool[0];
            textSensorValue.text = System.Math.Round(value, digitsAfterComma).ToString();
            toolTipHolder.SetRawText(value.ToString());
        }

        /// <summary>
        /// Call Terminate before another SetSensor call, because this method overwrites the holder
        /// reference without terminating the previous holder.
        /// </summary>
        public void SetSensor(SensorDataForWidget sensorData)
        {
            var sensor = SensorsController.Instance.GetSensor(sensorData.ID);
            SetValuesHolder(new WidgetValuesHolder(sensorData, WidgetValuesHolder.GetNextMeasurementIndex(),
                OnGotValue, OnGotValuePool, DateTimeOffset.Now.ToUnixTimeMilliseconds(), isDataRequiredForRecord: false, sensor: sensor));
            valuesHolder.Launch();
        }
        
        public void Terminate()
        {
            if (hasValuesHolder)
            {
                valuesHolder.Terminate();
                UnsetValuesHolder();
            }
        }

        private void SetValuesHolder(WidgetValuesHolder holder)
        {
            valuesHolder = holder;
            hasValuesHolder = true;
        }
        
        private void UnsetValuesHolder()
        {
            hasValuesHolder = false;
            valuesHolder = null;
        }
    }
}
