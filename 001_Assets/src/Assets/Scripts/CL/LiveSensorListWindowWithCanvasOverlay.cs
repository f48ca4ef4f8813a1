/*
 * Opens the sensor list over the tools canvas for one widget. The list is built from the widget's
 * attached sensors and its current choice. Choosing one sensor or a list attaches it to the widget
 * and then closes the window.
 */
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LiveSensorListWindowWithCanvasOverlay : SensorsListWindow
    {
        [SerializeField]
        private SensorListBuilder sensorListBuilder;
        [SerializeField]
        private WidgetConfigureDeviceListView widgetDeviceListView;

        private const string EVENT_LOCATION = "LiveSensorListWindowWithCanvasOverlay";

        public void OpenWindow<B, S>(SensorWidgetComponents<B,S> components)
            where B : Block
            where S : WidgetSensorFunctionality
        {
            // The four-argument overload is used so the widget's current sensor is marked as
            // chosen.
            sensorListBuilder.SetCallbackOnChoosingSensorAndInitList(
                components.PrepareAttachedSensorsList(),
                (SensorDataForWidget data) => {
                components.TryAttachLiveSensor(data);
                Exit();
            }, (IEnumerable<SensorDataForWidget> data) => {
                components.AttachLiveSensorsList(data);
                Exit();
            }, components.TryGetChosenSensorData());
            
            SendEvent(UserEventType.EventType.In, EVENT_LOCATION, "Open sensor list window");
            SetCanvasForToolsAsParent();
            content.SetActive(true);
        }
    }
}
