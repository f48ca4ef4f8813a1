/*
 * Passes chosen sensor data to a widget: one sensor, a list of sensors, a header sensor, or one
 * sensor to activate.
 */
using Assets.Scripts.CL;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public interface IWidgetConfiguration
    {
        void SetChosenSensor(SensorDataForWidget sensorData);
        void SetChosenSensors(List<SensorDataForWidget> sensorDatas);
        void SetChosenSensorHeader (SensorDataForWidget sensorData);
        void ActivateSensor(SensorDataForWidget sensorData);
    }
}
