/*
 * Carries a sensor's identity as a small value type and defines value equality over it. Values
 * come either straight from arguments, or from a sensor object, which is looked up through
 * SensorsController.Instance by ID or passed in directly. Equality and hashing use ID, Channel and
 * PacketMode but never Code, so two values that differ only in code compare equal.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public struct SensorDataForWidget
    {
        public string ID; //id при создании сенсора
        public string Code;
        public int Channel;
        public bool PacketMode;

        public SensorDataForWidget(string sensorID, string sensorCode, int channel, bool isInPacketMode)
        {
            ID = sensorID;
            Code = sensorCode;
            Channel = channel;
            PacketMode = isInPacketMode;
        }

        /// <summary>
        /// Code and packet mode come from the sensor that SensorsController.Instance.GetSensor
        /// returns, so that call has to yield a sensor for this ID. The channel is the caller's
        /// argument, not the sensor's port.
        /// </summary>
        public SensorDataForWidget(string sensorID, int channel)
        {
            this.ID = sensorID;
            var sensor = SensorsController.Instance.GetSensor(sensorID);
            this.Code = sensor.SensorData.sensorName;
            this.PacketMode = sensor.IsInPacketMode();
            this.Channel = channel;
        }

        /// <summary>
        /// The channel is the sensor's ActiveHardwarePort as it stands at construction; later port
        /// changes are not reflected.
        /// </summary>
        public SensorDataForWidget(ISensor sensor)
        {
            this.ID = sensor.ID;
            this.Code = sensor.SensorData.sensorName;
            this.PacketMode = sensor.IsInPacketMode();
            this.Channel = sensor.ActiveHardwarePort;
        }

        /// <summary>
        /// Typed overload that both operators and the object override route through, so a struct
        /// compared through it is not boxed.
        /// </summary>
        public bool Equals(SensorDataForWidget otherSensorDataData)
        {
            return ID == otherSensorDataData.ID && Channel == otherSensorDataData.Channel && PacketMode == otherSensorDataData.PacketMode;
        }

        public static bool operator ==(SensorDataForWidget sensorDataData, SensorDataForWidget anotherSensorDataData)
        {
            return sensorDataData.Equals(anotherSensorDataData);
        }

        public static bool operator !=(SensorDataForWidget sensorDataData, SensorDataForWidget anotherSensorDataData)
        {
            return !(sensorDataData == anotherSensorDataData);
        }
        
        /// <summary>
        /// Null and any object that is not a SensorDataForWidget give false; otherwise the typed
        /// comparison decides.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            SensorDataForWidget sensorDataData;

            if (other is SensorDataForWidget data)
            {
                sensorDataData = data;
            }
            else
            {
                return false;
            }
            return this.Equals(sensorDataData);
        }

        /// <summary>
        /// Only ID and Channel go into the hash, by addition; this still gives equal values equal
        /// hashes, because Equals requires both to match. Example: an ID hash of 1000 with channel
        /// 3 gives 1003, the same as a hash of 1001 with channel 2.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode() + Channel;

        }

        public override string ToString()
        {
            return String.Format("ID: {0}, Channel: {1}", ID, Channel);
        }
    }
}
