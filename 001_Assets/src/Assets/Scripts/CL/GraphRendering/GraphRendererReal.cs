/*
 * Abstract base for graphs that plot a real sensor's measurement, live or loaded, and let them
 * scroll through saved history. Scrolling moves an offset kept in savedMeasurementData, remaps and
 * redraws the visible window, then checks whether less than one screen of loaded points remains
 * beyond the visible edge. If so it asks DataRepository asynchronously for the next portion. The
 * load callbacks resample the raw timestamps onto the fixed MsForPoint grid, prepend or append the
 * result to timesToShow/valuesToShow, trim those lists to valuesToStoreForScrolling and update the
 * bucket borders and offset, which GetTimesOnScreen and GetValuesOnScreen then read to pick the
 * visible slice.
 */
using Assets.Scripts.CL.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.CL.GraphRendering
{
    public abstract class GraphRendererReal : GraphRendererBase, IReportableWidgetComponent
    {

        /// <summary>
        /// Threshold as a fraction of MsOnScreen: a new portion is requested once the loaded data
        /// beyond the visible edge covers less than this, i.e. less than one full screen.
        /// </summary>
        private const float LIMIT_TO_GET_DATA = 1f;

        /// <summary>
        /// Upper bound on the number of points kept in timesToShow/valuesToShow while scrolling;
        /// the load callbacks trim the far end when a new portion would exceed it. Set to four
        /// screens by SetCountOfPointsToStoreForScrolling.
        /// </summary>
        protected int valuesToStoreForScrolling;

        /// <summary>
        /// Holds the measurement's total time bounds, the borders of the currently loaded chunk and
        /// the scroll offset counted in points back from the chunk's last point; replaced wholesale
        /// by SetMaxAvailableTime and SetEdgeTimesForLoadedMeasurement.
        /// </summary>
        protected SavedMeasurementData savedMeasurementData;

        protected WidgetValuesHolderReal valuesHolder;

        protected WidgetValuesHolderFromPairs pairsHolder;

        /// <summary>
        /// Selects whether the sensor data and the initial value range come from pairsHolder
        /// instead of valuesHolder.
        /// </summary>
        protected bool fromPairsModeEnabled;

        #region Getters

        /// <summary>
        /// Reads valuesHolder even when fromPairsModeEnabled is set, unlike GetSensorData.
        /// </summary>
        public override string ID
        {
            get { return valuesHolder.SensorData.ID; }
        }

        public override int Channel
        {
            get { return valuesHolder.SensorData.Channel; }
        }

        #endregion

        /// <summary>
        /// Returns the value holder's sensor normally, or the sensor currently chosen in
        /// pairsHolder in pairs mode.
        /// </summary>
        public SensorDataForWidget GetSensorData()
        {
            if (!fromPairsModeEnabled)
            {
                return valuesHolder.SensorData;
            }

            return pairsHolder.GetChosenSensorData().SensorData;
        }

        public abstract string GetSessionID();

        public abstract string GetMeasurementIdentifier();

        public abstract bool IsForReport { get; }

        public abstract bool IsShowingLoadedValues { get; }

        public abstract (string, string, bool) GetMeasurementFile();

        public abstract MeasurementMetadata GetMeasurementMetadata();

        /// <summary>
        /// Starts the value range from the sensor's default range, or in pairs mode from the range
        /// pairsHolder reports.
        /// </summary>
        protected override void InitValueRange()
        {
            if (!fromPairsModeEnabled)
            {
                valueRange = GetDefaultValueRangeFromSensor();
                return;
            }

            valueRange = pairsHolder.GetValueRange();
        }

        protected abstract Vector2 GetDefaultValueRangeFromSensor();

        public override bool IsIgnoringValues => valuesHolder.IsIgnoringValues;

        #region Comparing
        /// <summary>
        /// Two renderers match only when the other has the same Type, is also a GraphRendererReal,
        /// and its holder has equal SensorData (compared with ==) and the same measurement start
        /// time.
        /// </summary>
        public override bool CompareData(GraphRendererBase anotherRenderer)
        {
            if (anotherRenderer.Type != Type)
            {
                return false;
            }

            var anotherReal = anotherRenderer as GraphRendererReal;

            if (anotherReal == null)
            {
                return false;
            }

            return valuesHolder.SensorData == anotherReal.valuesHolder.SensorData
                   && valuesHolder.MeasurementStartTime == anotherReal.valuesHolder.MeasurementStartTime;
        }

        /// <summary>
        /// Compares only the sensor data, not the measurement start time.
        /// </summary>
        public bool CompareData(SensorDataForWidget data)
        {
            return valuesHolder.SensorData == data;
        }

        public abstract void OnSensorChangedConnectionState(bool state);

        #endregion

        #region SensorActions
        public override void IgnoreSensorValues()
        {
            valuesHolder.IgnoreValues();
        }

        public override void StopIgnoringSensorValues()
        {
            valuesHolder.StopIgnoringValues();
        }

        public void ForceSaveValues(Action callbackAfterSave)
        {
            valuesHolder.ForceSave(callbackAfterSave);
        }

        public abstract void StopOnGettingReport(Action action);

        #endregion

        #region UpdatingMeasurement

        /// <summary>
        /// Swaps in a fresh live holder for a new measurement in the window. The old holder is
        /// terminated with the time of the last shown point, or with the current Unix time minus
        /// 300 ms when nothing has been shown yet. The replacement reuses the old holder's
        /// SensorData and Sensor, read before the field is overwritten, and is launched
        /// immediately.
        /// </summary>
        protected void ResetValuesHolder(MeasurementInWindowInfo measurementInWindow)
        {
            long relativeTimeFromLastValue;
            if (timesToShow.Count > 0)
            {
                relativeTimeFromLastValue = timesToShow.Last();
            }
            else
            {
                relativeTimeFromLastValue = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            }

            valuesHolder.Terminate(null, relativeTimeFromLastValue);

            valuesHolder = WidgetValuesHolderReal.CreateLive(valuesHolder.SensorData, measurementInWindow.Index, measurementInWindow.StartTime, measurementInWindow, valuesHolder.Sensor);
            valuesHolder.Launch();
        }

        /// <summary>
        /// For loaded values with at least one point the starting index is shifted by the saved
        /// scroll offset; live data and empty lists use no offset.
        /// </summary>
        protected override int TryGetOffsetForStartingIndex()
        {
            if (IsShowingLoadedValues && valuesToShow.Count > 0)
            {
                return savedMeasurementData.OffsetFromLastPointInCurrentChunk;
            }

            return 0;
        }

        #endregion

        #region ScrollValues

        /// <summary>
        /// Converts a drag into a fraction of the graph field width, e.g. 150 px on a 600 px field
        /// gives 0.25.
        /// </summary>
        public override float GetDeltaForDragScrolling(float draggedPixels)
        {
            return (draggedPixels / graphFieldWidth);
        }

        /// <summary>
        /// Caps how many points the view may still move right before passing
        /// MaxTotalDiscretizedTime. Example with MsForPoint = 100: 250 ms left gives ceil(2.5) = 3,
        /// so a request for 5 returns 3; a border overshot by less than one point (say -50 ms)
        /// still allows 1, and anything further past allows 0.
        /// </summary>
        public override int GetPointsToRightBorderForScrolling(int pointsRequested, long rightRelativeTime)
        {
            var absoluteTime = MeasurementStartTime + rightRelativeTime;
            var timeToBorder = savedMeasurementData.MaxTotalDiscretizedTime - absoluteTime;

            if (timeToBorder < 0 && timeToBorder > -graphTimeWindowHolder.MsForPoint)
            {
                return 1;
            }

            if (timeToBorder < 0)
            {
                return 0;
            }

            var pointsAvailable = Mathf.CeilToInt((float)timeToBorder / graphTimeWindowHolder.MsForPoint);

            return Mathf.Min(pointsRequested, pointsAvailable);
        }

        /// <summary>
        /// Keeps four screens' worth of points, e.g. 400 when 100 points fit on screen.
        /// </summary>
        protected void SetCountOfPointsToStoreForScrolling()
        {
            valuesToStoreForScrolling = valuesOnScreenCount * 4;
        }

        /// <summary>
        /// Scrolls by offset points using this renderer's own session and measurement identifiers;
        /// a negative offset moves toward later data.
        /// </summary>
        public void ScrollGraph(int offset)
        {
            ScrollGraphWithChosenSessionID(offset, GetSessionID(), GetMeasurementIdentifier());
        }

        /// <summary>
        /// Set once the view has been replaced by empty points, so further scrolls past the loaded
        /// data do not rebuild and redraw the same empty line.
        /// </summary>
        private bool wasEmptyOnLastScroll;

        private void ScrollGraphWithChosenSessionID(int offset, string sessionID, string sensorID)
        {
            // The offset is changed first because the branches below and the window check all read
            // the new position.
            savedMeasurementData.ChangeOffset(offset);

            // Если начало видимой части окна превысило начало загруженных значений на 500,
            // то создаем пустые точки вместо значений
            if (savedMeasurementData.OffsetFromLastPointInCurrentChunk < -501)
            {
                if (!wasEmptyOnLastScroll)
                {
                    wasEmptyOnLastScroll = true;
                    CreateEmptyMappedValues();
                    UpdatePointsAndDrawLine(true);
                }
            }
            else
            {
                // Back inside the loaded range the flag is cleared, so a later overshoot shows the
                // empty line again.
                wasEmptyOnLastScroll = false;
                var mapSucceeded = MapValues();
                UpdatePointsAndDrawLine(mapSucceeded);
            }

            // Negative offsets scroll toward the future and so look for later data; positive ones
            // look for earlier data.
            CheckAndTryShiftDataWindow(offset < 0, sessionID, sensorID);
        }

        /// <summary>
        /// Resamples raw samples onto a grid of pointsToSeek times ending at lastTimeToSeek and
        /// spaced MsForPoint apart, walking backward and inserting at the front so results come out
        /// in ascending order. Each grid time takes the latest sample at or before it, moving
        /// timeIndex only downward, so originalTimes must be ascending and non-empty. When no
        /// sample precedes a grid time, knownValue is used if canAddKnownValue is set; otherwise
        /// the loop stops and fewer than pointsToSeek points are returned.
        /// </summary>
        protected (List<long> discretizedTimes, List<float?> discretizedValues) DiscretizeValuesByTimestamps(
                                                                                List<long> originalTimes,
                                                                                List<float> originalValues,
                                                                                long pointsToSeek,
                                                                                long lastTimeToSeek,
                                                                                bool canAddKnownValue,
                                                                                float? knownValue = 0)
        {
            var discretizedTimes = new List<long>();
            var discretizedValues = new List<float?>();
            long timeToSeek = lastTimeToSeek;
            var timeIndex = originalTimes.Count - 1;
            // Largest gap in ms across which a sample is still held: 2000 with fewer than two
            // samples, otherwise ten times the average spacing rounded up, e.g. samples at 1000,
            // 1100, 1200 give 100 × 10 = 1000.
            var validTimePeriod = 2000;

            if (originalTimes.Count > 1)
            {
                long timepointsTimesSum = 0;
                long maxTimepointsDifference = 0;
                for (var i = 0; i < originalTimes.Count - 1; i++)
                {
                    var difference = originalTimes[i + 1] - originalTimes[i];
                    timepointsTimesSum += difference;
                    if (maxTimepointsDifference < difference)
                    {
                        maxTimepointsDifference = difference;
                    }
                }

                var averageDifference = (float)timepointsTimesSum / (originalTimes.Count - 1);

                validTimePeriod = (int)Mathf.Ceil(averageDifference * 10);
            }

            // Tries to place the current grid time using the sample at timeIndex; returns false
            // when that sample lies after the grid time, so the caller steps to an earlier sample.
            bool TryGetPoint()
            {
                var timeDifference = timeToSeek - originalTimes[timeIndex];

                if (timeDifference >= 0)
                {
                    discretizedTimes.Insert(0, timeToSeek);

                    // A grid time more than two points past the measurement's very last sample
                    // lies beyond the end of the data and gets no value.
                    if (originalTimes[timeIndex] == savedMeasurementData.MaxTimeTotal &&
                        timeDifference > 2 * graphTimeWindowHolder.MsForPoint)
                    {
                        discretizedValues.Insert(0, null);
                        return true;
                    }
                    else
                    if (timeDifference < validTimePeriod)
                    {
                        discretizedValues.Insert(0, originalValues[timeIndex]);
                    }
                    else
                    if (timeIndex == 0 && originalTimes[0] == savedMeasurementData.MinTimeTotal)
                    {
                        discretizedValues.Insert(0, originalValues[timeIndex]);
                    }
                    else
                    {
                        // Too far from any sample, so the gap is left empty; the first sample of
                        // the whole measurement (MinTimeTotal) is exempt above and is held across
                        // any gap.
                        discretizedValues.Insert(0, null);
                    }
                    return true;
                }

                return false;
            }

            // Each iteration fills one grid time; on failure the inner loop moves to earlier
            // samples until one lies at or before the grid time.
            for (int counter = 0; counter < pointsToSeek; counter++)
            {
                if (!TryGetPoint())
                {
                    var newPointTaken = false;
                    while (timeIndex > 0)
                    {
                        timeIndex--;
                        if (TryGetPoint())
                        {
                            newPointTaken = true;
                            break;
                        }
                    }

                    if (!newPointTaken)
                    {
                        // No earlier sample exists: with canAddKnownValue every remaining grid
                        // time gets knownValue, since timeIndex stays at 0; without it the result
                        // ends here, shorter than requested.
                        if (canAddKnownValue)
                        {
                            discretizedValues.Insert(0, knownValue);
                            discretizedTimes.Insert(0, timeToSeek);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                timeToSeek -= graphTimeWindowHolder.MsForPoint;
            }

            return (discretizedTimes, discretizedValues);
        }

        /// <summary>
        /// Same backward grid walk as DiscretizeValuesByTimestamps, but interpolates linearly
        /// between the sample at or before a grid time and the next sample when the gap exceeds one
        /// point, and always returns exactly pointsToSeek points. Example with MsForPoint = 100:
        /// samples 2 at 1000 and 6 at 1400, grid time 1200 gives ratio 200/400 = 0.5 and value 2 +
        /// 4 × 0.5 = 4.
        /// </summary>
        protected (List<long> discretizedTimes, List<float?> discretizedValues)
                                           DiscretizeValuesByTimestampsDiagonally(
                                                                List<long> originalTimes,
                                                                List<float> originalValues,
                                                                long pointsToSeek,
                                                                long lastTimeToSeek)
        {
            var discretizedTimes = new List<long>();
            var discretizedValues = new List<float?>();
            long timeToSeek = lastTimeToSeek;
            var timeIndex = originalTimes.Count - 1;


            bool TryGetPoint()
            {
                float timeDifference = timeToSeek - originalTimes[timeIndex];

                if (timeDifference >= 0)
                {
                    if (timeDifference > graphTimeWindowHolder.MsForPoint)
                    {
                        // Interpolation needs a later sample; past the last sample of the list the
                        // point is left empty.
                        if (timeIndex < originalTimes.Count - 1)
                        {
                            var leftPointsTimeGap = originalTimes[timeIndex + 1] - originalTimes[timeIndex];
                            var valuesGap = originalValues[timeIndex + 1] - originalValues[timeIndex];
                            var ratioOfDifferenceInTimeForPointToSeek = timeDifference / leftPointsTimeGap;
                            var newPointValue = originalValues[timeIndex] + valuesGap * ratioOfDifferenceInTimeForPointToSeek;
                            
                            discretizedTimes.Insert(0, timeToSeek);
                            discretizedValues.Insert(0, newPointValue);
                        }
                        else
                        {
                            discretizedTimes.Insert(0, timeToSeek);
                            discretizedValues.Insert(0, null);
                        }
                    }
                    else
                    {
                        // Within one point of the sample its value is used as is.
                        discretizedTimes.Insert(0, timeToSeek);
                        discretizedValues.Insert(0, originalValues[timeIndex]);
                    }

                    return true;
                }

                return false;
            }

            for (int counter = 0; counter < pointsToSeek; counter++)
            {
                if (!TryGetPoint())
                {
                    var newPointTaken = false;
                    while (timeIndex > 0)
                    {
                        timeIndex--;
                        if (TryGetPoint())
                        {
                            newPointTaken = true;
                            break;
                        }
                    }

                    if (!newPointTaken)
                    {
                        // With no sample at or before the grid time an empty point is still
                        // inserted, so the count stays at pointsToSeek.
                        Debug.LogError($"Could not find point, pointsToSeek: {pointsToSeek}");
                        discretizedTimes.Insert(0, timeToSeek);
                        discretizedValues.Insert(0, null);
                    }
                }

                timeToSeek -= graphTimeWindowHolder.MsForPoint;
            }

            return (discretizedTimes, discretizedValues);
        }

        /// <summary>
        /// Requests the next portion when the loaded data beyond the visible edge in the scroll
        /// direction is shorter than LIMIT_TO_GET_DATA × MsOnScreen. The request spans at most one
        /// screen next to the loaded chunk, clamped to the measurement's total bounds, and its
        /// results arrive in OnPastDataPortionLoaded or OnFutureDataPortionLoaded.
        /// </summary>
        private void CheckAndTryShiftDataWindow(bool toFuture, string sessionID, string sensorID)
        {
            if (!toFuture)
            {
                // Nothing earlier to load once the chunk already starts at the measurement's first
                // time.
                if (savedMeasurementData.LeftbucketBorderTime == savedMeasurementData.MinTimeTotal)
                {
                    return;
                }

                // Milliseconds of loaded data left of the visible window: the window's absolute
                // left edge minus the first loaded time.
                var leftPartLength = MeasurementStartTime +
                                     graphTimeWindowHolder.RelTimesEdges.Item1 -
                                     timesToShow[0];

                var ratio = (float)leftPartLength / graphTimeWindowHolder.MsOnScreen;


                if (ratio < LIMIT_TO_GET_DATA && timesToShow[0] >= savedMeasurementData.MinTimeTotal + graphTimeWindowHolder.MsForPoint)
                {
                    // If what would remain before MinTimeTotal is under 1.05 screens it is folded
                    // into this request, so no tiny final portion is needed. Example with
                    // MsOnScreen = 10000, left border 25000, MinTimeTotal 5000: newFromTime 15000
                    // leaves 10000 < 10500, so the request starts at 5000.
                    var newFromTime =
                        Math.Max(savedMeasurementData.LeftbucketBorderTime - graphTimeWindowHolder.MsOnScreen,
                            savedMeasurementData.MinTimeTotal);

                    if (newFromTime != savedMeasurementData.MinTimeTotal
                        && newFromTime - savedMeasurementData.MinTimeTotal < graphTimeWindowHolder.MsOnScreen * 1.05f)
                    {
                        newFromTime = savedMeasurementData.MinTimeTotal;
                    }

                    // The upper bound stops one point before the current left border so the
                    // portion does not repeat the first loaded point.
                    DataRepository.Instance.GetValuesForMeasurementWithConditionAsync
                    (
                        sessionID,
                        new DataRepository.LoadValuesRequestInfo
                        (
                            false,
                            newFromTime,
                            sensorID, IsForReport,
                            savedMeasurementData.LeftbucketBorderTime - graphTimeWindowHolder.MsForPoint
                        ),
                        OnPastDataPortionLoaded,
                        -1
                    );
                }
            }
            else
            {
                // Nothing later to load once the chunk reaches MaxTotalDiscretizedTime.
                if (savedMeasurementData.RightbucketBorderTime >= savedMeasurementData.MaxTotalDiscretizedTime)
                {
                    return;
                }

                // Milliseconds of loaded data right of the visible window.
                var rightPartLength = timesToShow.Last() -
                                      (MeasurementStartTime + graphTimeWindowHolder.RelTimesEdges.Item2);

                var ratio = (float)rightPartLength / graphTimeWindowHolder.MsOnScreen;

                if (ratio < LIMIT_TO_GET_DATA && timesToShow.Last() < savedMeasurementData.MaxTotalDiscretizedTime)
                {
                    // Starts one point after the current right border and ends one screen later,
                    // widened to MaxTotalDiscretizedTime when less than 1.05 screens would remain.
                    var newFromTime = savedMeasurementData.RightbucketBorderTime + graphTimeWindowHolder.MsForPoint;
                    var newUntilTime = Math.Min(savedMeasurementData.RightbucketBorderTime + graphTimeWindowHolder.MsOnScreen,
                        savedMeasurementData.MaxTotalDiscretizedTime);

                    if (newUntilTime != savedMeasurementData.MaxTotalDiscretizedTime &&
                        savedMeasurementData.MaxTotalDiscretizedTime - newUntilTime < graphTimeWindowHolder.MsOnScreen * 1.05f)
                    {
                        newUntilTime = savedMeasurementData.MaxTotalDiscretizedTime;
                    }

                    var request = new DataRepository.LoadValuesRequestInfo(
                        false,
                        newFromTime,
                        sensorID, IsForReport,
                        newUntilTime);

                    DataRepository.Instance.GetValuesForMeasurementWithConditionAsync
                    (
                        sessionID,
                        request,
                        OnFutureDataPortionLoaded,
                        -1
                    );
                }
            }
        }

        /// <summary>
        /// Returns default in this class; derived renderers can override it.
        /// </summary>
        protected virtual DataRepository.LoadValuesRequestInfo CreateLoadValuesRequestForFutureValues(string sensorID)
        {
            return default;
        }

        /// <summary>
        /// Prepends a past portion. requestedFrom recomputes the request's upper bound from the
        /// left border, as the request did. When the request began at MinTimeTotal the length is
        /// measured from the requested start and points before the first sample stay null;
        /// otherwise it is measured from the first returned sample, in whole points by integer
        /// division.
        /// </summary>
        private void OnPastDataPortionLoaded(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            var requestedFrom = savedMeasurementData.LeftbucketBorderTime - graphTimeWindowHolder.MsForPoint;
            var beginning = firstRequestedTime == savedMeasurementData.MinTimeTotal;

            // длина в квантах/точках
            long portionLengthInQuantums = 0;

            if (beginning)
            {
                portionLengthInQuantums = (requestedFrom - firstRequestedTime) / graphTimeWindowHolder.MsForPoint;
            }
            else
            {
                if (times.Count > 0)
                {
                    portionLengthInQuantums = (requestedFrom - times[0]) / graphTimeWindowHolder.MsForPoint;
                }

                //No data in portion, but we requested a valid time range.
                if (times.Count == 0 || portionLengthInQuantums == 0)
                {
                    // An empty or sub-point portion is filled with nulls on the grid from
                    // firstRequestedTime through requestedFrom inclusive, hence the +1: e.g. 15000
                    // to 24900 at 100 ms is 99 + 1 = 100 points.
                    var futurePortionLenInQuantums = (requestedFrom - firstRequestedTime) / graphTimeWindowHolder.MsForPoint + 1;

                    var listTimes = new List<long>();
                    var listValues = new List<float?>();

                    var currentTime = firstRequestedTime;
                    for (var i = 0; i < futurePortionLenInQuantums; i++)
                    {
                        listTimes.Add(currentTime);
                        currentTime += graphTimeWindowHolder.MsForPoint;
                        listValues.Add(null);
                    }

                    AddNewPointsToLists(listTimes, listValues);
                    return;
                }
            }

            // Reached only for a request starting at MinTimeTotal that returned nothing; null
            // points go straight into the shown lists, stepping back from requestedFrom.
            if (times.Count == 0)
            {
                Debug.LogError("Got empty data portion");
                for (int counter = 0; counter < portionLengthInQuantums; counter++)
                {
                    valuesToShow.Insert(0, null);
                    timesToShow.Insert(0, requestedFrom);
                    requestedFrom -= graphTimeWindowHolder.MsForPoint;
                }

                return;
            }

            var (discretizedTimes, discretizedValues) =
                DiscretizeValuesByTimestamps(
                    times, values, portionLengthInQuantums, requestedFrom, beginning, null);

            // A mismatch is only logged; the points are added anyway.
            if (discretizedTimes.Count != portionLengthInQuantums)
            {
                Debug.LogError($"ERROR remappedTimes.Count != portionLengthInQuantums");
            }

            AddNewPointsToLists(discretizedTimes, discretizedValues);

            // Trims the newest points when the lists would exceed valuesToStoreForScrolling,
            // prepends the portion and resets the bucket borders to the lists' ends. Since the
            // offset counts back from the last point, dropping overflow points from the end brings
            // the view that many points closer to it, so the offset shrinks by the same amount.
            // Example: cap 400, 380 held, 100 added gives overflow 80.
            void AddNewPointsToLists(List<long> timesToAdd, List<float?> valuesToAdd)
            {
                var overflow = (timesToShow.Count + timesToAdd.Count) - valuesToStoreForScrolling;

                if (overflow > 0)
                {
                    valuesToShow.RemoveRange(valuesToShow.Count - overflow, overflow);
                    timesToShow.RemoveRange(timesToShow.Count - overflow, overflow);
                }
                else
                {
                    overflow = 0;
                }

                valuesToShow.InsertRange(0, valuesToAdd);
                timesToShow.InsertRange(0, timesToAdd);

                savedMeasurementData.SetBucketBorders(timesToShow[0], timesToShow.Last());
                savedMeasurementData.ChangeOffset(-overflow);
            }
        }

        /// <summary>
        /// Appends a future portion. Its length is measured in whole points from one point after
        /// the last shown time to the last returned sample; an empty or zero-length result becomes
        /// nulls from there through lastRequestedTime inclusive.
        /// </summary>
        private void OnFutureDataPortionLoaded(List<long> times, List<float> values, List<long> uniqueTimes, long firstRequestedTime, long lastRequestedTime)
        {
            // длина в квантах/точках
            long portionLengthInQuantums = 0;
            if (times.Count > 0)
            {
                portionLengthInQuantums = (times.Last() - (timesToShow.Last() + graphTimeWindowHolder.MsForPoint))
                                          / graphTimeWindowHolder.MsForPoint;
            }

            if (times.Count == 0 || portionLengthInQuantums == 0)
            {
                var futurePortionLenInQuantums = (lastRequestedTime - (timesToShow.Last() + graphTimeWindowHolder.MsForPoint))
                                                 / graphTimeWindowHolder.MsForPoint + 1;

                var listTimes = new List<long>();
                var listValues = new List<float?>();

                var currentTime = timesToShow.Last() + graphTimeWindowHolder.MsForPoint;
                for (var i = 0; i < futurePortionLenInQuantums; i++)
                {
                    listTimes.Add(currentTime);
                    currentTime += graphTimeWindowHolder.MsForPoint;
                    listValues.Add(null);
                }

                AddNewPointsToLists(listTimes, listValues);
                return;
            }

            // Resampling ends at the last returned sample and uses the last shown value as
            // knownValue, so grid times before the first new sample continue the line instead of
            // cutting the portion short.
            var rightBorder = times.Last();

            var (discretizedTimes, discretizedValues) =
                DiscretizeValuesByTimestamps(times, values, portionLengthInQuantums, rightBorder, true, valuesToShow.Last());

            if (discretizedTimes.Count != portionLengthInQuantums)
            {
                Debug.LogError("ERROR remappedTimes.Count != portionLengthInQuantums");
            }

            AddNewPointsToLists(discretizedTimes, discretizedValues);

            // Drops the oldest points on overflow, appends the portion, resets the bucket borders
            // and raises the offset by the number of dropped points, or by zero when nothing was
            // dropped.
            void AddNewPointsToLists(List<long> timesToAdd, List<float?> valuesToAdd)
            {
                var overflow = (timesToShow.Count + timesToAdd.Count) - valuesToStoreForScrolling;
                if (overflow > 0)
                {
                    valuesToShow.RemoveRange(0, overflow);
                    timesToShow.RemoveRange(0, overflow);
                }

                valuesToShow.AddRange(valuesToAdd);
                timesToShow.AddRange(timesToAdd);

                savedMeasurementData.SetBucketBorders(timesToShow[0], timesToShow.Last());
                savedMeasurementData.ChangeOffset(Math.Max(0, overflow));
            }
        }
        #endregion

        /// <summary>
        /// Resets all scroll state; the measurement's minimum time becomes MeasurementStartTime and
        /// the maximum the given time.
        /// </summary>
        protected void SetMaxAvailableTime(long maxTime)
        {
            savedMeasurementData = new SavedMeasurementData(MeasurementStartTime, maxTime);
        }

        /// <summary>
        /// Resets all scroll state with explicit minimum and maximum times.
        /// </summary>
        protected void SetEdgeTimesForLoadedMeasurement(long minTime, long maxTime)
        {
            savedMeasurementData = new SavedMeasurementData(minTime, maxTime);
        }

        /// <summary>
        /// Fills the view with POINTS_ON_SCREEN_FIXED evenly spaced x positions without values, so
        /// the line is drawn empty when the view is far past the loaded data.
        /// </summary>
        private void CreateEmptyMappedValues()
        {
            mappedValues.Clear();

            for (int i = 0; i < POINTS_ON_SCREEN_FIXED; i++)
            {
                var x = i * scaleFactor.x + bounds.Left;
                mappedValues.Add(new NullableTimedValue(x, null));
            }
        }

        /// <summary>
        /// Picks the visible slice of timesToShow. For loaded values the slice ends
        /// OffsetFromLastPointInCurrentChunk points before the last one: with 400 points, offset 50
        /// and 100 on screen it covers indices 250–349; with offset -20 the start is 320 and only
        /// the last 80 points show. offsetFromStart then moves the start, clamped at 0, and the
        /// count shrinks by the actual move. The returned int is the new start relative to
        /// indexesOnScreen[0], or 0 when the slice is empty.
        /// </summary>
        protected override (int, ListSpan<long>) GetTimesOnScreen(int offsetFromStart)
        {
            int startIndexForScreen;
            int countInScreen;

            if (IsShowingLoadedValues)
            {
                startIndexForScreen = Math.Max(0, timesToShow.Count - savedMeasurementData.OffsetFromLastPointInCurrentChunk - valuesOnScreenCount);
                countInScreen = timesToShow.Count - Mathf.Max(0, savedMeasurementData.OffsetFromLastPointInCurrentChunk) - startIndexForScreen;
            }
            else
            {
                startIndexForScreen = Math.Max(0, timesToShow.Count - valuesOnScreenCount);
                countInScreen = timesToShow.Count - startIndexForScreen;
            }

            if (offsetFromStart != 0)
            {
                var oldStart = startIndexForScreen;
                startIndexForScreen += offsetFromStart;
                startIndexForScreen = Mathf.Max(0, startIndexForScreen);
                
                var absOffset = startIndexForScreen - oldStart;

                countInScreen -= absOffset;
            }

            var spanForScreen = new ListSpan<long>(timesToShow, startIndexForScreen, countInScreen);
            
            return (countInScreen > 0 ? startIndexForScreen - indexesOnScreen[0] : 0, spanForScreen);
        }

        /// <summary>
        /// Mirrors GetTimesOnScreen on valuesToShow; both must compute the same start and count so
        /// each value stays paired with its time.
        /// </summary>
        protected override ListSpan<float?> GetValuesOnScreen(int offsetFromStart)
        {
            // список точек с полными значениями машерения

            int startIndexForScreen;
            int countInScreen;

            if (IsShowingLoadedValues)
            {
                startIndexForScreen = Math.Max(0, valuesToShow.Count - savedMeasurementData.OffsetFromLastPointInCurrentChunk - valuesOnScreenCount);
                countInScreen = valuesToShow.Count - Mathf.Max(0, savedMeasurementData.OffsetFromLastPointInCurrentChunk) - startIndexForScreen;
            }
            else
            {
                startIndexForScreen = Math.Max(0, valuesToShow.Count - valuesOnScreenCount);
                countInScreen = valuesToShow.Count - startIndexForScreen;
            }

            if (offsetFromStart != 0)
            {
                var oldStart = startIndexForScreen;
                startIndexForScreen += offsetFromStart;
                startIndexForScreen = Mathf.Max(0, startIndexForScreen);

                var absOffset = startIndexForScreen - oldStart;

                countInScreen -= absOffset;
            }

            return new ListSpan<float?>(valuesToShow, startIndexForScreen, countInScreen);
        }

    }
}
