/*
 * Shows one sensor's current value on a card, taken either from a live stream or from the last
 * stored value of a saved measurement. SetSensor builds and launches a live values holder, and
 * that holder's pool callback writes the newest value. SetLoadedMeasurement instead sets isLoaded
 * and asks the repository once for the final stored value. The isLoaded flag and the holder decide
 * where the table and graph views take their metadata from. Terminate stops the live holder and
 * can also forget it, after which IsMeasurementRunning reads false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class SensorCardValueWatcher : MonoBehaviour, IReportableWidgetComponent
    {
        [SerializeField] private TextMeshProUGUI textSensorValue;

        private WidgetValuesHolderReal valuesHolder;
        private ChosenSensorData chosenSensorData;
        private bool isLoaded;

        /// <summary>
        /// Passed to FloatShortener for every value this card displays, both live and loaded.
        /// </summary>
        private int digitsAfterComma = 3;
        public bool HasValuesHolder { get; private set; }
        /// <summary>
        /// False when no holder is set or the holder reports itself stopped; the table and graph
        /// methods then take the loaded path.
        /// </summary>
        public bool IsMeasurementRunning => HasValuesHolder && !valuesHolder.IsStopped;

        private void OnGotValuePool(SensorTimedValuePool sensorTimedValues)
        {
            // Only the newest sample of each pool is shown; earlier samples in the same pool are
            // ignored.
            float valueToDisplay = sensorTimedValues.ValuePool.Last();
            textSensorValue.text = FloatShortener.GetShortStringFromFloat(valueToDisplay, digitsAfterComma);
        }

        public void SetSensor(ChosenSensorData chosenData, MeasurementInWindowInfo measurementInWindow)
        {
            var sensor = SensorsController.Instance.GetSensor(chosenData.SensorData.ID);
            // The live holder starts from the current wall-clock time in Unix milliseconds.
            var holder = WidgetValuesHolderReal.CreateLive(
                chosenData.SensorData,
                measurementInWindow.Index,
                DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                measurementInWindow,
                sensor);

            // Subscribed before Launch, so the callback is already in place when the holder starts
            // delivering pools.
            holder.SubscribeOnGettingStreamPool(OnGotValuePool);
            SetValuesHolder(holder);
            this.chosenSensorData = chosenData;

            valuesHolder.Launch();
        }

        public async Task SetLoadedMeasurement(ChosenSensorData chosenSensorData)
        {
            isLoaded = true;
            this.chosenSensorData = chosenSensorData;
            // The request is anchored at maxTime - 1, just under the session's maximum available
            // time for this measurement, and OnGotLastValue displays the first value returned.
            var maxTime = await DataRepository.Instance.GetMaxAvailableTimeInSession(chosenSensorData.Session,
                chosenSensorData.MeasurementIdentifier);
            var info = new DataRepository.LoadValuesRequestInfo(false, maxTime - 1,
                chosenSensorData.MeasurementIdentifier, CanvasCL.Mode.Resolve(ModeCheck.IsReport), -1);

            // This call is not awaited, so the method's task completes once the request is issued
            // and the text changes later in OnGotLastValue.
            DataRepository.Instance.GetValuesForMeasurementWithConditionAsync(chosenSensorData.Session, info,
                OnGotLastValue, 1);
        }

        private void OnGotLastValue(
            System.Collections.Generic.List<long> times,
            System.Collections.Generic.List<float> values,
            System.Collections.Generic.List<long> uniqueTimes,
            long firstRequestedTime,
            long lastRequestedTime)
        {
            // Only values[0] is read; the times and the requested range are not used.
            textSensorValue.text = FloatShortener.GetShortStringFromFloat(values[0], digitsAfterComma);
        }

        public void Terminate(bool unsetValuesHolder)
        {
            if (HasValuesHolder)
            {
                // The holder is stopped even when unsetValuesHolder is false; the reference then
                // stays, and IsMeasurementRunning reflects the holder's own stopped flag.
                valuesHolder.Terminate(null);
                if (unsetValuesHolder)
                {
                    UnsetValuesHolder();
                }
            }
        }

        private void SetValuesHolder(WidgetValuesHolderReal holder)
        {
            valuesHolder = holder;
            HasValuesHolder = true;
        }

        private void UnsetValuesHolder()
        {
            HasValuesHolder = false;
            valuesHolder = null;
        }

        public void ClearText()
        {
            textSensorValue.text = "";
        }

        public void ShowCurrentMeasurementOnTable(ChosenSensorData chosenSensorData)
        {
            if (IsMeasurementRunning)
            {
                var sensorDataForWidget = valuesHolder.SensorData;
                BlockDisplay.Instance.ShowSensorBlockLive("table", sensorDataForWidget);
            }
            else
            {
                ShowCurrentMeasurementAsLoadedOnTable(chosenSensorData);
            }
        }

        public void ShowCurrentMeasurementOnGraph(ChosenSensorData chosenSensorData)
        {
            if (IsMeasurementRunning)
            {
                var sensorDataForWidget = valuesHolder.SensorData;
                BlockDisplay.Instance.ShowSensorBlockLive("graph", sensorDataForWidget);
            }
            else
            {
                ShowCurrentMeasurementAsLoadedOnGraph(chosenSensorData);
            }
        }

        private void ShowCurrentMeasurementAsLoadedOnGraph(ChosenSensorData chosenSensorData)
        {
            // Metadata comes from the chosen data passed to SetLoadedMeasurement when isLoaded is
            // set, and from the live holder otherwise; the session comes from the argument.
            var metadata = isLoaded ? this.chosenSensorData.Metadata : valuesHolder.MeasurementMetadata;
            var session = chosenSensorData.Session;
            var loadedMeasurementInfoData = new LoadedMeasurementInfoData(metadata, session);
            BlockDisplay.Instance.ShowSensorBlockLoaded("graph", loadedMeasurementInfoData);
        }

        private void ShowCurrentMeasurementAsLoadedOnTable(ChosenSensorData chosenSensorData)
        {
            var metadata = isLoaded ? this.chosenSensorData.Metadata : valuesHolder.MeasurementMetadata;
            var session = chosenSensorData.Session;
            var loadedMeasurementInfoData = new LoadedMeasurementInfoData(metadata, session);
            BlockDisplay.Instance.ShowSensorBlockLoaded("table", loadedMeasurementInfoData);
        }

        /// <summary>
        /// Uses the session stored by SetSensor or SetLoadedMeasurement together with the live
        /// holder's measurement identifier, so a values holder must be set.
        /// </summary>
        public (string filePath, string fileName, bool isLocalFile) GetMeasurementFile()
        {
            return DataRepository.Instance.CreateMeasurementFile(chosenSensorData.Session,
                valuesHolder.MeasurementMetadata.MeasurementIdentifier);
        }

        public void StopOnGettingReport(Action callback)
        {
            // The stop time is set 300 ms before now; for example, a call at 1000000 ms passes
            // 999700 ms to the holder's OnStop along with the callback.
            var endTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            valuesHolder.OnStop(()=>
            {
                callback();
            }, endTime);
        }
    }
}
