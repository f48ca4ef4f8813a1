/*
 * Singleton store for the sensors chosen for the next measurement and for loaded measurement info,
 * each paired with a flag that tells whether it was set. SetSensorDatas also decides whether a
 * two-graph maquette is needed.
 */
using Assets.Scripts.CL.UI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class SensorMemorizer : MonoBehaviour
    {
        public static SensorMemorizer Instance;

        (bool wasInstated, List<SensorDataForWidget> sensorDataForWidget) sensorDataForWidget;
        (bool wasInstated, LoadedMeasurementInfoData loadedMeasurementInfo) loadedMeasurementInfo;

        public bool NeedsTwoGraphMaquette { get; private set; }
        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public void SetLoadedMeasurementInfo(LoadedMeasurementInfoData loadedMeasurementInfo)
        {
            this.loadedMeasurementInfo = (true, loadedMeasurementInfo);
        }

        public void SetSensorDatas(List<SensorDataForWidget> sensorDataForWidget)
        {
            this.sensorDataForWidget = (true, sensorDataForWidget);
            // True only for two entries of the same sensor with two channels in total: two
            // physical, or one physical plus one virtual, or none physical plus two virtual; any
            // other list gives false. A null list throws here.
            if (sensorDataForWidget.Count == 2 && sensorDataForWidget[0].ID == sensorDataForWidget[1].ID) 
            {
                var sensor = SensorsController.Instance.GetSensor(sensorDataForWidget[0].ID);
                if (sensor.ChannelsCount == 2) 
                {
                    NeedsTwoGraphMaquette = true;
                    return;
                }
                int virtualChannels = sensor.GetVirtualChannels().Length;
                if(sensor.ChannelsCount + virtualChannels == 2)
                {
                    NeedsTwoGraphMaquette = true;
                    return;
                }
                NeedsTwoGraphMaquette = false;
                return;
            }
            NeedsTwoGraphMaquette = false;
        }

        public void ResetData()
        {
            // Clears only the flag; the list reference, NeedsTwoGraphMaquette and the loaded
            // measurement info are kept.
            sensorDataForWidget.wasInstated = false;
        }

        public (bool wasInstated, List<SensorDataForWidget> sensorDataForWidget) CheckHotSensorExisting()
        {
            // The tuple is returned as a copy, but the list inside is the same object.
            return sensorDataForWidget;
        }

        public (bool wasInstated, LoadedMeasurementInfoData loadedMeasurementInfo) GetLoadedMeasurementData()
        {
            return loadedMeasurementInfo;
        }
    }
}
