/*
 * Shows attached sensors and measurements as a table: one value column each, and one row per
 * update period of the table's time window, filled by the time window holder. Columns come from
 * three sources: live sensors, stored measurements loaded once, and graph slices. They all land in
 * the same list through AddColumn, which also adds the table column and redraws. While a
 * measurement runs with at least one live column, Update polls the time window each frame and
 * redraws when rows are added; once stopped, rows move only through ToPast and ToFuture. The run,
 * stop, scroll and graph buttons are driven by delegates that do nothing until
 * InitSensorTableActions sets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.GraphRendering;
using Assets.Scripts.CL.Preferences.SensorTablePreferences;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Sensor table logic: each attached sensor or measurement is one value column, and every
    /// row shows the values of all columns at one time of the table's time window, one row per
    /// update period. A live measurement adds rows as it runs; a stopped or loaded one is
    /// scrolled back and forth.
    /// </summary>
    public class SensorTableFunctionality : WidgetSensorFunctionality
    {
        [SerializeField] private SensorTableBlock sensorTable;

        /// <summary>
        /// Lower bound in milliseconds for the update period; both the stored preference and the
        /// value read through UpdatePeriod are clamped to it.
        /// </summary>
        private const int MIN_UPDATE_PERIOD = 100;
        /// <summary>
        /// Used for both the time column and the value cells.
        /// </summary>
        private const int DIGITS_AFTER_COMMA = 3;
        /// <summary>
        /// Message key shown when the column number typed for the graph button does not name an
        /// existing column.
        /// </summary>
        private const string NOTHING_TO_SHOW_LABEL = "newcl_label_1656";

        /// <summary>
        /// Kept in the same order as the table's value columns: list index i is written with
        /// SetValueText(row, i), and the last entry is the one DetachSensor removes.
        /// </summary>
        private readonly List<TableColumn> columns = new List<TableColumn>();
        /// <summary>
        /// Created in Awake, so it is null before then; ApplyUpdatePeriod guards against that with
        /// a null check.
        /// </summary>
        private TableTimeWindowHolder timeWindowHolder;
        /// <summary>
        /// Starts as a fresh instance and is replaced by InitPreferences with the saved
        /// preferences.
        /// </summary>
        private LockedPreferencesOnSensorTable preferences = new LockedPreferencesOnSensorTable();

        /// <summary>
        /// Both fields are assigned only in Init; ApplyUpdatePeriod checks updateTimeField for
        /// null, so InitPreferences may run before Init.
        /// </summary>
        private TMP_InputField columnNumberInputField;
        private TMP_InputField updateTimeField;

        /// <summary>
        /// No-op defaults, so SetButtonsState can run before InitSensorTableActions or after
        /// ResetActions without touching any button.
        /// </summary>
        private Action<bool> changeRunAllButtonState = a => { };
        private Action<bool> changeStopAllButtonState = a => { };
        private Action<bool> changeBackButtonState = a => { };
        private Action<bool> changeForwardButtonState = a => { };
        private Action<bool> changeBackAndForwardButtonHolderState = a => { };
        private Action<bool> changeToGraphButtonState = a => { };

        protected override BlockType blockType => BlockType.SensorTable;

        /// <summary>
        /// A stored frequency of 50 reads as 100; a frequency of 250 reads as 250.
        /// </summary>
        private int UpdatePeriod => Math.Max(MIN_UPDATE_PERIOD, preferences.sensorTablePreference.Frequency);

        private bool IsMeasurementRunning => !measurementInWindow.IsStopped;

        #region Init

        protected override void Awake()
        {
            base.Awake();
            // Built with the period of the preferences held at Awake time; InitPreferences later
            // pushes the saved period through ApplyUpdatePeriod.
            timeWindowHolder = new TableTimeWindowHolder(UpdatePeriod, sensorTable);
        }

        public void InitSensorTableActions(Action<bool> changeRunAllButtonState,
                                           Action<bool> changeStopAllButtonState,
                                           Action<bool> changeBackButtonState,
                                           Action<bool> changeForwardButtonState,
                                           Action<bool> changeBackAndForwardButtonHolderState,
                                           Action<bool> changeToGraphButtonState)
        {
            this.changeRunAllButtonState = changeRunAllButtonState;
            this.changeStopAllButtonState = changeStopAllButtonState;
            this.changeBackButtonState = changeBackButtonState;
            this.changeForwardButtonState = changeForwardButtonState;
            this.changeBackAndForwardButtonHolderState = changeBackAndForwardButtonHolderState;
            this.changeToGraphButtonState = changeToGraphButtonState;
        }

        public void Init(DefaultSensorBlockButtons defaultSensorBlockButtons,
                         SensorLockerButtons sensorLockerButtons,
                         BackAndForwardButtonsWatcher backAndForwardButtons,
                         ButtonWithExtendedGUIUpdate runAllButton,
                         ButtonWithExtendedGUIUpdate stopAllButton,
                         ButtonWithExtendedGUIUpdate tableMeasurementsToGraphButton,
                         TMP_InputField columnNumberInputField,
                         TMP_InputField updateTimeField,
                         Func<string, bool> tryAttachLockedSensorFunc)
        {
            this.tryAttachLockedSensorFunc = tryAttachLockedSensorFunc;
            InitDefaultButtonChangeStateAction(defaultSensorBlockButtons);
            InitLockerButtonChangeStateAction(sensorLockerButtons);

            // Both buttons scroll by a whole screen of rows, since byOneRow is false.
            backAndForwardButtons.Init(() => ToPast(false), () => ToFuture(false));
            runAllButton.RemoveAllAndAddNewListener(() => TryStart());
            stopAllButton.RemoveAllAndAddNewListener(() => TryStop());
            tableMeasurementsToGraphButton.RemoveAllAndAddNewListener(ShowColumnOnGraph);

            this.columnNumberInputField = columnNumberInputField;
            this.updateTimeField = updateTimeField;
            // The graph button's column number starts at 1, the first value column.
            columnNumberInputField.text = "1";
            updateTimeField.text = UpdatePeriod.ToString();
            // Old listeners are removed first, so calling Init again does not make one edit fire
            // several handlers.
            updateTimeField.onEndEdit.RemoveAllListeners();
            updateTimeField.onEndEdit.AddListener(OnUpdateTimeEntered);

            // Runs once every button is wired, so the buttons match the current columns and run
            // state.
            TrySetButtonsState();
        }

        /// <summary>
        /// The saved update period of the table replaces the current one.
        /// </summary>
        public void InitPreferences(LockedPreferencesOnSensorTable lockedPreferences)
        {
            preferences = lockedPreferences;
            ApplyUpdatePeriod();
        }

        public override void ResetActions()
        {
            base.ResetActions();
            changeRunAllButtonState = a => { };
            changeStopAllButtonState = a => { };
            changeBackButtonState = a => { };
            changeForwardButtonState = a => { };
            changeBackAndForwardButtonHolderState = a => { };
            changeToGraphButtonState = a => { };
        }

        private void OnUpdateTimeEntered(string text)
        {
            // Text that is not a number leaves the preference as it was, yet ApplyUpdatePeriod
            // still runs and writes the current period back into the field. An entry of "40" is
            // stored as 100, and the field then shows 100.
            if (int.TryParse(text, out var period))
            {
                preferences.UpdateFrequency(Math.Max(MIN_UPDATE_PERIOD, period));
            }
            ApplyUpdatePeriod();
        }

        private void ApplyUpdatePeriod()
        {
            // Resizes the time window to the new period; the field is rewritten so it always shows
            // the clamped value actually in use.
            timeWindowHolder?.UpdateMsForPoint(UpdatePeriod);
            if (updateTimeField != null)
            {
                updateTimeField.text = UpdatePeriod.ToString();
            }
        }

        #endregion

        #region Update

        private void Update()
        {
            // Loaded and graph-slice columns never advance the window by themselves; only a
            // running measurement with a live column does.
            if (!IsMeasurementRunning || !columns.Any(c => c.IsLive))
            {
                return;
            }

            // The second item of the result is not used here.
            var (gotNewRows, _) = timeWindowHolder.ManualUpdate();
            if (gotNewRows)
            {
                RedrawRows();
            }
        }

        /// <summary>
        /// Row 0 of the table is its header, so data row i is table row i + 1. A row without a time
        /// (before the first update or padding in pairs mode) is left empty.
        /// </summary>
        private void RedrawRows()
        {
            var absTimes = timeWindowHolder.AbsTimesMS;
            var relTimes = timeWindowHolder.RelTimesMS;
            var rowsCount = sensorTable.CountOfFillingRows;
            // One list per column, computed once per redraw and indexed by row, so it must line up
            // with absTimes. It is null for columns without a pairs holder, and those are read
            // cell by cell through GetValueByTime.
            var pairsValues = columns.Select(c => c.PairsHolder?.GetValuesForExactTimes(absTimes)).ToList();

            for (var row = 0; row < rowsCount; row++)
            {
                var tableRow = row + 1;
                // A row with no time yet, or with a negative time, gets its time and every value
                // cell cleared.
                if (row >= absTimes.Count || absTimes[row] < 0)
                {
                    sensorTable.SetTimeText(tableRow, string.Empty);
                    sensorTable.ClearValueTexts(tableRow);
                    continue;
                }

                // Relative times are in milliseconds and shown in seconds, so 1500 ms appears as
                // 1.5.
                sensorTable.SetTimeText(tableRow, FloatShortener.GetShortStringFromFloat(relTimes[row] / 1000f, DIGITS_AFTER_COMMA));
                for (var column = 0; column < columns.Count; column++)
                {
                    var value = pairsValues[column] != null ? pairsValues[column][row] : columns[column].GetValueByTime(absTimes[row]);
                    // A column with no value at that time leaves its cell empty instead of showing
                    // a number.
                    sensorTable.SetValueText(tableRow, column, value.HasValue
                        ? FloatShortener.GetShortStringFromFloat(value.Value, DIGITS_AFTER_COMMA)
                        : string.Empty);
                }
            }
        }

        #endregion

        #region Scrolling

        /// <summary>
        /// Scrolling works on a stopped or loaded table: by one row, or by one screen of rows.
        /// </summary>
        public void ToPast(bool byOneRow)
        {
            if (IsMeasurementRunning || IsEmpty())
            {
                return;
            }

            // A page moves by the number of rows visible on screen.
            var offset = byOneRow ? 1 : timeWindowHolder.RowsOnScreen;
            var scrolled = timeWindowHolder.TryScrollToPast(offset);
            // The back button stays enabled only if the whole offset was scrolled. With an offset
            // of 10 and only 4 rows scrolled, back turns off, forward turns on and the rows are
            // redrawn. With 0 scrolled, back turns off and nothing is redrawn.
            changeBackButtonState(scrolled == offset);
            if (scrolled > 0)
            {
                changeForwardButtonState(true);
                RedrawRows();
            }
        }

        public void ToFuture(bool byOneRow)
        {
            if (IsMeasurementRunning || IsEmpty())
            {
                return;
            }

            var offset = byOneRow ? 1 : timeWindowHolder.RowsOnScreen;
            // Mirrors ToPast: a partial scroll means the end was reached, so forward turns off.
            var scrolled = timeWindowHolder.TryScrollToFuture(offset);
            changeForwardButtonState(scrolled == offset);
            if (scrolled > 0)
            {
                changeBackButtonState(true);
                RedrawRows();
            }
        }

        #endregion

        #region Attach-Detach

        protected override void AssignSensor(SensorDataForWidget sensorData, MeasurementMetadata measurementMetadata)
        {
            // A sensor that already has a live column is not added a second time.
            if (IsSensorAttached(sensorData))
            {
                return;
            }

            // The first live column starts a new measurement; later ones join the running one.
            if (!IsMeasurementRunning)
            {
                RestartMeasurement();
            }

            // The column's data comes from the stored chosenSensorData's second item, not from
            // sensorData. StartLive then gives the column a holder bound to the current
            // measurement.
            var column = new TableColumn(chosenSensorData.Item2);
            column.StartLive(measurementInWindow);
            AddColumn(column, measurementMetadata.GetCaptionAndUnits());
        }

        protected override async Task AssignLoadedMeasurement(ChosenSensorData data)
        {
            // A stored measurement is identified by its session together with its measurement
            // identifier; a second copy is ignored.
            if (columns.Any(c => c.Data.Session == data.Session && c.Data.MeasurementIdentifier == data.MeasurementIdentifier))
            {
                return;
            }

            var column = new TableColumn(data);
            // The values are fully loaded before the column or the window changes, so the first
            // redraw already has data.
            await column.LoadValues(CanvasCL.Mode.Resolve(ModeCheck.IsReport));
            if (IsEmpty())
            {
                // Only the first column of an empty table sets the window start, taken from the
                // third item of the decoded identifier; later columns keep that start.
                var startTime = DataRepository.DecodeMeasurementIdentifier(data.MeasurementIdentifier).Item3;
                timeWindowHolder.OnMeasurementStarted(startTime);
            }
            if (column.LoadedTimes.Count > 0)
            {
                // The window then spans from the shared start time to this column's last loaded
                // time.
                timeWindowHolder.InitOnLoadedMeasurementAdded(timeWindowHolder.MeasurementStartTime, column.LoadedTimes.Last());
            }

            AddColumn(column, data.Metadata.GetCaptionAndUnits());
        }

        protected override void AssignMeasurementFromPairsHolder(WidgetValuesHolderFromPairs pairsHolder)
        {
            var column = new TableColumn(pairsHolder.GetChosenSensorData()) { PairsHolder = pairsHolder };
            timeWindowHolder.InitOnPairsHolderAdded(pairsHolder);
            AddColumn(column, pairsHolder.GetCaptionAndUnits());
        }

        private void AddColumn(TableColumn column, string header)
        {
            // The list and the table get the new column together, which keeps their indexes
            // aligned for RedrawRows.
            columns.Add(column);
            sensorTable.AddColumnWithHeaderName(header);
            RedrawRows();
        }

        /// <summary>
        /// Detaches the last column, from the table too.
        /// </summary>
        public override void DetachSensor()
        {
            if (IsEmpty())
            {
                return;
            }

            // The table column is deleted before the value column is removed from the list.
            sensorTable.DeleteColumn(columns.Count);
            DetachSensorByIndex(columns.Count - 1);
        }

        /// <summary>
        /// index counts the value columns only; the table's column is removed by the caller.
        /// </summary>
        public void DetachSensorByIndexAndUpdateUI(int index)
        {
            DetachSensorByIndex(index);
            TrySetButtonsState();
        }

        private void DetachSensorByIndex(int index)
        {
            // Terminate comes before removal, so a live holder is shut down while the column can
            // still be reached.
            columns[index].Terminate();
            columns.RemoveAt(index);

            if (IsEmpty())
            {
                // Removing the last column also stops the measurement window and clears the chosen
                // sensor data.
                measurementInWindow.Stop();
                ResetChosenSensorDatas();
            }
            else
            {
                // Otherwise the chosen data follows the last remaining column.
                chosenSensorData = (true, columns[^1].Data);
            }

            RedrawRows();
        }

        public override bool IsEmpty()
        {
            return columns.Count == 0;
        }

        public override bool IsSensorAttached(SensorDataForWidget sensorDataForWidget)
        {
            // Only live columns count, so a loaded measurement of the same sensor does not block
            // attaching it live.
            return columns.Any(c => c.IsLive && c.Data.SensorData == sensorDataForWidget);
        }

        public override Dictionary<ChosenSensorData, List<int>> GetAllAttachedLiveSensorsWithActiveChannels()
        {
            // Each live column maps to a one-item list holding its own channel.
            return columns.Where(c => c.IsLive)
                .ToDictionary(c => c.Data, c => new List<int> { c.Data.SensorData.Channel });
        }

        public override HashSet<string> GetSessionMeasurementIDs()
        {
            // Each entry is the session and the measurement identifier joined into one string.
            return new HashSet<string>(columns.Select(c => c.Data.Session + c.Data.MeasurementIdentifier));
        }

        public override (bool, bool) OnSensorStateChanged(ISensor sensor, bool state)
        {
            // An empty table may take a newly connected locked sensor; columns of a sensor that
            // goes away keep their values.
            if (IsEmpty() && state)
            {
                // Only an empty table reacts to a sensor connecting; in every other case the
                // buttons are refreshed and (false, false) is returned.
                return (TryAttachLockedSensorOnConnection(sensor.SensorData.sensorName), true);
            }

            TrySetButtonsState();
            return (false, false);
        }

        /// <summary>
        /// A live column keeps reading its channel; a switched-off port leaves its cells empty.
        /// </summary>
        public override void OnSensorPortSwitched(ISensor sensor, int port, bool state)
        {
            TrySetButtonsState();
        }

        #endregion

        #region Measurement

        private void RestartMeasurement()
        {
            // The start time is the current Unix time in milliseconds, and the time window starts
            // from the same value.
            var startTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            measurementInWindow = new MeasurementInWindowInfo(startTime, WidgetValuesHolder.GetNextMeasurementIndex(), false);
            timeWindowHolder.OnMeasurementStarted(startTime);
        }

        public override void StartMeasurement()
        {
            // Every start makes a new measurement, so each live column gets a fresh holder bound
            // to the new index and start time.
            RestartMeasurement();
            foreach (var column in columns.Where(c => c.IsLive))
            {
                column.StartLive(measurementInWindow);
            }
            RedrawRows();
            TrySetButtonsState();
        }

        public override void StopMeasurement()
        {
            measurementInWindow.Stop();
            // The stop time is set 300 ms before now; StopOnGettingReport uses the same offset.
            var stopTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            foreach (var column in columns)
            {
                // Columns without a live holder ignore Stop.
                column.Stop(null, stopTime);
            }
            TrySetButtonsState();
        }

        public override bool TryStart()
        {
            // Returns false without changes when a measurement already runs or no live column
            // exists to measure.
            if (IsMeasurementRunning || !columns.Any(c => c.IsLive))
            {
                return false;
            }

            StartMeasurement();
            return true;
        }

        public override bool TryStop()
        {
            if (!IsMeasurementRunning)
            {
                return false;
            }

            StopMeasurement();
            return true;
        }

        protected override bool BeforeComponentsStopped()
        {
            // A stopped table has nothing to stop: its files can be taken at once.
            if (!IsMeasurementRunning)
            {
                return true;
            }

            // A running table only marks its window as stopped here and returns false;
            // AfterComponentsStopped refreshes the buttons afterwards.
            measurementInWindow.Stop();
            return false;
        }

        protected override void AfterComponentsStopped()
        {
            TrySetButtonsState();
        }

        protected override IEnumerable<IReportableWidgetComponent> GetReportableComponents()
        {
            return columns;
        }

        protected override void SetButtonsState()
        {
            base.SetButtonsState();
            // A stopped table with one loaded column, for example, turns run and stop off and
            // turns the scroll buttons and the graph button on.
            var anyLive = columns.Any(c => c.IsLive);
            changeRunAllButtonState(anyLive && !IsMeasurementRunning);
            changeStopAllButtonState(IsMeasurementRunning);
            changeBackAndForwardButtonHolderState(!IsMeasurementRunning && !IsEmpty());
            changeToGraphButtonState(!IsEmpty());
        }

        /// <summary>
        /// The column chosen by its number (from 1) opens on a graph: live while it is measured,
        /// otherwise as a stored measurement.
        /// </summary>
        private void ShowColumnOnGraph()
        {
            // Empty or non-numeric text, 0, or a number above the column count shows the message
            // for 2 seconds and opens nothing.
            if (!int.TryParse(columnNumberInputField.text, out var number) || number < 1 || number > columns.Count)
            {
                LoadingProgress.instance.RedProgramMessageShow(NOTHING_TO_SHOW_LABEL, null, 2f, true);
                return;
            }

            var column = columns[number - 1];
            // A live column whose measurement was stopped opens as a stored measurement, using the
            // session and identifier StartLive gave it.
            if (column.IsLive && IsMeasurementRunning)
            {
                BlockDisplay.Instance.ShowSensorBlockLive("graph", column.Data.SensorData);
                return;
            }

            BlockDisplay.Instance.ShowSensorBlockLoaded("graph",
                new LoadedMeasurementInfoData(column.Data.Metadata, column.Data.Session, column.Data.MeasurementIdentifier));
        }

        public override void OnDestroy()
        {
            // Every live holder is terminated before the base class is destroyed.
            foreach (var column in columns)
            {
                column.Terminate();
            }
            base.OnDestroy();
        }

        #endregion

        /// <summary>
        /// One value column: a live sensor read through its values holder, a stored measurement
        /// read once from the database, or values made from a graph's slices.
        /// </summary>
        private class TableColumn : IReportableWidgetComponent
        {
            /// <summary>
            /// Replaced by StartLive, so after a start it describes the live measurement rather
            /// than the data the column was built with.
            /// </summary>
            public ChosenSensorData Data { get; private set; }
            public WidgetValuesHolderFromPairs PairsHolder { get; set; }
            /// <summary>
            /// LoadedTimes and loadedValues are parallel lists, both filled in the same LoadValues
            /// callback, so index i of one matches index i of the other.
            /// </summary>
            public List<long> LoadedTimes { get; } = new List<long>();
            private readonly List<float> loadedValues = new List<float>();
            private WidgetValuesHolderReal liveHolder;

            public bool IsLive => Data.Type == ValueTypes.Live;

            public TableColumn(ChosenSensorData data)
            {
                Data = data;
            }

            /// <summary>
            /// A new measurement gets a new holder, so its values are stored under a new
            /// measurement identifier.
            /// </summary>
            public void StartLive(MeasurementInWindowInfo measurementInWindow)
            {
                // A previous holder is terminated before the new one is created, so a restarted
                // column never has two holders running.
                liveHolder?.Terminate(null);
                var sensor = SensorsController.Instance.GetSensor(Data.SensorData.ID);
                liveHolder = WidgetValuesHolderReal.CreateLive(Data.SensorData, measurementInWindow.Index,
                    measurementInWindow.StartTime, measurementInWindow, sensor);
                // Data is rebuilt as live data in the current session with the new holder's
                // metadata; reports and the graph button then read this measurement.
                Data = new ChosenSensorData(ValueTypes.Live, DataRepository.Instance.CurrentSessionID, Data.SensorData,
                    measurementInWindow, liveHolder.MeasurementMetadata);
                liveHolder.Launch();
            }

            public async Task LoadValues(bool isReport)
            {
                // Turns the repository callback into an awaitable task; LoadValues finishes only
                // after the callback has run, and TrySetResult ignores any later call.
                var loading = new TaskCompletionSource<bool>();
                var request = new DataRepository.LoadValuesRequestInfo(false, -1, Data.MeasurementIdentifier, isReport);
                DataRepository.Instance.GetValuesForMeasurementWithConditionAsync(Data.Session, request,
                    (times, values, _, _, _) =>
                    {
                        LoadedTimes.AddRange(times);
                        loadedValues.AddRange(values);
                        loading.TrySetResult(true);
                    }, -1);
                await loading.Task;
            }

            /// <summary>
            /// The last value at or before the time; none before the first or after the last one.
            /// </summary>
            public float? GetValueByTime(long time)
            {
                // A live holder takes precedence over loaded values.
                if (liveHolder != null)
                {
                    return liveHolder.TryGetValueByTime(time);
                }

                // No value is returned when nothing is loaded or the time lies outside the loaded
                // range.
                if (LoadedTimes.Count == 0 || time < LoadedTimes[0] || time > LoadedTimes[^1])
                {
                    return null;
                }

                // With times [0, 100, 200], a time of 150 gives index 1 and 200 gives index 2,
                // while 250 has already returned null above.
                return loadedValues[LoadedTimes.FindLastIndex(t => t <= time)];
            }

            public void Stop(Action callback, long stopTime)
            {
                // Columns that never started live ignore Stop and Terminate.
                liveHolder?.OnStop(callback, stopTime);
            }

            public void Terminate()
            {
                liveHolder?.Terminate(null);
            }

            public (string filePath, string fileName, bool isLocalFile) GetMeasurementFile()
            {
                // The file is made from this column's session and measurement identifier.
                return DataRepository.Instance.CreateMeasurementFile(Data.Session, Data.MeasurementIdentifier);
            }

            /// <summary>
            /// A column that is not measuring has nothing to save and answers at once.
            /// </summary>
            public void StopOnGettingReport(Action callback)
            {
                if (liveHolder == null || liveHolder.IsStopped)
                {
                    callback();
                    return;
                }

                // A measuring column runs the callback only once its holder has stopped, with the
                // stop time set 300 ms before now.
                liveHolder.OnStop(callback, DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300);
            }
        }
    }
}
