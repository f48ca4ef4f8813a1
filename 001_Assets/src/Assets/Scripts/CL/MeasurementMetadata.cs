/*
 * Describes one measured quantity: its identifier, caption, units, sensor name, value range,
 * sampling value and packet size, filled either from explicit values or from a sensor and a
 * widget's channel.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class MeasurementMetadata
    {
        public string MeasurementIdentifier;
        public string Caption;
        public string Units;
        public string SensorLabel;
        public float MinValue;
        public float MaxValue;
        public long SensorPeriod;
        public int PacketSize;

        public MeasurementMetadata(string measurementIdentifier, 
            string caption, 
            string units, 
            string sensorLabel,
            float minValue,
            float maxValue, 
            long sensorPeriod,
            int packetSize)
        {
            MeasurementIdentifier = measurementIdentifier;
            Caption = caption;
            Units = units;
            SensorLabel = sensorLabel;
            MinValue = minValue;
            MaxValue = maxValue;
            SensorPeriod = sensorPeriod;
            PacketSize = packetSize;
        }

        public MeasurementMetadata(string measurementIdentifier, ISensor sensor, SensorDataForWidget sensorData)
        {
            MeasurementIdentifier = measurementIdentifier;
            Caption = sensor.GetCaption(sensorData.Channel);
            Units = sensor.GetUnits(sensorData.Channel);
            SensorLabel = sensor.GetSensorName();
            var valueRange = sensor.GetValueRange(sensorData.Channel);
            // The channel range vector is split, x as minimum and y as maximum.
            MinValue = valueRange.x;
            MaxValue = valueRange.y;
            // SensorPeriod stores whatever GetFrequency returns.
            SensorPeriod = sensor.GetFrequency();
            // PacketSize takes whatever the out parameter receives; the returned success flag is
            // not checked.
            sensor.TryGetPacketSize(out PacketSize);
        }

        public string GetCaptionAndUnits ()
        {
            // Caption "Voltage" with units "V" gives "Voltage, V"; null or empty units give the
            // caption alone.
            if (string.IsNullOrEmpty(Units))
                return Caption;

            return $"{Caption}, {Units}";
        }

        public string GetUnits()
        {
            return Units;
        }

        public override string ToString()
        {
            // Period and packet size are left out of this text.
            return $"{MeasurementIdentifier}, {Caption}, {Units}, {SensorLabel}, {MinValue}, {MaxValue}";
        }
    }
}
