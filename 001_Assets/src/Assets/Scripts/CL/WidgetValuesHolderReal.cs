/*
 * Base for graph sources backed by a real sensor measurement. CreateLive and CreateLoaded pick the
 * stream or packet subclass from SensorData.PacketMode, and only CreateLive attaches the sensor,
 * subscribes to the exit event and builds live metadata. Launch registers the holder as a reader
 * with SensorGraphConnector and seeds the first value. Stopping through OnStop, Terminate or the
 * exit handler goes through TryStopMeasurement, which unregisters the reader and lets the Saver
 * schedule the remaining data with DataRepository. CountValuesAndFlushIfNeeded saves in batches
 * once EntriesCountSaveThreshold entries accumulate.
 */
using Assets.Scripts.CL.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.CL
{
    public abstract class WidgetValuesHolderReal : WidgetValuesHolder
    {
        protected ISensor sensor;

        /// <summary>
        /// Running count of entries since the last batch save; reset to 0 by each threshold flush.
        /// </summary>
        private int entriesInCollection = 0;

        public SensorDataForWidget SensorData { get; }
        public MeasurementMetadata MeasurementMetadata { get; private set; }

        public MeasurementInWindowInfo MeasurementInWindow {  get; private set; }
        public int MeasurementIndex { get; }
        public long MeasurementStartTime { get; }

        public bool IsStopped { get; private set; } = true;
        public bool IsIgnoringValues { get; private set; } = false;

        /// <summary>
        /// True only while the measurement runs and values aren't being ignored.
        /// </summary>
        protected bool IsGettingValues { get => !IsStopped && !IsIgnoringValues; }

        public ISensor Sensor { get => sensor; }
        protected long firstEntryTime = -1;
        protected long lastEntryTime = -1;

        protected abstract ValueSaver Saver { get; }

        protected abstract int EntriesCountSaveThreshold { get; }

        /// <summary>
        /// These base versions, like the lookup methods below, do nothing or return empty results;
        /// the stream and packet subclasses chosen in CreateHolder can override them.
        /// </summary>
        public virtual void TryAddEntriesPool(SensorTimedValuePool pool)
        {
        }

        public virtual void TryAddPacketsPool(SensorTimedPacketPool newPackets)
        {
        }

        protected WidgetValuesHolderReal(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow)
        {
            SensorData = sensorData;
            MeasurementIndex = measurementIndex;
            MeasurementStartTime = measurementStartTime;
            MeasurementInWindow = measurementInWindow;
        }

        public static WidgetValuesHolderReal CreateLive(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow, ISensor sensor)
        {
            // The sensor must be set, because Terminate returns early without one and would then
            // neither stop nor save this holder.
            var holder = CreateHolder(sensorData, measurementIndex, measurementStartTime, measurementInWindow);
            holder.SetSensor(sensor);
            // The exit subscription lets StopOnExit save data if the app closes before the holder
            // is terminated.
            holder.SubscribeToExit();
            holder.SetMetadataForLive(sensor, sensorData);
            return holder;
        }

        public static WidgetValuesHolderReal CreateLoaded(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow)
        {
           // A loaded holder gets no sensor, no exit subscription and no metadata here.
           return CreateHolder(sensorData, measurementIndex, measurementStartTime, measurementInWindow);
        }

        private static WidgetValuesHolderReal CreateHolder(SensorDataForWidget sensorData, int measurementIndex, long measurementStartTime, MeasurementInWindowInfo measurementInWindow)
        {
            // PacketMode false selects the stream holder, and true selects the packet holder.
            return !sensorData.PacketMode ? (WidgetValuesHolderReal)new WidgetValuesHolderForStreams(sensorData, measurementIndex, measurementStartTime, measurementInWindow)
                : new WidgetValuesHolderForPackets(sensorData, measurementIndex, measurementStartTime, measurementInWindow);
        }

        public override void Launch()
        {
            StartMeasurement();       
        }

        void SetSensor(ISensor sensor)
        {
            this.sensor = sensor;
        }

        public void SetMeasurementInWindow(MeasurementInWindowInfo measurementInWindow)
        {
            MeasurementInWindow = measurementInWindow;
        }

        void SubscribeToExit()
        {
            NCLMainControl.OnExit += StopOnExit;
        }

        void SetMetadataForLive(ISensor sensor, SensorDataForWidget sensorData)
        {
            var newMetadata = new MeasurementMetadata(DataRepository.GetMeasurementIdentifier(this), sensor, sensorData);
            SetMetadata(newMetadata);
        }
        public virtual void SubscribeOnGettingStreamPool(Action<SensorTimedValuePool> valuePoolCallback)
        {
            return;
        }

        void SetMetadata(MeasurementMetadata measurementMetadata)
        {
            MeasurementMetadata = measurementMetadata;
        }

        public virtual void GetValuesInTimeRange(long startTime, long lastTimeNeeded, long maxTimeTotal,
            long msForPoint, Action<List<(long, float?)>> callback)
        {
            return;
        }

        public virtual float? TryGetValueByTime(long timeToFind)
        {
            return null;
        }

        public virtual (bool, SensorTimedPacket) TryGetPacketByTime(long absTime, long relTime, bool useAbsTime, bool saveIndex, bool isLive)
        {
            return (false, null);
        }

        public void ForceSave(Action callbackAfterSave)
        {
            Saver?.SaveValues(callbackAfterSave);
        }

        public void OnStop(Action callbackAfterSave, long stopTime)
        {
            if (TryStopMeasurement())
                Saver?.SaveValuesOnStop(callbackAfterSave, stopTime);
        }

        public void Terminate(Action callbackAfterSave)
        {
            // The stop time is set 300 ms before now, the same correction StopOnExit applies.
            long correctedStopTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
            Terminate(callbackAfterSave, correctedStopTime);
        }

        public void Terminate(Action callbackAfterSave, long stopTime)
        {
            // A holder with no sensor, as CreateLoaded leaves it, neither unsubscribes from exit
            // nor saves.
            if (sensor == null)
                return;
            NCLMainControl.OnExit -= StopOnExit;
            if (TryStopMeasurement())
                Saver?.SaveValuesOnStop(callbackAfterSave, stopTime);
        }

        void StopOnExit()
        {
            if (TryStopMeasurement())
            {
                long correctedStopTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 300;
                Saver?.SaveValuesOnStop(null, correctedStopTime);
            }

        }

        public void IgnoreValues()
        {
            // The flag is raised before the reader is removed, and StopIgnoringValues clears it
            // only after re-adding the reader, so IsGettingValues stays false whenever the holder
            // isn't registered.
            IsIgnoringValues = true;
            SensorGraphConnector.Instance.RemoveReader(this);
        }

        public void StopIgnoringValues()
        {
            SensorGraphConnector.Instance.AddReader(this);
            IsIgnoringValues = false;
        }

        private void StartMeasurement()
        {
            // Registered before IsStopped is cleared, so the holder is already a reader when
            // IsGettingValues turns true; calling Launch again restarts a stopped holder.
            SensorGraphConnector.Instance.AddReader(this);
            IsStopped = false;
            AddFirstValue();
        }

        bool TryStopMeasurement()
        {
            // Stopping happens once per run. OnStop, Terminate and StopOnExit save only when this
            // call actually flips the state, so repeated stops never save twice.
            if (IsStopped)
                return false;
            IsStopped = true;
            OnMeasurementStopped();
            SensorGraphConnector.Instance.RemoveReader(this);
            return true;
        }

        protected virtual void OnMeasurementStopped()
        {
        }

        void AddFirstValue()
        {
            // Seeds the series with the connector's latest value stamped at MeasurementStartTime,
            // so the graph has a point at the start before the first reading arrives.
            var lastValue = SensorGraphConnector.Instance.GetLastValueForSensor(this);
            long startTime = MeasurementStartTime;

            var firstPool = new SensorTimedValuePool(SensorData, new List<float> { lastValue }, new List<long> { startTime });
            TryAddEntriesPool(firstPool);
        }

        protected void CountValuesAndFlushIfNeeded(int count)
        {
            entriesInCollection += count;
            // Example with a threshold of 100: adding 60 then 50 reaches 110, which triggers a
            // save and resets the count to 0, dropping the extra 10 from the count.
            if (entriesInCollection >= EntriesCountSaveThreshold)
            {
                Saver.SaveValues(null);
                entriesInCollection = 0;
            }
        }

        public virtual (bool, long) TryScroll(int offsetInEntries)
        {
            return (false, -1);
        }

        /// <summary>
        /// Collects pending data for one holder and schedules its save with DataRepository.
        /// SaveValues flushes during a run, and SaveValuesOnStop flushes at the end.
        /// </summary>
        protected abstract class ValueSaver
        {
            protected WidgetValuesHolderReal valuesHolder;

            public abstract void SaveValues(Action callback);
            public abstract void SaveValuesOnStop(Action callback, long stopTime);

            protected ValueSaver(WidgetValuesHolderReal valuesHolder)
            {
                this.valuesHolder = valuesHolder;
            }
        }

        protected class ValueSaverStream : ValueSaver
        {
            ConcurrentQueue<float> values;
            ConcurrentQueue<long> times;
            public ValueSaverStream(WidgetValuesHolderReal valuesHolder) : base(valuesHolder)
            {
                values = new ConcurrentQueue<float>();
                times = new ConcurrentQueue<long>();
            }


            /// <summary>
            /// Times and values go into parallel queues in the same order, and saving pairs them by
            /// position.
            /// </summary>
            public void EnqueuePair(long time, float value)
            {
                times.Enqueue(time);
                values.Enqueue(value);
            }

            public override void SaveValues(Action callback)
            {
                // Поскольку нужна синхронность времен и показаний, совет: не переносить данную операцию в Task.
                var currentTime = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 360;
                // Only times at least 360 ms old are saved. With now at 10,000 the cutoff is
                // 9,640, so queued times 9,500, 9,600 and 9,700 save the first two and leave 9,700
                // queued.
                var timesToSave = times.Where(time => time <= currentTime).ToList();
                // Values are taken by count from the front to match the times, then that many
                // entries are dequeued from both queues.
                var valuesToSave = values.Take(timesToSave.Count).ToList();
                for (int i = 0; i < timesToSave.Count; i++)
                {
                    times.TryDequeue(out _);
                    values.TryDequeue(out _);
                }
                ConcurrentQueue<long> timesPool = new ConcurrentQueue<long>(timesToSave);
                ConcurrentQueue<float> valuesPool = new ConcurrentQueue<float>(valuesToSave);
                DataRepository.Instance.ScheduleValuesSave(valuesHolder.MeasurementMetadata, timesPool, valuesPool, callback);
            }

            public override void SaveValuesOnStop(Action callback, long stopTime)
            {
                // Unlike SaveValues, the cutoff is the stop time and no entries are dequeued.
                var timesToSave = times.Where(time => time <= stopTime).ToList();
                var valuesToSave = values.Take(timesToSave.Count).ToList();
                // A closing point is added unless the saved times already end exactly at stopTime.
                // For example, stop 5,000 with queued 4,800 and 5,200 saves 4,800 plus 5,000,
                // paired with the connector's last value for this holder.
                if (timesToSave.Count == 0 || timesToSave.Last() != stopTime)
                {
                    timesToSave.Add(stopTime);
                    var lastValue = SensorGraphConnector.Instance.GetLastValueForSensor(valuesHolder);
                    valuesToSave.Add(lastValue);
                }
                ConcurrentQueue<long> timesPool = new ConcurrentQueue<long>(timesToSave);
                ConcurrentQueue<float> valuesPool = new ConcurrentQueue<float>(valuesToSave);
                DataRepository.Instance.ScheduleValuesSave(valuesHolder.MeasurementMetadata, timesPool, valuesPool, callback);
            }
        }

        protected class ValueSaverPacket : ValueSaver
        {
            ConcurrentQueue<SensorTimedPacket> packets;
            public ValueSaverPacket(WidgetValuesHolderReal valuesHolder) : base(valuesHolder)
            {
                packets = new ConcurrentQueue<SensorTimedPacket>();
            }

            public void EnqueuePacket(SensorTimedPacket packet)
            {
                packets.Enqueue(packet);
            }

            public override void SaveValues(Action callback)
            {
                // The whole packet queue is handed to the repository; no packets are removed here.
                DataRepository.Instance.SchedulePacketsSave(valuesHolder.MeasurementMetadata, packets, callback);
            }

            public override void SaveValuesOnStop(Action callback, long stopTime)
            {
                // Packets get no added stop point, so stopping is the same as a regular save.
                SaveValues(callback);
            }
        }
    }
}
