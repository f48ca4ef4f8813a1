/*
 * Opens a sensor picker window that passes the already attached sensors and any current choice to
 * a list builder. The window closes itself once a single sensor or a set of sensors is chosen.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LiveSensorListWindowWithExit : SensorsListWindowWithExit
    {
        [SerializeField] private SensorListBuilder sensorListBuilder;
        [SerializeField] private WidgetConfigureDeviceListView widgetDeviceListView;

        public void GetNewSensor(List<SensorDataForWidget> attachedSensorDatas,
            Action<SensorDataForWidget> chosenSensorCallback,
            Action<IEnumerable<SensorDataForWidget>> chosenSensorsListCallback,
            (bool, ChosenSensorData) chosenSensorData)
        {
            // Both callbacks run the caller's action first and then Exit, so the window hides only
            // after the choice is delivered.
            sensorListBuilder.SetCallbackOnChoosingSensorAndInitList(attachedSensorDatas,
                (SensorDataForWidget data) =>
                {
                    chosenSensorCallback.Invoke(data);
                    Exit();
                },
                (IEnumerable<SensorDataForWidget> data) =>
                {
                    chosenSensorsListCallback.Invoke(data);
                    Exit();
                },
                chosenSensorData);
            SetCanvasForToolsAsParent();
            content.SetActive(true);
        }
    }
}
