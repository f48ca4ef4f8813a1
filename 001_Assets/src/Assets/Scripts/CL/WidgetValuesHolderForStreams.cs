/*
 * Keeps a capped in-memory buffer of recent time-value pairs for a stream sensor and queues every
 * pair to a stream saver. Each incoming pool goes first to an optional subscriber, then is
 * buffered, trimmed to bufferSize and counted towards a flush. Point lookups read the buffer
 * directly. Range queries produce evenly spaced samples; when the range reaches past the buffer,
 * they first fetch the missing part from DataRepository asynchronously and merge it with a
 * snapshot of the buffer. Sound sensors get a larger buffer and save threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class WidgetValuesHolderForStreams : WidgetValuesHolderReal
    {
        private int bufferSize;
        /// <summary>
        /// Also serves as the save threshold; SetupBuffer scales it for sound sensors.
        /// </summary>
        private int entriesBeforeSave = 2000;
        private List<(long time, float val)> timesAndValuesBuffer;
        private ValueSaverStream saver;
        /// <summary>
        /// Merged copy of the buffer used by a pending load; it is only touched under
        /// bufferCopyLock.
        /// </summary>
        private List<(long time, float val)> bufferCopy;
        private readonly object bufferCopyLock = new object();

        protected override int EntriesCountSaveThreshold => entriesBeforeSave;
        protected override ValueSaver Saver => saver;

        /// <summary>
        /// The no-op default lets TryAddEntriesPool call it without a null check.
        /// </summary>
        private Action<SensorTimedValuePool> OnGotValuePool = _ => { };
        
        public WidgetValuesHolderForStreams(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow)
            : base(sensorData, measurementIndex, measurementStartTime, measurementInWindow)
        {
            saver = new ValueSaverStream(this);
            SetupBuffer();
        }

        private void SetupBuffer()
        {
            timesAndValuesBuffer = new List<(long, float)>();

            // bufferSize is taken before the sound scaling, so for sound it becomes 2000 × 25 =
            // 50000 while the threshold becomes 2000 × 100 = 200000.
            bufferSize = EntriesCountSaveThreshold;

            if (SensorData.Code == global::SensorData.CODE_SOUND)
            {
                bufferSize *= 25;
                entriesBeforeSave *= 100;
            }
        }

        public override void SubscribeOnGettingStreamPool(Action<SensorTimedValuePool> valuePoolCallback)
        {
            // A null callback is ignored, and the previous one is kept.
            if (valuePoolCallback != null)
            {
                OnGotValuePool = valuePoolCallback;
            }
        }

        public override void TryAddEntriesPool(SensorTimedValuePool pool)
        {
            // Subscribers see the pool before it is buffered or saved.
            OnGotValuePool(pool);
            for (var i = 0; i < pool.ValuePool.Count; i++)
            {
                saver.EnqueuePair(pool.TimePool[i], pool.ValuePool[i]);
                timesAndValuesBuffer.Add((pool.TimePool[i], pool.ValuePool[i]));
            }

            TryTrimListForWidget();
            CountValuesAndFlushIfNeeded(pool.TimePool.Count);
        }

        private void TryTrimListForWidget()
        {
            // Keeps only the newest bufferSize pairs.
            var numToRemove = timesAndValuesBuffer.Count - bufferSize;
            if (numToRemove > 0)
            {
                timesAndValuesBuffer.RemoveRange(0, numToRemove);
            }
        }

        public override float? TryGetValueByTime(long timeToFind)
        {
            if (timesAndValuesBuffer.Count == 0)
            {
                //Для показа пеналити датчиков, которые временно не приходят
                //1й случай - даже ещё ни одного значения не пришло
                if (SensorsController.Instance.HasSensor(SensorData.ID) && IsGettingValues)
                {
                    // With nothing buffered yet, the last known value is returned only while the
                    // sensor is present and sending, and only for times within twice this
                    // frequency-derived amount after measurement start.
                    var freq = sensor.GetFrequency() * 0.001f;
                    if (timeToFind - MeasurementStartTime < freq * 2)
                    {
                        return SensorGraphConnector.Instance.GetLastValueForSensor(this);
                    }
                }

                return null;
            }

            //2й случай - датчик уже выключился, но буфер осовободился, и по времени заполнить некем 
            if (!SensorsController.Instance.HasSensor(SensorData.ID) || !IsGettingValues)
            {
                if (timesAndValuesBuffer.Last().time < timeToFind)
                {
                    return null;
                }
            }

            // Takes the last pair at or before the time; if every pair is later, FindLast returns
            // the default tuple, whose value is 0.
            var lastLessThanGiven = timesAndValuesBuffer.FindLast(pair => pair.time <= timeToFind);
            return lastLessThanGiven.val;
        }

        /// <summary>
        /// Возвращает массив, состоящий из строго последовательных через msForPoint (!) меток времени-значений
        /// </summary>
        public override void GetValuesInTimeRange(long startTime, long lastTimeNeeded, long maxTimeTotal, long msForPoint, Action<List<(long, float?)>> callback)
        {
            if (timesAndValuesBuffer.Count == 0)
            {
                callback(new List<(long time, float? val)>());
                return;
            }
            var newestSavedTime = timesAndValuesBuffer.Last().time;
            var oldestSavedTime = timesAndValuesBuffer[0].time;
            // The beginning counts as missing when startTime lies more than 360 before the oldest
            // buffered time.
            var shouldLoadBeginningFromDisk = startTime < oldestSavedTime - 360;//На округления
            // The ending counts as missing only after the measurement stopped, when the request
            // reaches within 360 of the newest buffered time and that time is not already the
            // measurement's maximum.
            var shouldLoadEndingFromDisk = MeasurementInWindow.IsStopped && 
                                           lastTimeNeeded > newestSavedTime - 360 && 
                                           !(MeasurementInWindow.IsStopped && newestSavedTime == maxTimeTotal);
            if (shouldLoadBeginningFromDisk || shouldLoadEndingFromDisk)
            {
                // If one side is missing, the request covers only the gap just beyond the buffer
                // on that side; if both are, it covers the whole startTime..lastTimeNeeded range.
                var beginTime = shouldLoadBeginningFromDisk ? startTime : newestSavedTime + 1;
                var endTime = shouldLoadEndingFromDisk ? lastTimeNeeded : oldestSavedTime - 1;
                var loadInfo = new DataRepository.LoadValuesRequestInfo(false, beginTime, MeasurementMetadata.MeasurementIdentifier , false, endTime);
                // Copied now so the callback merges with the buffer as it was when the request was
                // made.
                var snapshot = new List<(long time, float val)>(timesAndValuesBuffer);
                DataRepository.Instance.GetValuesForMeasurementWithConditionAsync(
                    DataRepository.Instance.CurrentSessionID, loadInfo,
                    (loadedTimes, loadedValues, _, _, _) =>
                    {
                        List<(long time, float? val)> timesToReturn;
                        // The lock stops an overlapping callback from replacing bufferCopy while
                        // another is merging into it.
                        lock (bufferCopyLock)
                        {
                            bufferCopy = snapshot;
                            timesToReturn = OnMissingDataLoaded(loadedTimes, loadedValues, startTime, lastTimeNeeded, msForPoint, shouldLoadBeginningFromDisk, shouldLoadEndingFromDisk);
                        }
                        callback(timesToReturn);
                    }, -1);
            }
            else
            {
                var timesToReturn = GetValuesInTimeRangeFromList(oldestSavedTime, lastTimeNeeded, newestSavedTime, startTime, msForPoint, timesAndValuesBuffer);
                callback(timesToReturn);
            }
        }

        private List<(long time, float? val)> GetValuesInTimeRangeFromList(long oldestSavedTime, long lastTimeNeeded, long newestTime, long startTime, long msForPoint, List<(long time, float val)> dataSource)
        {
            //Выравнивание таймлапов по левому краю, чтобы не начиналось в центре, отсюда будет выбиваться число пропущенных
            var numShifted = 0;
            // Moves startTime forward in whole steps until it is not before the oldest available
            // time. Example: start 0, oldest 250, step 100: start becomes 300.
            for (; oldestSavedTime > startTime; startTime += msForPoint)
            {
                numShifted++;
            }

            var foundTimesAndValues = new List<(long time, float? val)>();
            var time = startTime;
            while (time <= lastTimeNeeded)
            {
                var lastLessThanGiven = dataSource.FindLast(pair => pair.time <= time);
                foundTimesAndValues.Add((time, lastLessThanGiven.val));
                time += msForPoint;
                // Stops after the first sample past newestTime, so at most one sample lies beyond
                // the data. Example: newest 950, step 100: 1000 is added, then the loop ends.
                if (time - msForPoint > newestTime)
                {
                    return foundTimesAndValues;
                }
            }

            return foundTimesAndValues;
        }

        private List<(long time, float? val)> OnMissingDataLoaded(List<long> loadedTimes, List<float> loadedValues, long startTime, long lastTimeNeeded, long msForPoint, bool loadingBeginning, bool loadingEnding)
        {
            long newestTime;
            var missingWithValue = new List<(long time, float val)>();
            for (var i = 0; i < loadedTimes.Count; i++)
            {
                missingWithValue.Add((loadedTimes[i], loadedValues[i]));
            }

            List<(long time, float val)> dataSource;

            // When both sides were missing, the loaded data alone covers the request and the
            // snapshot is not used.
            if (loadingBeginning && loadingEnding)
            {
                newestTime = missingWithValue.Last().time;
                dataSource = missingWithValue;
            }
            else
            {
                dataSource = bufferCopy;
                if (loadingBeginning)
                {
                    //Нужно будет сохранить весь лист => при дальнейших загрузках будет дыра перед буфером
                    bufferCopy.InsertRange(0, missingWithValue);
                    newestTime = bufferCopy.Last().time;
                    //то сегмент буфера, начинающийся после newestTime => 
                    var timesAfterBufferStart = timesAndValuesBuffer.Where(p => p.time > newestTime).ToList();
                    if (timesAfterBufferStart.Count > 0)
                    {
                        bufferCopy.AddRange(timesAfterBufferStart);
                        newestTime = bufferCopy.Last().time;
                    }
                }
                else//LoadingEnding == true
                {
                    // Loaded newer pairs follow the snapshot.
                    bufferCopy.AddRange(missingWithValue);
                    newestTime = bufferCopy.Last().time;
                }
            }
            

            //Oldest time - один из нескольких [0], end точно не дублируется, так как его не хватает
            var oldestTime = dataSource[0].time;

            return GetValuesInTimeRangeFromList(oldestTime, lastTimeNeeded, newestTime, startTime, msForPoint, dataSource);
        }
    }
}
