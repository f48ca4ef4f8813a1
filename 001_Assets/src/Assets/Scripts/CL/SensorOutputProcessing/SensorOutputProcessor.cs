using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL.SensorOutputProcessing
{
    /// <summary>
    /// Takes the raw output of one sensor channel, in stream or packet mode, and hands it on to
    /// the widget value holders reading that channel.
    /// </summary>
    public abstract class SensorOutputProcessor
    {
        protected readonly List<WidgetValuesHolder> readers = new List<WidgetValuesHolder>();

        /// <summary>
        /// Time of the last batch, in Unix milliseconds; a new batch is spread over the time since.
        /// </summary>
        protected long lastTimeGotValues = DateTimeOffset.Now.ToUnixTimeMilliseconds();

        protected int packetSize = -1;

        private float lastValue;

        public SensorDataForWidget SensorDataForWidget { get; protected set; }

        protected SensorOutputProcessor()
        {
        }

        protected SensorOutputProcessor(string sensorID, int channel)
        {
            SensorDataForWidget = new SensorDataForWidget(sensorID, channel);
        }

        /// <summary>
        /// A stream sensor gets a stream processor; a packet sensor one that cuts its output in
        /// packets of packetSize values.
        /// </summary>
        public static SensorOutputProcessor Create(string sensorID, int channel, bool isStream, int packetSize)
        {
            if (isStream)
            {
                return new SensorOutputStreamProcessor(sensorID, channel);
            }

            var processor = new SensorOutputPacketProcessor(sensorID, channel);
            processor.UpdatePacketSize(packetSize);
            return processor;
        }

        public virtual bool TryAddReader(WidgetValuesHolder reader)
        {
            if (readers.Contains(reader))
            {
                return false;
            }

            readers.Add(reader);
            if (reader is WidgetValuesHolderReal realReader)
            {
                SubscribeOnAddingReader(realReader);
            }
            return true;
        }

        public void RemoveReader(WidgetValuesHolder reader)
        {
            if (!readers.Remove(reader))
            {
                return;
            }

            if (reader is WidgetValuesHolderReal realReader)
            {
                UnSubscribeOnAddingReader(realReader);
            }
        }

        public void UpdatePacketSize(int newPacketSize)
        {
            packetSize = newPacketSize;
        }

        public bool CompareByParams(string sensorID, int channel, bool packetMode)
        {
            return SensorDataForWidget.ID == sensorID && SensorDataForWidget.Channel == channel
                                                      && SensorDataForWidget.PacketMode == packetMode;
        }

        public bool CompareWithValuesHolder(WidgetValuesHolderReal reader)
        {
            return SensorDataForWidget == reader.SensorData;
        }

        /// <summary>
        /// Matches the processor made for the sensor's active port in its current mode.
        /// </summary>
        public bool CompareWithSensor(ISensor sensor)
        {
            return CompareByParams(sensor.ID, sensor.ActiveHardwarePort, sensor.IsInPacketMode());
        }

        /// <summary>
        /// Output of another sensor, channel or mode is ignored.
        /// </summary>
        public void TryUpdateValues(SensorOutputData sensorOutputData)
        {
            var (sensorID, hardwarePort, packetMode) = sensorOutputData.Sensor;
            if (!CompareByParams(sensorID, hardwarePort, packetMode))
            {
                return;
            }

            lastValue = sensorOutputData.CurrentValue;
            OnValueUpdated(sensorOutputData);
        }

        public float GetLastValue()
        {
            return lastValue;
        }

        /// <summary>
        /// Without readers the batch is dropped, and its time still counts as the last batch, so
        /// the first batch a new reader gets is not spread over the idle time.
        /// </summary>
        public virtual void OnValueUpdated(SensorOutputData sensorOutputData)
        {
            if (readers.Count == 0)
            {
                SetLastTimeGotValueToNow();
                return;
            }

            ProcessRawValues(sensorOutputData);
        }

        /// <summary>
        /// Hands a finished pool to every live reader of this channel.
        /// </summary>
        public void BroadcastValuePool(SensorTimedValuePool pool)
        {
            foreach (var reader in readers.ToArray())
            {
                (reader as WidgetValuesHolderReal)?.TryAddEntriesPool(pool);
            }
        }

        protected void SetLastTimeGotValueToNow()
        {
            lastTimeGotValues = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        protected virtual void ProcessRawValues(SensorOutputData sensorOutputData)
        {
        }

        protected virtual void SubscribeOnAddingReader(WidgetValuesHolderReal reader)
        {
        }

        protected virtual void UnSubscribeOnAddingReader(WidgetValuesHolderReal reader)
        {
        }
    }
}
