/*
 * Base for sensor widgets. It tracks one chosen sensor or loaded measurement, routes attach and
 * detach requests to abstract hooks that subclasses implement, and keeps the detach and lock
 * buttons in step with that state. It adds itself as a switchable in the current cell field on
 * Start and removes itself in OnDestroy. For reports and CSV export, it first stops every
 * reportable component, waiting up to a timeout for their callbacks, then collects each
 * component's measurement file and temp data file paths.
 */
using Assets.Scripts.CL.GraphRendering;
using Assets.Scripts.CL.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class WidgetSensorFunctionality : MonoBehaviour, ISwitchableWithMeasurement, ISensorLockable
    {
        /// <summary>
        /// The value is in milliseconds: 10000 ms is the 10 second wait used when stopping for a
        /// report.
        /// </summary>
        private const int STOP_MEASUREMENT_TIMEOUT = 10000;
        
        private const string SAVED_WITHOUT_MEASUREMENT_LABEL = "newcl_label_1403";
        private const string MEASUREMENTS_EXPORTED_TO_DIR_LABEL = "newcl_label_1541";
        private const string EVENT_LOCATION = "WidgetSensorFunctionality";
        
        /// <summary>
        /// The same instance is passed into each ChosenSensorData built for a live sensor.
        /// </summary>
        protected MeasurementInWindowInfo measurementInWindow = new MeasurementInWindowInfo();
        /// <summary>
        /// state tells whether anything is attached. The pairs path sets only state, so data is not
        /// guaranteed to match.
        /// </summary>
        protected (bool state, ChosenSensorData data) chosenSensorData = (false, null);
        protected abstract BlockType blockType { get; }

        /// <summary>
        /// Must be assigned before TryAttachLockedSensorOnConnection is called, because that method
        /// invokes it directly.
        /// </summary>
        protected Func<string, bool> tryAttachLockedSensorFunc;

        /// <summary>
        /// No-op defaults let SetButtonsState run before the buttons are wired. ResetActions
        /// restores these defaults.
        /// </summary>
        private Action<bool> changeDetachmentButtonState = a => { };
        private Action<bool> changeSensorLockerButtonState = a => { };

        protected bool fromPairsModeEnabled;
        
        protected abstract Task AssignLoadedMeasurement(ChosenSensorData data);
        protected abstract void AssignMeasurementFromPairsHolder(WidgetValuesHolderFromPairs pairsHolder);

        public abstract (bool, bool) OnSensorStateChanged(ISensor sensor, bool state);
        public abstract void OnSensorPortSwitched(ISensor sensor, int port, bool state);
        public abstract void StopMeasurement();
        public abstract void StartMeasurement();

        protected abstract void AssignSensor(SensorDataForWidget sensorData, MeasurementMetadata measurementMetadata);
        public abstract void DetachSensor();
        public abstract bool IsEmpty();
        public abstract bool IsSensorAttached(SensorDataForWidget sensorDataForWidget);
        public abstract bool TryStart();
        public abstract bool TryStop();

        protected abstract IEnumerable<IReportableWidgetComponent> GetReportableComponents();
        public abstract HashSet<string> GetSessionMeasurementIDs();

        protected string GetChosenSensorID()
        {
            // Requires data to be set; reading it with only the flag set is not covered.
            return chosenSensorData.Item2.SensorData.ID;
        }
        
        #region MonoBehaviour

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            AddSelfToList();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
        
        #endregion
        
        #region Buttons actions
        
        protected void InitDefaultButtonChangeStateAction(DefaultSensorBlockButtons buttons)
        {
            // From then on, SetButtonsState reports the attached state to the detach button.
            InitAttachmentButtonsActions(buttons.DetachmentButton.SetStateToButton);
        }

        protected void InitLockerButtonChangeStateAction(SensorLockerButtons sensorLockerButtons)
        {
            changeSensorLockerButtonState = sensorLockerButtons.LockSensorButton.SetStateToButton;
        }

        private void InitAttachmentButtonsActions(Action<bool> changeDetachmentButtonState)
        {
            this.changeDetachmentButtonState = changeDetachmentButtonState;
        }

        public virtual void ResetActions()
        {
            changeDetachmentButtonState = a => { };
            changeSensorLockerButtonState = a => { };
        }
        
        #endregion

        #region Attach-Detach
        
        protected void ResetChosenSensorDatas()
        {
            chosenSensorData = (false, null);
        }
        
        //this is called to attach new sensor, not for loading or switching ports
        public void AttachLiveSensor(SensorDataForWidget sensorData)
        {
            SendEvent(UserEventType.EventType.AttachLiveSensor, "Attach sensor with ID " + sensorData.ID);

            var data = new ChosenSensorData(ValueTypes.Live, DataRepository.Instance.CurrentSessionID, sensorData,
                measurementInWindow);
            // Each attach replaces the previous chosen data rather than adding to it.
            chosenSensorData = (true, data);
            AssignSensorAndUpdateUI(data.SensorData, data.Metadata);
        }

        /// <summary>
        /// AssignSensor runs for every entry, but only the last one stays in chosenSensorData.
        /// </summary>
        public void AttachLiveSensorsList(IEnumerable<SensorDataForWidget> sensorDatas)
        {
            foreach (var sensorData in sensorDatas)
            {
                AttachLiveSensor(sensorData);
            }
        }
        
        public async Task AttachLoadedMeasurement(LoadedMeasurementInfoData loadedMeasurementInfoData)
        {
            var decoded = DataRepository.DecodeMeasurementIdentifier(loadedMeasurementInfoData.MeasurementIdentifier);

            var data = new ChosenSensorData(ValueTypes.Loaded, loadedMeasurementInfoData, decoded.Item1, decoded.Item2);
            
            // The chosen data is set before awaiting, so the subclass load can read it. The
            // buttons update only after loading finishes.
            chosenSensorData = (true, data);
            await AssignLoadedMeasurement(data);

            TrySetButtonsState();
        }

        public async Task AttachLoadedMeasurementFromPairsHolders(List<WidgetValuesHolderFromPairs> pairsHolders)
        {
            fromPairsModeEnabled = true;
            
            foreach (var pairsHolder in pairsHolders)
            {
                AssignMeasurementFromPairsHolder(pairsHolder);
            }
            
            // Only the state flag is set here, so the detach button turns on while the data part
            // keeps its previous value.
            chosenSensorData.Item1 = true;
            TrySetButtonsState();
        }
        
        public void DetachLastSensorAndUpdateUI()
        {
            SendEvent(UserEventType.EventType.DetachLastSensor, "Detach last sensor");

            DetachSensor();
            // The buttons are refreshed after the subclass has detached.
            TrySetButtonsState();
        }
        
        private void AssignSensorAndUpdateUI(SensorDataForWidget sensorData, MeasurementMetadata measurementMetadata)
        {
            AssignSensor(sensorData, measurementMetadata);
            TrySetButtonsState();
        }
        
        protected void TrySetButtonsState()
        {
            SetButtonsState();
        }

        protected virtual void SetButtonsState()
        {
            // Detach is enabled whenever anything is attached; the lock is enabled only for an
            // attached live sensor.
            changeDetachmentButtonState.Invoke(chosenSensorData.Item1);
            changeSensorLockerButtonState.Invoke(IsChosenIsLive());
        }
        #endregion

        public bool IsNoSensorAttached()
        {
            return !chosenSensorData.Item1;
        }
        
        private bool IsChosenIsLive()
        {
            // The ?. covers the case where the flag is set but data is null.
            return chosenSensorData.Item1 && chosenSensorData.Item2?.Type == ValueTypes.Live;
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
        
        #region Utility metods

        public virtual void OnDestroy()
        {
            RemoveSelfFromList();
        }

        public virtual (bool, ChosenSensorData, List<int>) GetChosenSensorData()
        {
            if (!chosenSensorData.Item1)
            {
                return (false, null, null);
            }
            
            // The list holds exactly one port, the chosen sensor's channel.
            var chosenPortsList = new List<int> { chosenSensorData.Item2.SensorData.Channel };
            
            return (true, chosenSensorData.Item2, chosenPortsList);
        }

        public virtual Dictionary<ChosenSensorData, List<int>> GetAllAttachedLiveSensorsWithActiveChannels()
        {
            if (!chosenSensorData.Item1)
            {
                return new Dictionary<ChosenSensorData, List<int>>();
            }

            var result = new Dictionary<ChosenSensorData, List<int>>();
            var chosenPortsList = new List<int> { chosenSensorData.Item2.SensorData.Channel };
            // The result has at most one entry: the chosen data mapped to its single channel.
            result.TryAdd(chosenSensorData.Item2, chosenPortsList);
            
            return result;
        }

        public void AddSelfToList()
        {
            CanvasCL.Instance.CurrentCellField.AddSwitchable(this);
        }

        public void RemoveSelfFromList()
        {
            CanvasCL.Instance.CurrentCellField.RemoveSwitchable(this);
        }

        public bool IsOnCurrentPage()
        {
            return gameObject.activeSelf;
        }

        //couldn not make a method to stop everything, because there are async calls before measurement finalization, so it is stopping here
        private async Task<bool> StopMeasurementOnCreatingReport()
        {
            // If the hook returns true, stopping counts as done. No component is waited on, and
            // AfterComponentsStopped is skipped.
            if (BeforeComponentsStopped())
            {
                return true;
            }
            
            bool stoppingResult = await StopReportableComponentsOnCreatingReport();
            
            // Runs whether the components finished or timed out.
            AfterComponentsStopped();
            
            return stoppingResult;
        }

        protected virtual bool BeforeComponentsStopped()
        {
            return false;
        }

        protected virtual void AfterComponentsStopped()
        {
        }

        private async Task<bool> StopReportableComponentsOnCreatingReport()
        {
            var allComponentsProcessed = new TaskCompletionSource<bool>();
            var reportComponents = GetReportableComponents().ToList();
            // Counts down as components report they have stopped. Interlocked keeps the decrement
            // correct if callbacks arrive on different threads.
            int componentsLeft = reportComponents.Count;

            // With no components there are no callbacks, so the result is set here. Otherwise the
            // wait would only end by timeout and report failure.
            if (componentsLeft == 0)
            {
                allComponentsProcessed.SetResult(true);
            }
            
            foreach (var reportableWidgetComponent in reportComponents)
            {
                reportableWidgetComponent.StopOnGettingReport(() =>
                {
                    Interlocked.Decrement(ref componentsLeft);
                    // With three components, the third callback brings the count to 0 and
                    // completes the wait. TrySetResult does nothing if the wait was already
                    // completed or cancelled.
                    if (componentsLeft < 1)
                    {
                        allComponentsProcessed.TrySetResult(true);
                    }
                });
            }

            // After 10 seconds pending components count as failed; a callback arriving after that
            // is ignored.
            SafeTaskRunner.Run(async () =>
            {
                // Completes the wait as cancelled if it is still pending when the delay ends.
                await Task.Delay(STOP_MEASUREMENT_TIMEOUT);
                
                if(!allComponentsProcessed.Task.IsCompleted)
                {
                    allComponentsProcessed.TrySetCanceled();
                }
            });
            
            try
            {
                // Awaiting a cancelled source throws a TaskCanceledException, which is caught here
                // as an OperationCanceledException and logged.
                await allComponentsProcessed.Task;
            }
            catch (OperationCanceledException e)
            {
                Debug.LogError("stopping measurement cancelled " + e);
            }

            // Returns true when every component called back in time, false after a timeout.
            return !allComponentsProcessed.Task.IsCanceled;
        }

        public async Task<(HashSet<string>, HashSet<string>)> GetMeasurementFiles()
        {
            // Components are stopped first so their measurement files exist before the paths are
            // read.
            var measurementStopResult = await StopMeasurementOnCreatingReport();

            var measurementsPath = new HashSet<string>();
            var tempDataFilesPath = new HashSet<string>();

            // On a timeout, a red message is shown and two empty sets are returned without asking
            // the components for paths.
            if (!measurementStopResult)
            {
                LoadingProgress.instance.RedProgramMessageShow(SAVED_WITHOUT_MEASUREMENT_LABEL);

                return (measurementsPath, tempDataFilesPath);
            }
            
            foreach (var reportableWidgetComponent in GetReportableComponents())
            {
                var file = reportableWidgetComponent.GetMeasurementFile();

                // Duplicate paths collapse into one entry, because both collections are HashSets.
                measurementsPath.Add(file.Item1);
                tempDataFilesPath.Add(file.Item2);
            }

            return (measurementsPath, tempDataFilesPath);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. The loading indicator is cleared when
        /// folder selection fails or after every export task ends.
        /// </summary>
        public async void ExportToCSV()
        {
            LoadingProgress.isOn = true;
            // Only the measurement paths are exported; the temp data paths are discarded.
            var (measurementFiles, _) = await GetMeasurementFiles();
            
            FileExplorerManager.Instance.ChooseFolder(async (success, chosenPaths) =>
            {
                if (!success)
                {
                    LoadingProgress.isOn = false;
                    return;
                }

                var savingTasks = new List<Task>();

                foreach (var file in measurementFiles)
                {
                    // Each file is exported on the thread pool into the first chosen folder.
                    var task = Task.Run(() =>
                    {
                        var result = DataRepository.Instance.ExportToCSV(file, chosenPaths[0]);
                        // An empty or null second item means the export failed. A true first item
                        // means a new file was written; otherwise the file already existed.
                        if (string.IsNullOrEmpty(result.Item2))
                        {
                            Debug.LogError("Failed to export " + file + " to CSV");
                            return;
                        }

                        if (result.Item1)
                        {
                            Debug.Log($"exported {file} to {result}");
                            return;
                        }

                        Debug.Log("exporting to CSV: file already existed " + file);
                    });
                    savingTasks.Add(task);
                }
                await Task.WhenAll(savingTasks);
                string message = LanguageControl.languagecontrol.GetbyIndex(MEASUREMENTS_EXPORTED_TO_DIR_LABEL) + ": " + chosenPaths[0];
                // The message is already localized and includes the raw path, so input text
                // conversion is turned off.
                LoadingProgress.instance.GreenProgramMessageShow(message, delay: 2.5f, convertInputText: false);
                LoadingProgress.isOn = false;
            });
        }

        public virtual async Task AddMeasurementFromReportSpecific(string sessionID, string measurementID,
            MeasurementMetadata metadata)
        {
            var decoded = DataRepository.DecodeMeasurementIdentifier(measurementID);
            // Unlike AttachLoadedMeasurement, this path does not refresh the button states
            // afterward.
            var data = new ChosenSensorData(ValueTypes.Loaded, sessionID, decoded.Item2, decoded.Item1, measurementID, metadata);

            chosenSensorData = (true, data);

            await AssignLoadedMeasurement(data);
        }

        public virtual void OnMovedToBlockDisplay()
        {
        }

        protected bool TryAttachLockedSensorOnConnection(string connectedCode)
        {
            // Forwards the connected code to the delegate a subclass supplied and returns its
            // verdict.
            return tryAttachLockedSensorFunc.Invoke(connectedCode);
        }

        #endregion
    }
}
