/*
 * Groups timed packets for one SensorDataForWidget, where each packet is a list of floats sharing
 * a single timestamp. The constructors store the given lists by reference, so later changes to
 * those lists show through.
 */
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public class SensorTimedPacketPool
    {
        public SensorDataForWidget SensorData;
        public List<SensorTimedPacket> Packets;

        public SensorTimedPacketPool(SensorDataForWidget sensorData, List<SensorTimedPacket> packets)
        {
            SensorData = sensorData;
            Packets = packets;
        }
    }

    public class SensorTimedPacket
    {
        public List<float> Values;
        public long Time;

        public SensorTimedPacket(List<float> values, long time)
        {
            Values = values;
            Time = time;
        }
    }
}
