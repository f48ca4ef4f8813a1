/*
 * Runs a sensor card widget that shows one live value of an attached sensor together with its
 * labels and units. Assigning a sensor stops and hides any running measurement, clears the texts
 * and builds the tag dictionary on first use. It then fills the tagged window elements and units
 * and starts a new measurement in sensorValueDisplayer. Detaching, destroying and stopping all go
 * through TryStopMeasurement with different flags. The state flag in chosenSensorData decides
 * whether measurement, buttons and displays act at all, and Init must run before the table and
 * graph buttons do anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class SensorCardFunctionality : WidgetSensorFunctionality
    {
        [SerializeField]
        private List<SensorWindowElementBase> sensorWindowElementsWithTags;
        /// <summary>
        /// Keyed by TagName and filled once, on the first sensor or loaded measurement assigned.
        /// </summary>
        private Dictionary<string, SensorWindowElementBase> dictOfSensorWindowElements = new Dictionary<string, SensorWindowElementBase>();

        [SerializeField]
        private TextMeshProUGUI textFormatValue;

        [SerializeField]
        private SensorCardValueWatcher sensorValueDisplayer;

        [SerializeField]
        private GameObject valuesDisplayerObj;

        /// <summary>
        /// Stays a no-op until Init, so SetButtonsState can run before the buttons exist.
        /// </summary>
        private Action<bool> changeTransformationButtonsStateAction = (a) => { };

        private ButtonWithExtendedGUIUpdate cardMeasurementsToTableButton;
        private ButtonWithExtendedGUIUpdate cardMeasurementsToGraphButton;

        /// <summary>
        /// Id looked up in TagRepository to get the list of tags whose window elements are filled.
        /// </summary>
        private const string TAG_SENSOR_WINDOW = "sensorBlock_NCL";

        protected override BlockType blockType => BlockType.SensorCard;

        public void Init(DefaultSensorBlockButtons defaultSensorBlockButtons,
                                SensorLockerButtons sensorLockerButtons,
                                ButtonWithExtendedGUIUpdate cardMeasurementsToTableButton,
                                ButtonWithExtendedGUIUpdate cardMeasurementsToGraphButton,
                                Func<string, bool> tryAttachLockedSensorFunc)
        {
            this.tryAttachLockedSensorFunc = tryAttachLockedSensorFunc;
            InitDefaultButtonChangeStateAction(defaultSensorBlockButtons);
            InitLockerButtonChangeStateAction(sensorLockerButtons);

            this.cardMeasurementsToGraphButton = cardMeasurementsToGraphButton;
            this.cardMeasurementsToTableButton = cardMeasurementsToTableButton;
            // Set before TrySetButtonsState below so the button update reaches the table and graph
            // buttons.
            changeTransformationButtonsStateAction = SetStateOfTransformationButtons;
            cardMeasurementsToTableButton.RemoveAllAndAddNewListener(ShowCurrentMeasurementOnTable);
            cardMeasurementsToGraphButton.RemoveAllAndAddNewListener(ShowCurrentMeasurementOnGraph);

            TrySetButtonsState();
        }

        public void SwitchValueDisplayer(bool state)
        {
            valuesDisplayerObj.SetActive(state);
        }

        protected override void AssignSensor(SensorDataForWidget sensorData, MeasurementMetadata measurementMetadata)
        {
            // Any previous measurement is stopped and its value hidden before the new sensor's
            // labels are written.
            TryStopMeasurement(true, true);

            ClearTexts();

            // A count of 0 means the dictionary hasn't been built yet.
            if (dictOfSensorWindowElements.Count == 0)
            {
                BuildDictionaryOfSensorWindowElements();
            }

            SetWindowElements(SensorsController.Instance.GetSensorName(GetChosenSensorID()));

            StartNewMeasurement();
        }

        public override void DetachSensor()
        {
            TryStopMeasurement(true, true);
            ClearTexts();

            chosenSensorData = (false, null);
        }

        private void StartNewMeasurement()
        {
            // Does nothing when no sensor is attached.
            if (!chosenSensorData.state) return;

            // Each measurement gets the next index from WidgetValuesHolder and the current Unix
            // time in milliseconds as its start.
            int measurementIndex = WidgetValuesHolder.GetNextMeasurementIndex();
            long nowMilliseconds = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            measurementInWindow = new MeasurementInWindowInfo(nowMilliseconds, measurementIndex, false);

            sensorValueDisplayer.SetSensor(chosenSensorData.data, measurementInWindow);
            sensorValueDisplayer.gameObject.SetActive(true);
        }

        private void TryStopMeasurement(bool hideLastValue, bool unsetValuesHolder)
        {
            // hideLastValue hides the displayer and unsetValuesHolder is passed on to Terminate.
            // Assign, detach and destroy pass true for both; StopMeasurement passes false, so the
            // last value stays on screen.
            measurementInWindow.Stop();
            TerminateValueDisplay(hideLastValue, unsetValuesHolder);
        }

        private void TerminateValueDisplay(bool hideLastValue, bool unsetValuesHolder)
        {
            sensorValueDisplayer.Terminate(unsetValuesHolder);

            if (hideLastValue)
            {
                sensorValueDisplayer.gameObject.SetActive(false);
            }
        }

        protected override  void SetButtonsState()
        {
            base.SetButtonsState();
            // Table and graph buttons are enabled only while a sensor is attached.
            changeTransformationButtonsStateAction(chosenSensorData.state);
        }

        private void SetStateOfTransformationButtons(bool state)
        {
            cardMeasurementsToTableButton.SetStateToButton(state);
            cardMeasurementsToGraphButton.SetStateToButton(state);
        }

        public override void ResetActions()
        {
            base.ResetActions();
            changeTransformationButtonsStateAction = (a) => { };
        }

        private void BuildDictionaryOfSensorWindowElements()
        {
            foreach (SensorWindowElementBase window in sensorWindowElementsWithTags)
            {
                // A NullReferenceException while reading a window's TagName is logged and that
                // window skipped; a duplicate tag makes Dictionary.Add throw ArgumentException,
                // which isn't caught here.
                try
                {
                    string tag = window.TagName;
                    dictOfSensorWindowElements.Add(tag, window);
                }
                catch (NullReferenceException exeption)
                {
                    Debug.Log("Added prefab does not have a SensorBlockElementTagHolder!");
                    Debug.Log(exeption.Message);
                }
            }
        }

        private void SetWindowElements(string sensorLabel)
        {
            SetElementsWithTags(sensorLabel);
            SetUnitsText();
        }

        private void SetUnitsText()
        {
            if (chosenSensorData.state)
            {
                textFormatValue.text = chosenSensorData.data.Metadata.Units;
            }
        }

        private void SetElementsWithTags(string sensorLabel)
        {
            List<string> activeTags = GetSensorWindowElementsFromServer();
            foreach (string tag in activeTags)
            {
                // A tag from the repository that isn't in the dictionary makes the indexer throw
                // KeyNotFoundException, so the dictionary has to be built first.
                dictOfSensorWindowElements[tag].InitializeWindowElement(sensorLabel);
            }
        }

        private void ClearTexts()
        {
            textFormatValue.text = "";
            // Resets every serialized element, whether or not its tag is active.
            foreach (SensorWindowElementBase element in sensorWindowElementsWithTags)
            {
                element.InitializeWindowElement("");
            }
        }

        private List<string> GetSensorWindowElementsFromServer()
        {
            return TagRepository.Instance.TagById(TAG_SENSOR_WINDOW).tags;
        }

        public override bool IsEmpty()
        {
            return !chosenSensorData.state;
        }

        public override bool IsSensorAttached(SensorDataForWidget sensorData)
        {
            // Matches both sensor ID and channel, so the same sensor on another channel counts as
            // not attached.
            return chosenSensorData.Item1
                                && chosenSensorData.Item2.SensorData.ID == sensorData.ID
                                && chosenSensorData.Item2.SensorData.Channel == sensorData.Channel;
        }

        protected override async Task AssignLoadedMeasurement(ChosenSensorData data)
        {
            // The display is filled from the loaded data before the labels, which come from its
            // metadata SensorLabel instead of SensorsController.
            await sensorValueDisplayer.SetLoadedMeasurement(data);
            sensorValueDisplayer.gameObject.SetActive(true);

            string sensorName = data.Metadata.SensorLabel;

            if (dictOfSensorWindowElements.Count == 0)
            {
                BuildDictionaryOfSensorWindowElements();
            }

            SetWindowElements(sensorName);
        }

        public override (bool, bool) OnSensorStateChanged(ISensor sensor, bool state)
        {
            // An empty card seeing a sensor come online tries to attach a locked sensor by name
            // and returns that result with true. An attached card seeing its own sensor by ID
            // refreshes or clears labels, clears the value text, shows or hides the displayer and
            // returns (true, state). Anything else returns (false, false); only the ID is compared
            // here, not the channel.
            if (!chosenSensorData.state && state)
            {
                bool isLockedSensorAttached = TryAttachLockedSensorOnConnection(sensor.SensorData.sensorName);
                return (isLockedSensorAttached, true);
            }
            else if (chosenSensorData.state && sensor.ID == chosenSensorData.data.SensorData.ID)
            {
                if (state)
                {
                    SetElementsWithTags(SensorsController.Instance.GetSensorName(GetChosenSensorID()));
                    textFormatValue.text = chosenSensorData.data.Metadata.Units;
                }
                else
                {
                    ClearTexts();
                }
                sensorValueDisplayer.ClearText();
                sensorValueDisplayer.gameObject.SetActive(state);
                return (true, state);
            }
            return (false, false);
        }

        public override void OnSensorPortSwitched(ISensor sensor, int port, bool state)
        {
            if (!chosenSensorData.state) return;

            // Unlike OnSensorStateChanged, both ID and port must match.
            if (sensor.ID == chosenSensorData.data.SensorData.ID && port == chosenSensorData.data.SensorData.Channel)
            {
                sensorValueDisplayer.gameObject.SetActive(state);
            }
        }

        public override void OnDestroy()
        {
            // Stops and hides the measurement before the base teardown.
            TryStopMeasurement(true, true);
            base.OnDestroy();
        }

        public override void StopMeasurement()
        {
            TryStopMeasurement(false, false);
        }

        public override void StartMeasurement()
        {
            StartNewMeasurement();
        }

        public override bool TryStart()
        {
            // Returns whether a start happened; a running measurement is left alone.
            if (!sensorValueDisplayer.IsMeasurementRunning)
            {
                StartMeasurement();
                return true;
            }
            return false;
        }

        public override bool TryStop()
        {
            // Returns whether a stop happened.
            if (sensorValueDisplayer.IsMeasurementRunning)
            {
                StopMeasurement();
                return true;
            }
            return false;
        }

        public void ShowCurrentMeasurementOnTable()
        {
            // Logs and does nothing when no sensor is attached; ShowCurrentMeasurementOnGraph does
            // the same.
            if (!chosenSensorData.state)
            {
                Debug.LogError("Nothing to show");
                return;
            }

            sensorValueDisplayer.ShowCurrentMeasurementOnTable(chosenSensorData.data);
        }

        public void ShowCurrentMeasurementOnGraph()
        {
            if (!chosenSensorData.state)
            {
                Debug.LogError("Nothing to show");
                return;
            }

            sensorValueDisplayer.ShowCurrentMeasurementOnGraph(chosenSensorData.data);
        }

        protected override bool BeforeComponentsStopped()
        {
            // Only stops the running measurement; nothing is terminated or hidden here.
            measurementInWindow.Stop();

            return false;
        }

        /// <summary>
        /// A card shows one current value, so slices of a graph can't be shown on it.
        /// </summary>
        protected override void AssignMeasurementFromPairsHolder(WidgetValuesHolderFromPairs pairsHolder)
        {
            Debug.LogError("Slices can't be shown on a sensor card");
        }

        public override HashSet<string> GetSessionMeasurementIDs()
        {
            var result = new HashSet<string>();
            if (chosenSensorData.state)
            {
                // The ID is Session and MeasurementIdentifier joined with no separator; the set
                // stays empty when nothing is attached.
                result.Add(chosenSensorData.data.Session + chosenSensorData.data.MeasurementIdentifier);
            }
            return result;
        }

        protected override IEnumerable<IReportableWidgetComponent> GetReportableComponents()
        {
            // The displayer is reported only once it has a values holder; otherwise the list is
            // empty.
            if(sensorValueDisplayer.HasValuesHolder)
            {
                return new List<IReportableWidgetComponent> { sensorValueDisplayer };
            }
            return new List<IReportableWidgetComponent>();
        }
    }
}
