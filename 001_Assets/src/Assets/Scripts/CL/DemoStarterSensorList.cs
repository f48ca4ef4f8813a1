/*
 * Hands an already-attached sensor list and the single- and multi-sensor choice callbacks to the
 * serialized SensorListBuilder, which builds its device list from them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class DemoStarterSensorList : MonoBehaviour
    {
        [SerializeField]
        private SensorListBuilder sensorListBuilder;

        public void SetCallbackOnChoosingSensorAndInitList(List<SensorDataForWidget> attachedSensorDatas,
            System.Action<SensorDataForWidget> chosenSensorCallback,
            System.Action<List<SensorDataForWidget>> chosenSensorsListCallback)
        {
            // Resolves to the builder's three-argument overload, which keeps any sensor chosen in
            // an earlier call.
            sensorListBuilder.SetCallbackOnChoosingSensorAndInitList(attachedSensorDatas,
            chosenSensorCallback,
            chosenSensorsListCallback);
        }
    }
}
