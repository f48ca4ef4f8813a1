/*
 * Holds one data request for a sensor channel with its callback, token and response. Requests are
 * equal when sensor id and channel match.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarvoTro
{
    public struct SensorRequestSDK
    {
        public (GarvoTroApi.GarvoTroStatus Status, float[][] Values) response;
        public Func<Task<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)>> request;
        public Action<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)> callback;
        public string sensorID;
        public int channel;
        public CancellationToken cancellationToken;

        public SensorRequestSDK(Func<Task<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)>> request, Action<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)> callback, string sensorID, int channel, CancellationToken cancellationToken)
        {
            this.request = request;
            this.callback = callback;
            this.cancellationToken = cancellationToken;
            this.sensorID = sensorID;
            this.channel = channel;
            // The response starts as UnInitialized with no values until a request fills it.
            response = (GarvoTroApi.GarvoTroStatus.UnInitialized, null);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (obj is SensorRequestSDK other)
            {
                // Only sensorID and channel are compared, so two requests for the same channel
                // with different callbacks count as equal.
                return (sensorID == other.sensorID) && (channel == other.channel);
            }
            else return false;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: requests for sensor "A" channel 2 hash to "A".GetHashCode()
            // + 2.
            return sensorID.GetHashCode() + channel;
        }
    }
}
