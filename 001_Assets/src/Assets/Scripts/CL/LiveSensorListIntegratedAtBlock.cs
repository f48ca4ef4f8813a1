/*
 * Shows the block's sensor list and has the SensorListBuilder rebuild it with new choice
 * callbacks; TurnOffList hides it again.
 */
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LiveSensorListIntegratedAtBlock : MonoBehaviour
    {
        [SerializeField]
        private SensorListBuilder sensorListBuilder;
        [SerializeField]
        private WidgetConfigureDeviceListView widgetDeviceListView;

        public void TurnOnListAndSetCallbackOnChoosing(System.Action<SensorDataForWidget> chosenSensorCallback,
            System.Action<IEnumerable<SensorDataForWidget>> chosenSensorsListCallback)
        {
            TurnOnList();
            // The IEnumerable callback converts to the builder's List callback through Action
            // contravariance. This overload keeps the attached list and the chosen sensor from
            // earlier calls.
            sensorListBuilder.SetCallbackOnChoosingSensorAndInitList(chosenSensorCallback, chosenSensorsListCallback);
        }

        private void TurnOnList()
        {
            gameObject.SetActive(true);
        }

        public void TurnOffList()
        {
            gameObject.SetActive(false);
        }
    }
}
