/*
 * Manages sensors found through the GarvoTro SDK connector and keeps each one polled for values.
 * The constructor hands the connector four callbacks and the same sdkSensors list object this
 * class uses. GetConnected queues an enumeration of already attached devices, and the connect
 * callback handles devices that arrive later; both queue a TryLaunch request through
 * SensorsController. On an "OK" answer the sensor is added to sdkSensors, reported to the
 * controller and put into a polling chain in which each answer handler queues the next request.
 * The chain stops when a request answers with a status other than SE_OK, and the delays are timed
 * so one full pass over a sensor's channels takes about DELAY_SENSOR_TIME_1 milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GarvoTro
{
    public class GarvoTroSensorState : ISensorsState
    {
        /// <summary>
        /// Set on the first FinishState call so the connector is disposed at most once, even if the
        /// quit event fires again.
        /// </summary>
        private bool alreadyFinishing = false;
        /// <summary>
        /// Target length in milliseconds of one full polling pass; the chained modes split it
        /// evenly across the requests in a pass.
        /// </summary>
        public const int DELAY_SENSOR_TIME_1 = 300;
        public const long COMMUNICATION_DELAY = 360;

        public GarvoTroConnector SdkConnector { get; }

        public CancellationTokenSource CancellationTokenSource { get; }
        /// <summary>
        /// Every SDKSensor built by CreateSDKSensor receives this token, so cancelling the source
        /// through StopGetConnected reaches those sensors as well as the GetConnected request.
        /// </summary>
        private CancellationToken sdkCancellationToken => CancellationTokenSource.Token;
        public bool SensorSimulated => false;

        private List<SDKSensor> sdkSensors = new List<SDKSensor>();

        /// <summary>
        /// Device types given to the connector at construction; GetConnectedRespond enumerates the
        /// connector's DeviceTypes list rather than this field.
        /// </summary>
        private List<GarvoTroApi.GarvoTroDeviceType> types = new List<GarvoTroApi.GarvoTroDeviceType>
        {
            GarvoTroApi.GarvoTroDeviceType.Serial,
            GarvoTroApi.GarvoTroDeviceType.Hid
        };

        public GarvoTroSensorState()
        {
            CancellationTokenSource = new CancellationTokenSource();
            // The connector calls these methods on device events; only the connect and disconnect
            // handlers change state, the other two just log.
            var actionList = new GarvoTroConnector.SDKCallbacks.ActionList(
                OnSensorConnected,
                OnSensorDisconnected,
                OnCandidateArrived,
                OnNotASensorResolved
            );
            SdkConnector = new GarvoTroConnector(types, actionList, sdkSensors);
            // FinishState runs when the delayed quit event is raised.
            Statistics.OnDelayedQuitPressed += FinishState;
        }

        /// <summary>
        /// Handles a device that arrives while the program runs, following the same
        /// launch-then-poll steps as GetConnectedRespond but registering the sensor with
        /// isConnectedAtStart left false.
        /// </summary>
        private void OnSensorConnected(GarvoTroApi.GarvoTroDeviceType type, int index, string hwid)
        {
            Debug.Log($"OnConnected type {type}");
            SDKSensor newSensor = CreateSDKSensor(type, index);
            SensorsController.ManagedInstance.SendGetConnected(
                new SensorRequest(
                    () =>
                    {
                        return newSensor.TryLaunch();
                    },
                    (string answer) =>
                    {
                        if (answer == "OK")
                        {
                            Debug.Log("TryLaunch: OK");
                            // The sensor is added to sdkSensors before polling starts, so a
                            // removal event or an SE_DEVICE_REMOVED answer can find it in the
                            // list.
                            AddOpenedSensor(newSensor);
                            StartGettingValues(newSensor);
                        }
                        else
                        {
                            Debug.LogError("Got error while launching sensor: " + answer);
                        }
                    },
                    SensorType.Undefined,
                    SensorRequest.RequestType.ActivateSensor,
                    newSensor.CancellationTokenSource
                )
            );
        }

        /// <summary>
        /// Picks one polling mode: more than one hardware channel wins even when virtual channels
        /// also exist, a single channel with virtual channels alternates real and virtual reads,
        /// and otherwise channel 0 alone is polled.
        /// </summary>
        private void StartGettingValues(SDKSensor sensor)
        {
            List<ushort> virtualChannels = sensor.GetVirtualChannels().Select(ch => (ushort)ch.Id).ToList();
            byte deviceChannels = sensor.GetChannels();
            if (deviceChannels > 1)
            {
                GetValuesChainedRealChannels(sensor, deviceChannels, 0, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
            else if (virtualChannels.Count > 0)
            {
                Debug.Log("Found virtual channels. Getting values chained");
                GetValuesChainedWithVirtualChannels(sensor, virtualChannels, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
            else
            {
                Debug.Log("No virtual channels found. Getting values.");
                GetValues(sensor, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            }
        }

        /// <summary>
        /// Returns how long to wait so that the next request lands wantedDelay after
        /// previousRequestTime, clamped to 0..wantedDelay. With wantedDelay 300 and
        /// previousRequestTime 1000: at 1100 it returns 200; at 1400 it gets -100 and returns 0; if
        /// the clock reads 900 it gets 400 and returns 300.
        /// </summary>
        private int CalculateDelay(int wantedDelay, long previousRequestTime)
        {
            long actualTime = previousRequestTime + wantedDelay;
            long curTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            int actualDelay = (int)(actualTime - curTime);
            if (actualDelay < 0)
            {
                actualDelay = 0;
            }
            if(actualDelay > wantedDelay)
            {
                actualDelay = wantedDelay;
            }
            return actualDelay;
        }

        private void GetValues(SDKSensor sdkSensor, long previousRequestTime)
        {
            // Starts as the build time of this request; the lambda then adds the computed delay,
            // so the value approximates when GetData runs, and the next iteration measures its
            // delay from it.
            long requestTimeInThisIteration = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            SensorRequestSDK sensorRequest = new SensorRequestSDK(
                () =>
                {
                    int actualDelay = CalculateDelay(DELAY_SENSOR_TIME_1, previousRequestTime);
                    requestTimeInThisIteration += actualDelay;
                    return RequestValue(sdkSensor, 0, actualDelay);
                },
                (answer) =>
                {
                    // Only SE_OK keeps the chain going; any other status ends polling for this
                    // sensor, and only SE_DEVICE_REMOVED also removes it.
                    if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_OK)
                    {
                        // An empty answer stores nothing but still continues the chain.
                        if (answer.Values.Length > 0 && answer.Values[0].Length > 0)
                        {
                            sdkSensor.SetNewValues(answer.Values[0].ToList(), 0);
                        }
                        // Queues the next poll from inside this answer handler, so reading repeats
                        // for as long as answers come back SE_OK.
                        GetValues(sdkSensor, requestTimeInThisIteration);
                    }
                    else
                    {
                        Debug.LogError($"Got error while getting values: {answer.Status}");
                        if(answer.Status == GarvoTroApi.GarvoTroStatus.SE_DEVICE_REMOVED)
                        {
                            Debug.Log("Force sensor disconnect after error");
                            DisconnectSensor(sdkSensor);
                        }
                    }
                },
                sdkSensor.ID,
                0,
                sdkSensor.CancellationToken
            );
            SensorsController.ManagedInstance.SendWithToken(sensorRequest);
        }

        private void GetValuesFromVirtualChannel(SDKSensor sdkSensor, ushort virtualChannel)
        {   // one channel at a time
            int virtualChannelToHW = SDKParams.ChannelInfo.VirtualIdToHardware(virtualChannel);
            SensorRequestSDK sensorRequest = new SensorRequestSDK(
                () => { return RequestValueFromVirtualChannel(sdkSensor, virtualChannel, DELAY_SENSOR_TIME_1); },
                (answer) =>
                {
                    if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_OK)
                    {
                        if (answer.Values.Length > 0 && answer.Values[0].Length > 0)
                        {
                            Debug.LogError($"Got {answer.Values[0].Length} pairs, 0 is: {answer.Values[0][0]}:{answer.Values[1][0]} ");
                            sdkSensor.SetValuesFromChannel(virtualChannelToHW, answer.Values[1].ToList());
                        }
                        GetValuesFromVirtualChannel(sdkSensor, virtualChannel);
                    }
                    else
                    {
                        Debug.LogError($"Got error while getting values: {answer.Status}");
                    }
                },
                sdkSensor.ID,
                virtualChannelToHW,
                sdkSensor.CancellationToken
            );
            SensorsController.ManagedInstance.SendWithToken(sensorRequest);
        }

        /// <summary>
        /// Task.Delay throws TaskCanceledException if the token is cancelled during the wait. The
        /// IsCancellationRequested check catches a cancellation that arrives just after the wait
        /// ends and returns SE_GENERAL_ERROR with null values instead of reading.
        /// </summary>
        private async Task<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)> RequestValue(SDKSensor sdkSensor, ushort channel, int delay)
        {
            await Task.Delay(delay, sdkSensor.CancellationToken).ConfigureAwait(false);
            if(sdkSensor.CancellationToken.IsCancellationRequested)
            {
                Debug.Log("sensor thread cancelled");
                return (GarvoTroApi.GarvoTroStatus.SE_GENERAL_ERROR, null);
            }
            // The answer handlers read Values[0] as the sample list for the requested channel.
            return sdkSensor.GetData(channel);
        }

        /// <summary>
        /// Answer handlers check Values[0] for length but store Values[1], so both arrays are
        /// expected in a virtual channel result.
        /// </summary>
        private async Task<(GarvoTroApi.GarvoTroStatus Status, float[][] Values)> RequestValueFromVirtualChannel(SDKSensor sdkSensor, ushort channel, int delay = DELAY_SENSOR_TIME_1)
        {
            await Task.Delay(delay, sdkSensor.CancellationToken).ConfigureAwait(false);
            if (sdkSensor.CancellationToken.IsCancellationRequested)
            {
                Debug.Log("sensor thread cancelled");
                return (GarvoTroApi.GarvoTroStatus.SE_GENERAL_ERROR, null);
            }
            return sdkSensor.GetDataFromVirtualChannel(channel);
        }

        /// <summary>
        /// Polls hardware channels 0..channelsCount-1 in turn, one request each, and wraps back to
        /// 0 after the last channel.
        /// </summary>
        private void GetValuesChainedRealChannels(SDKSensor sdkSensor, byte channelsCount, byte currentChannel, long previousRequestTime)
        {   // channel by channel
            long requestTimeInThisIteration = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            SensorRequestSDK sensorRequest = new SensorRequestSDK(
                () =>
                {
                    // The delay is split across channels with integer division. For example, 3
                    // channels give 100 ms per request and a 300 ms pass, while 7 channels give 42
                    // ms and a 294 ms pass.
                    int actualDelay = CalculateDelay(DELAY_SENSOR_TIME_1 / channelsCount , previousRequestTime);
                    requestTimeInThisIteration += actualDelay;
                    return RequestValue(sdkSensor, currentChannel, actualDelay);
                },
                (answer) =>
                {
                    if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_OK)
                    {
                        if (answer.Values.Length > 0 && answer.Values[0].Length > 0)
                        {
                            sdkSensor.SetNewValues(answer.Values[0].ToList(), currentChannel);
                        }
                        // Wraps around, so with 3 channels the order is 0, 1, 2, 0, 1, ...
                        currentChannel++;
                        if (currentChannel > (channelsCount - 1))
                        {
                            currentChannel = 0;
                        }
                        GetValuesChainedRealChannels(sdkSensor, channelsCount, currentChannel, requestTimeInThisIteration);
                    }
                    else
                    {
                        Debug.LogError($"Got error while getting values: {answer.Status}");
                        if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_DEVICE_REMOVED)
                        {
                            Debug.Log("Force sensor disconnect after error");
                            DisconnectSensor(sdkSensor);
                        }
                    }
                },
                sdkSensor.ID,
                0,
                sdkSensor.CancellationToken
            );
            SensorsController.ManagedInstance.SendWithToken(sensorRequest);
        }

        /// <summary>
        /// Reads real channel 0 and then hands off to GetValuesChainedFromVirtualChannel. That
        /// method comes back here after the last virtual channel, which forms one repeating pass.
        /// </summary>
        private void GetValuesChainedWithVirtualChannels(SDKSensor sdkSensor, List<ushort> virtualChannels, long previousRequestTime)
        {
            long requestTimeInThisIteration = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            SensorRequestSDK sensorRequest = new SensorRequestSDK(
                () =>
                {
                    // The +1 counts the real channel 0 read in the pass; with 2 virtual channels
                    // each of the 3 requests gets 300/3 = 100 ms.
                    int actualDelay = CalculateDelay(DELAY_SENSOR_TIME_1 / (virtualChannels.Count + 1), previousRequestTime);
                    requestTimeInThisIteration += actualDelay;
                    return RequestValue(sdkSensor, 0, actualDelay);
                },
                (answer) =>
                {
                    if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_OK)
                    {
                        if (answer.Values.Length > 0 && answer.Values[0].Length > 0)
                        {
                            sdkSensor.SetNewValues(answer.Values[0].ToList(), 0);
                        }
                        // The virtual part of the pass always starts at index 0 and carries this
                        // request's time forward for delay timing.
                        GetValuesChainedFromVirtualChannel(sdkSensor, virtualChannels, 0, requestTimeInThisIteration);
                    }
                    else
                    {
                        Debug.LogError($"Got error while getting values: {answer.Status}");
                    }
                },
                sdkSensor.ID,
                0,
                sdkSensor.CancellationToken
            );
            SensorsController.ManagedInstance.SendWithToken(sensorRequest);
        }

        private void GetValuesChainedFromVirtualChannel(SDKSensor sdkSensor, List<ushort> virtualChannels, int currentIndex, long previousRequestTime)
        {   // virtual channel by virtual channel
            // The mapped hardware id is both the slot the values are stored under and the channel
            // given to the request, while the request itself still uses the virtual id.
            int virtualChannelToHW = SDKParams.ChannelInfo.VirtualIdToHardware(virtualChannels[currentIndex]);
            long requestTimeInThisIteration = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            SensorRequestSDK sensorRequest = new SensorRequestSDK(
                () => 
                {
                    int actualDelay = CalculateDelay(DELAY_SENSOR_TIME_1 / (virtualChannels.Count + 1), previousRequestTime);
                    requestTimeInThisIteration += actualDelay;
                    return RequestValueFromVirtualChannel(sdkSensor, virtualChannels[currentIndex], actualDelay);
                },
                (answer) =>
                {
                    if (answer.Status == GarvoTroApi.GarvoTroStatus.SE_OK)
                    {
                        if (answer.Values.Length > 0 && answer.Values[0].Length > 0)
                        {
                            sdkSensor.SetValuesFromChannel(virtualChannelToHW, answer.Values[1].ToList());
                        }
                        currentIndex++;
                        if(currentIndex == virtualChannels.Count)
                        {
                            GetValuesChainedWithVirtualChannels(sdkSensor, virtualChannels, requestTimeInThisIteration);
                        }
                        else
                        {
                            GetValuesChainedFromVirtualChannel(sdkSensor, virtualChannels, currentIndex, requestTimeInThisIteration);
                        }
                    }
                    else
                    {
                        Debug.LogError($"Got error while getting values: {answer.Status}");
                    }
                },
                sdkSensor.ID,
                virtualChannelToHW,
                sdkSensor.CancellationToken
            );
            SensorsController.ManagedInstance.SendWithToken(sensorRequest);
        }

        /// <summary>
        /// isConnectedAtStart is true only for sensors found by GetConnectedRespond and false for
        /// hot-plugged ones.
        /// </summary>
        private void AddOpenedSensor(SDKSensor sdkSensor, bool isConnectedAtStart = false)
        {
            sdkSensors.Add(sdkSensor);
            SensorsController.ManagedInstance.SetConnectedSensor(sdkSensor, isConnectedAtStart);
        }

        private void OnSensorDisconnected(GarvoTroApi.GarvoTroDeviceType type, IntPtr handle)
        {
            // Find returns null for an unknown handle, for example a sensor that never launched,
            // and such a handle is ignored.
            SDKSensor removedSensor = sdkSensors.Find(sensor => sensor.Handle == handle);
            if (removedSensor != null)
            {
                DisconnectSensor(removedSensor);
            }
        }

        /// <summary>
        /// Cancellation is requested first, and polling requests and delays for this sensor are
        /// built with its token. The sensor is then dropped from sdkSensors, and the controller is
        /// told by ID.
        /// </summary>
        private void DisconnectSensor(SDKSensor sdkSensor)
        {
            sdkSensor.RequestCancellation();
            sdkSensors.Remove(sdkSensor);
            RemoveDisconnectedSensorFromController(sdkSensor);
        }

        private void RemoveDisconnectedSensorFromController(SDKSensor sdkSensor)
        {
            SensorsController.ManagedInstance.DisconnectSensor(sdkSensor.ID, true);
        }

        public virtual Func<ISensor> CreateSensor(SensorType sensorType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Queues one launch request per device found and returns an already completed task with a
        /// fixed message. It returns without waiting for those launches to finish.
        /// </summary>
        public Task<string> GetConnectedRespond()
        {
            Debug.Log("GetConnectedRespond: start");

            // Walks the connector's device types from last to first.
            for (int i = SdkConnector.DeviceTypes.Count - 1; i >= 0; i--)
            {
                GarvoTroApi.GarvoTroDeviceType deviceType = SdkConnector.DeviceTypes[i];
                Debug.Log($"GetConnectedRespond: InitConnected for type {deviceType}");
                // InitConnected returns how many devices of this type exist; each index gets its
                // own launch request, and a count of 0 launches nothing.
                int sensorCount = SdkConnector.InitConnected(deviceType);
                foreach (int index in Enumerable.Range(0, sensorCount))
                {
                    SDKSensor newSensor = CreateSDKSensor(deviceType, index);
                    SensorsController.ManagedInstance.SendGetConnected(
                        new SensorRequest(
                            () =>
                            {
                                return newSensor.TryLaunch();
                            },
                            (string answer) =>
                            {
                                if(answer == "OK")
                                {
                                    Debug.Log("GetConnectedRespond: OK");
                                    // true marks the sensor as already attached when enumeration
                                    // ran, unlike the hot-plug path.
                                    AddOpenedSensor(newSensor, true);
                                    StartGettingValues(newSensor);
                                }
                                else
                                {
                                    Debug.LogError("Got error while launching sensor: " + answer);
                                }
                            },
                            SensorType.Undefined,
                            SensorRequest.RequestType.ActivateSensor,
                            newSensor.CancellationTokenSource
                        )
                    );
                }
            }

            return Task.FromResult("GetConnectedRespond finished.");
        }

        private void OnCandidateArrived(GarvoTroApi.GarvoTroDeviceType type, string hwid)
        {
            Debug.Log($"Sensor candidate arrived: {type}, hwid: {hwid}");
        }

        private void OnNotASensorResolved(GarvoTroApi.GarvoTroDeviceType type, string hwid)
        {
            Debug.Log($"Device appeared to be not a sensor: {type}, hwid: {hwid}");
        }

        /// <summary>
        /// Wraps GetConnectedRespond in a request that carries the state's own cancellation source;
        /// the answer string is ignored.
        /// </summary>
        public void GetConnected()
        {
            SensorsController.ManagedInstance.SendGetConnected(
                new SensorRequest(
                    () => { return GetConnectedRespond(); },
                    (answer) => { return; },
                    SensorType.Undefined,
                    SensorRequest.RequestType.GetConnected,
                    CancellationTokenSource
                )
            );
        }

        /// <summary>
        /// Each sensor gets the shared state token and StartGettingValues as a delegate, along with
        /// the connector it reads through.
        /// </summary>
        private SDKSensor CreateSDKSensor(GarvoTroApi.GarvoTroDeviceType type, int index)
        {
            return new SDKSensor(type, index, SdkConnector, sdkCancellationToken, StartGettingValues);
        }

        public void StartReading()
        {
            throw new System.NotImplementedException();
        }

        public void GetCurrentValue()
        {
            throw new System.NotImplementedException();
        }

        public void StopReading(ISensor sensor)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Only the first call disposes the connector; later calls return at once because of
        /// alreadyFinishing.
        /// </summary>
        public void FinishState()
        {
            if (alreadyFinishing) return;
            alreadyFinishing = true;
            SdkConnector.DisposeAsync();
        }

        /// <summary>
        /// Cancels the state-wide source, which covers the GetConnected request and the token each
        /// SDKSensor received when it was created.
        /// </summary>
        public void StopGetConnected()
        {
            CancellationTokenSource?.Cancel();
        }
        public void SwitchHardwarePort(string sensorID, SensorType sensorType)
        {
            throw new System.NotImplementedException();
        }
    }
}
