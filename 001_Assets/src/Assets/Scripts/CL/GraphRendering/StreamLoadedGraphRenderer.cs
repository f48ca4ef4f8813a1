/*
 * A graph renderer for measurements that are already stored rather than streaming. It either loads
 * a recorded measurement from the data repository by session and identifier, or takes its points
 * from a pairs holder, and then buckets the values by time and redraws the line. Both Init
 * overloads set up shared references, create the MeshLine, read the data and register a legend
 * entry. The finishing discretization step sets the bucket borders and point offset in
 * savedMeasurementData, marks the renderer initialized and passes the points to SetDataAndRedraw.
 * Restarts and time-range changes destroy the line and run the first Init again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL.Database;
using CL.GraphRendering.VisualGraphTools.WindowAxisTools;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL.GraphRendering
{
    //так как загруженные с диска измерения будут храниться в списке все, само измерение обрезать смысла нет
    //а вот обрезать ось в обработчике нужно обязательно
    public class StreamLoadedGraphRenderer : StreamGraphRenderer
    {
        private MeasurementMetadata metadata;
        private string SessionID { get; set; } //'cause empty sessionID is a valid value
        private string measurementIdentifier;
        /// <summary>
        /// Legend key used in pairs mode, where SessionID is never set.
        /// </summary>
        private string pairsLegendSessionID;
        
        public override ValueTypes Type => ValueTypes.Loaded;
        
        public override bool IsForReport => isForReport;
        
        public override bool IsShowingLoadedValues => true;

        private bool isForReport;
        /// <summary>
        /// Set only after the first successful discretization. ManualUpdateLiveByTime checks it, so
        /// scrolling waits until data has been drawn.
        /// </summary>
        private bool initialized;


        public override string GetSessionID() => SessionID;
        public override MeasurementMetadata GetMeasurementMetadata() => metadata;

        /// <summary>
        /// The data load is started without being awaited, so this Init returns and adds the legend
        /// entry before any values arrive.
        /// </summary>
        public void Init(string sessionID, string fullMeasurementIdentifier, MeasurementInWindowInfo measurementInWindowInfo,
                         BoundPositions windowBounds,
                         IRendererSynchronizer synchronizer,
                         OrdinataRangeSetter ordinataRangeSetter,
                         MeasurementMetadata metadata, 
                         bool isForReport, 
                         GraphTimeWindowHolder graphTimeWindowHolder, 
                         IRendererLegendUpdater legendUpdater,
                         bool isSloped)
        {
            this.synchronizer = synchronizer;
            this.isSloped = isSloped;
            
            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);
            SetupValuesHolderAndMeasurement(fullMeasurementIdentifier, sessionID, isForReport, measurementInWindowInfo);
            
            // Metadata is assigned before InitBaseRenderer and the load, both of which read it.
            this.metadata = metadata;
            
            SetCountOfPointsToStoreForScrolling();
            InitBaseRenderer(metadata.SensorLabel, metadata.Caption);
            InitializeLine();
            GetInitialValuesFromDatabaseByTimestampsAsync();
            
            legendUpdater.AddNewRendererLegend(ConnectedColor, SessionID, Label);
        }

        public void Init(WidgetValuesHolderFromPairs pairsHolder,
                         BoundPositions windowBounds,
                         IRendererSynchronizer synchronizer,
                         OrdinataRangeSetter ordinataRangeSetter,
                         GraphTimeWindowHolder graphTimeWindowHolder, 
                         IRendererLegendUpdater legendUpdater)
        {
            this.synchronizer = synchronizer;
            isSloped = pairsHolder.IsSloped;
            
            SetInitialReferences(graphTimeWindowHolder, legendUpdater, windowBounds, ordinataRangeSetter);
            // Set before anything reads MeasurementStartTime, because that property switches on
            // this flag.
            fromPairsModeEnabled = true;
            this.pairsHolder = pairsHolder;

            SetCountOfPointsToStoreForScrolling();
            InitBaseRenderer(pairsHolder.GetLabel(), pairsHolder.GetCaption());
            InitializeLine();
            // Times must contain at least one entry, since its first and last elements are read
            // directly. They become the min and max total times.
            savedMeasurementData = new SavedMeasurementData(pairsHolder.Times[0], pairsHolder.Times[pairsHolder.Times.Count-1]);
            GetInitialValuesFromSliceHolder();
                
            // The legend is keyed by the repository's current session ID, kept so SetConnectedColor
            // and OnDestroy use the same key; SessionID stays unset.
            pairsLegendSessionID = DataRepository.Instance.CurrentSessionID;
            legendUpdater.AddNewRendererLegend(ConnectedColor, pairsLegendSessionID, Label);
        }


        private void SetupValuesHolderAndMeasurement(string fullMeasurementIdentifier, string sessionID, bool isForReport, MeasurementInWindowInfo measurementInWindowInfo)
        {
            measurementIdentifier = fullMeasurementIdentifier;

            // The identifier is split into sensor data, measurement index and start time, which
            // are used to build the loaded values holder.
            var answer = DataRepository.DecodeMeasurementIdentifier(fullMeasurementIdentifier);
            Debug.Log(answer.sensorData.ToString());
            
            this.isForReport = isForReport;
            SessionID = sessionID;
            valuesHolder = WidgetValuesHolderReal.CreateLoaded(answer.sensorData, answer.measurementIndex, answer.measurementStartTime, measurementInWindowInfo);
        }

        protected override void InitializeLine() =>
            line = new MeshLine($"Line", mappedValues, thickness * CanvasCL.Instance.CanvasScale, rootElement, ConnectedColor, isSloped);


        //PERCENT_TO_POPULATE_SCREEN_BACKWARD позволяет загружать не только часть, видимую на экране, но и часть, условно находящуюся слева (до открытия/перезапуска)
        //это позволяет уменьшить время, которое можно увеличивать/уменьшать без дополнительного получения значений
        private async void GetInitialValuesFromDatabaseByTimestampsAsync()
        {
            // The session's max time is awaited first, so the range below is built after it has
            // been set.
            long actualMaxTime = await DataRepository.Instance.GetMaxAvailableTimeInSession(SessionID, measurementIdentifier);
            SetMaxAvailableTime(actualMaxTime);

            long leftTimeEdge = graphTimeWindowHolder.RelTimesEdges.Item1;

            //сначала определяем, какие значения нам нужны сейчас (с учетом отступа назад)
            //Мы по любому показываем не отдельный измерение, а суммарную визуализацию
            long firstTimeToGetFromDB = MeasurementStartTime + leftTimeEdge - graphTimeWindowHolder.MsOnScreen;
            // If the start lies past the data, it is moved to one screen before the end. It is
            // then never allowed below MinTimeTotal. With max 3500 and min 2000, 1500 becomes
            // 2000.
            if (firstTimeToGetFromDB > savedMeasurementData.MaxTimeTotal)
            {
                firstTimeToGetFromDB = savedMeasurementData.MaxTimeTotal - graphTimeWindowHolder.MsOnScreen;
            }
            firstTimeToGetFromDB = Math.Max(savedMeasurementData.MinTimeTotal, firstTimeToGetFromDB);
            
            // Requests four screen widths, capped at the discretized max time.
            long lastTimeToGetFromDB = firstTimeToGetFromDB + graphTimeWindowHolder.MsOnScreen * 4; //4 это PERCENT_TO_POPULATE_SCREEN_BACKWARD + PERCENT_TO_POPULATE_SCREEN_FORWARD
            lastTimeToGetFromDB = Math.Min(savedMeasurementData.GetMaxTimeTotalDiscretized(graphTimeWindowHolder, false), lastTimeToGetFromDB);
            
            
            long maxTimeTotal = savedMeasurementData.GetMaxTimeTotalDiscretized(graphTimeWindowHolder, false);//MsForPoint is initialized
            // The discretized max is stored so later bucket checks can compare against it.
            savedMeasurementData.SetCalculatedMaxTotalDiscretizedTime(maxTimeTotal);
            DataRepository.Instance.GetValuesForMeasurementAsync(SessionID, measurementIdentifier,
                                                                 OnGotInitialDataForScrollingWithDiscretization,
                                                                 firstTimeToGetFromDB, lastTimeToGetFromDB,
                                                                 IsForReport, -1);
        }
        private void OnGotInitialDataForScrollingWithDiscretization(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            // The end is pushed to at least one screen width after the start, so a short
            // measurement still spans the screen.
            long lastTimeToAdd = lastRequestedTime;
            if (lastTimeToAdd < MeasurementStartTime + graphTimeWindowHolder.MsOnScreen)
            {
                lastTimeToAdd = MeasurementStartTime + graphTimeWindowHolder.MsOnScreen;
            }

            // One bucket per MsForPoint across the span, plus one, with a floor of 501. For
            // example, a 10000 ms span at 10 ms per point gives 1001, while a 2000 ms span gives
            // 201, which is raised to 501.
            long numberOfBuckets = (lastTimeToAdd - firstRequestedTime) / graphTimeWindowHolder.MsForPoint + 1;
            if (numberOfBuckets < 501) numberOfBuckets = 501;
            
            var (discretizedTimes, discretizedValues) = DiscretizeValuesByTimestamps(times, values,
                                                                                     numberOfBuckets,
                                                                                     lastTimeToAdd, false);
            if (discretizedTimes.Count == 0)
            {
                Debug.LogError($"Discretized zero values");
                return;
            }
            
            // Buckets run from the measurement start to the last discretized time.
            savedMeasurementData.SetBucketBorders(MeasurementStartTime, discretizedTimes.Last());
            
            // Counts how many points the last discretized time lies beyond the right screen edge.
            // For example, last 13000, start 1000, right edge 10000 and 10 ms per point give 200.
            int offsetFromLastPointInCurrentChunk = 
                (int) (discretizedTimes.Last() - (MeasurementStartTime + graphTimeWindowHolder.RelTimesEdges.Item2)) 
                / graphTimeWindowHolder.MsForPoint;//Нужно, чтобы правильно накопить offsetFromLastPointInCurrentChunk
            savedMeasurementData.SetOffset(offsetFromLastPointInCurrentChunk);

            initialized = true;
            
            SetDataAndRedraw(discretizedTimes, discretizedValues);
        }
        
        
        
        /// <summary>
        /// Pairs-mode version of the initial load. The max time is simply the last pair time, so
        /// the repository is not queried.
        /// </summary>
        private void GetInitialValuesFromSliceHolder()
        {
            List<long> times = pairsHolder.Times;
            long actualMaxTime = times[times.Count - 1];
            SetMaxAvailableTime(actualMaxTime);
            
            
            long maxTimeTotal = pairsHolder.GetMaxTimeTotalDiscretized(graphTimeWindowHolder);//MsForPoint is initialized
            
            savedMeasurementData.SetCalculatedMaxTotalDiscretizedTime(maxTimeTotal);
            DiscretizeDataFromSliceHolder();
        }
        private void DiscretizeDataFromSliceHolder()
        {
            // At least two pairs are needed; with fewer the method returns without drawing or
            // setting initialized.
            if (pairsHolder.Times.Count < 2)
            {
                Debug.LogError($"Not enough values to discretize data");
                return;
            }
            
            long lastTimeToAdd = savedMeasurementData.MaxTotalDiscretizedTime;
            if (lastTimeToAdd < MeasurementStartTime + graphTimeWindowHolder.MsOnScreen)
            {
                lastTimeToAdd = MeasurementStartTime + graphTimeWindowHolder.MsOnScreen;
            }

            // Counted from the measurement start, whereas the repository path counts from the
            // first requested time.
            long numberOfBuckets = (lastTimeToAdd - MeasurementStartTime) / graphTimeWindowHolder.MsForPoint + 1;
            if (numberOfBuckets < 501) numberOfBuckets = 501;

            // The pair values are unwrapped to floats for the diagonal discretization.
            var floatList = new List<float>(pairsHolder.Values.Select(v => v.Value));
            var (discretizedTimes, discretizedValues) = DiscretizeValuesByTimestampsDiagonally(pairsHolder.Times, 
                                                                                               floatList,
                                                                                               numberOfBuckets,
                                                                                               lastTimeToAdd);
            if (discretizedTimes.Count == 0)
            {
                Debug.LogError($"Discretized zero values");
                return;
            }
            
            savedMeasurementData.SetBucketBorders(MeasurementStartTime, discretizedTimes.Last());
            
            int offsetFromLastPointInCurrentChunk = 
                (int) (discretizedTimes.Last() - (MeasurementStartTime + graphTimeWindowHolder.RelTimesEdges.Item2)) / graphTimeWindowHolder.MsForPoint;//Нужно, чтобы правильно накопиться offsetFromLastPointInCurrentChunk
            savedMeasurementData.SetOffset(offsetFromLastPointInCurrentChunk);

            initialized = true;
            
            SetDataAndRedraw(discretizedTimes, discretizedValues);
        }
        
        public override string GetUnits() => metadata.Units;

        protected override void ResetValuesToShow(bool afterSwitch) { }
        
        protected override Vector2 GetDefaultValueRangeFromSensor() => new Vector2(metadata.MinValue, metadata.MaxValue);
        
        //нет нужды добавлять скроллинг, ведь в лайв мы его не  получим
        protected override void PrepareInitialValues()
        {
            // Fresh lists on each call, with no extra points kept for scrolling.
            mappedValues = new List<NullableTimedValue>();
            indexesOnScreen = new List<int>();
            GetScaleFactor();
            SetGraphFieldWidth();
        }
        
        
        public override string GetMeasurementIdentifier() => measurementIdentifier;
        
        public override void SetConnectedColor(Color color)
        {
            base.SetConnectedColor(color);
            // The legend key depends on the mode, matching the key used when the entry was added.
            rendererLegendUpdater.UpdateColorOfRenderer(ConnectedColor, fromPairsModeEnabled ? pairsLegendSessionID : SessionID);
            ForceSetConnectedColor();
        }
        
        //абсолютно нет смысла вычислять вью и обрезку здесь, ведь они прищли готовыми
        protected override void FullRedraw() => ProvokeRedraw();

        protected override void ProvokeRedraw()
        {
            // Values are mapped first, so the line is drawn from the current mapping.
            MapValues();
            UpdatePointsAndDrawLine(true);
        }

        protected override void RedrawAfterBoundsChanged()
        {
            // The base runs first; the values are then remapped for the new bounds.
            base.RedrawAfterBoundsChanged();
            ProvokeRedraw();
        }
        
        public override ValueTuple<string, string, bool> GetMeasurementFile() => 
            DataRepository.Instance.CreateMeasurementFile(SessionID,
                                                          measurementIdentifier);
        

        /// <summary>
        /// The old line is destroyed before Init builds a new one with the current settings. The
        /// synchronizer refreshes its tools afterwards.
        /// </summary>
        public override void UpdateTimeRange()
        {
            line.DestroyMeshLineObj();
            Init(SessionID,
                 measurementIdentifier,
                 valuesHolder.MeasurementInWindow, 
                 bounds, synchronizer, ordinataRangeSetter, metadata, isForReport, graphTimeWindowHolder, rendererLegendUpdater,
                 isSloped);
            synchronizer.UpdateTools();
        }

        public override void ManualUpdateLiveByTime(List<long> absTimes, List<long> relTimes)
        {
            // Scrolls left by the number of new times, but only once data is loaded and the latest
            // relative time is past one screen width.
            if (relTimes.Last() > graphTimeWindowHolder.MsOnScreen && initialized)
            {
                ScrollGraph(-absTimes.Count);
            }
        }

        public override void ManualUpdateInStoppedMeasurement()
        {
        }

        public override void OnScalingStarted() { }
        public override void OnScalingEnded() { }
        

        public override long GetSessionLength()
        {
            // The span between the min and max times saved at Init.
            return savedMeasurementData.MaxTimeTotal - savedMeasurementData.MinTimeTotal;
        }

        public override void OnSensorChangedConnectionState(bool state)
        {
        }
        
        /// <summary>
        /// The new window info goes to the values holder before Init reads it back. Unlike
        /// UpdateTimeRange, this does not refresh the synchronizer.
        /// </summary>
        public override void RestartMeasurement(MeasurementInWindowInfo measurementInWindowInfo, GraphTimeWindowHolder graphTimeWindowHolder)
        {
            this.graphTimeWindowHolder = graphTimeWindowHolder;
            
            valuesHolder.SetMeasurementInWindow(measurementInWindowInfo);
            line.DestroyMeshLineObj();
            Init(SessionID, 
                 measurementIdentifier,
                 valuesHolder.MeasurementInWindow,
                 bounds, synchronizer, ordinataRangeSetter, metadata, isForReport,
                 graphTimeWindowHolder, //restarting only happens when some settings are changed. And this may cause graphTimeWindowHolder to change
                 rendererLegendUpdater,
                 isSloped);
        }

        public override void StopOnGettingReport(Action action)
        {
            // There is nothing to stop, so the callback runs immediately.
            action();
        }

        public override void StopMeasurement(bool clearAfterStop)
        {
        }

        public override long MeasurementStartTime => 
            fromPairsModeEnabled 
                ? pairsHolder.GetMeasurementStartTime() 
                : valuesHolder.MeasurementStartTime;
        
        public override string GetCaptionAndUnitsLabel()
        {
            return fromPairsModeEnabled 
                ? pairsHolder.GetCaptionAndUnits() 
                : metadata.Caption + ", " + metadata.Units;
        }

        public override bool CompareData(GraphRendererBase anotherRenderer)
        {
            if (!fromPairsModeEnabled)
            {
                return base.CompareData(anotherRenderer);
            }
            
            StreamLoadedGraphRenderer anotherStreamRenderer = anotherRenderer as StreamLoadedGraphRenderer;
            // In pairs mode, two renderers match only if the other is also of this type and its
            // pairs holder shares parents with this one.
            return anotherStreamRenderer != null && pairsHolder.CompareParents(anotherStreamRenderer.pairsHolder);
        }
        public override ChosenSensorData GetChosenSensorData()
        {
            return fromPairsModeEnabled 
                ? pairsHolder.GetChosenSensorData() 
                : new ChosenSensorData(ValueTypes.Loaded, SessionID, valuesHolder.SensorData, valuesHolder.MeasurementIndex, measurementIdentifier, metadata);
        }

        protected void OnDestroy()
        {
            // Removes the legend entry under the same mode-dependent key that was used to add it.
            rendererLegendUpdater.RemoveRendererLegend(fromPairsModeEnabled ? pairsLegendSessionID : SessionID);
        }

        /// <summary>
        /// Pairs mode never ignores values; otherwise the values holder decides.
        /// </summary>
        public override bool IsIgnoringValues => !fromPairsModeEnabled && valuesHolder.IsIgnoringValues;
    }
}
