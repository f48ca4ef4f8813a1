using System;
using System.Collections.Generic;

namespace Assets.Scripts.CL.SensorOutputProcessing
{
    /// <summary>
    /// Cuts the output of a packet-mode sensor into packets of the sensor's packet size, stamps
    /// them evenly over the time since the last batch and hands them to the readers.
    /// </summary>
    public class SensorOutputPacketProcessor : SensorOutputProcessor
    {
        public SensorOutputPacketProcessor(string sensorID, int channel) : base(sensorID, channel)
        {
        }

        protected override void ProcessRawValues(SensorOutputData sensorOutputData)
        {
            var values = sensorOutputData.Values;
            // An unknown packet size takes the whole batch as one packet.
            var size = packetSize > 0 ? packetSize : values.Count;
            if (size == 0)
            {
                return;
            }

            var now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            var packetsCount = (values.Count + size - 1) / size;
            var timeBetweenPackets = (float)(now - lastTimeGotValues) / packetsCount;
            var packets = new List<SensorTimedPacket>(packetsCount);
            for (var i = 0; i < packetsCount; i++)
            {
                var start = i * size;
                var packetValues = values.GetRange(start, Math.Min(size, values.Count - start));
                packets.Add(new SensorTimedPacket(packetValues, now - (long)(timeBetweenPackets * (packetsCount - 1 - i))));
            }

            var pool = new SensorTimedPacketPool(SensorDataForWidget, packets);
            foreach (var reader in readers.ToArray())
            {
                (reader as WidgetValuesHolderReal)?.TryAddPacketsPool(pool);
            }
            SetLastTimeGotValueToNow();
        }
    }
}
