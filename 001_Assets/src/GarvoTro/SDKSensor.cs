/*
 * Wraps one device reached through the connector, keeping its handle, parsed parameters, reading
 * flag and cancellation source. TryLaunch opens the device, reads its parameters, cycles the
 * source channels, builds SensorData and starts reading. While reading, buffers are pulled with
 * GetData or GetDataFromVirtualChannel, and values are pushed through SetNewValues or
 * SetValuesFromChannel to SensorsController. Changing parameters cancels pending work, stops
 * reading, makes a new token source and sends a request. Reading then resumes through the
 * StartGettingValues callback. Close or DisposeAsync releases the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GarvoTro
{
    public class SDKSensor : ISensor
    {
        private GarvoTroApi.GarvoTroDeviceType sdkDeviceType;
        private int sdkIndex;

        private GarvoTroApi.DrasavoSensorInfoData info = new GarvoTroApi.DrasavoSensorInfoData();
        private SDKParams sdkParams;
        private IntPtr sensorHandle;

        private GarvoTroConnector connector;

        /// <summary>
        /// Close refuses to run while this is true, so reading must be stopped first.
        /// </summary>
        private bool reading = false;

        /// <summary>
        /// Replaced each time parameters change. Callers should read CancellationToken again
        /// instead of keeping an old token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        public SDKParams SdkParams => sdkParams;
        private ushort channels => info.channels;
        public IntPtr Handle => sensorHandle;

        /// <summary>
        /// Called again after every parameter-setting request, whether it succeeds or fails.
        /// </summary>
        private System.Action<SDKSensor> StartGettingValues;
        private CancellationToken sdkCancellationToken;

        private const string PARAMETERS_SET_SUCCESSFULLY_LABEL = "newcl_label_1529";
        private const string PARAMETERS_SETTING_FAILED_LABEL = "newcl_label_1530";

        #region Sdk
        public SDKSensor(GarvoTroApi.GarvoTroDeviceType deviceType, int index, GarvoTroConnector sdkConnector, CancellationToken sdkCancellationToken, Action<SDKSensor> startGettingValuesAction)
        {
            this.sdkDeviceType = deviceType;
            this.sdkIndex = index;
            this.connector = sdkConnector;
            this.sensorHandle = IntPtr.Zero;
            this.info = new GarvoTroApi.DrasavoSensorInfoData();

            this.StartGettingValues = startGettingValuesAction;
            this.sdkCancellationToken = sdkCancellationToken;
            // Linked to the outer token, so cancelling the outer token cancels this sensor, but
            // cancelling here leaves the outer token alone.
            this.cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(sdkCancellationToken);
        }

        public CancellationTokenSource CancellationTokenSource => cancellationTokenSource;
        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        public SensorData SensorData { get; set; }

        public SensorType Type => SensorData.sensorType;

        private float currentValue;
        public float CurrentValue => currentValue;
        public int ChannelsCount => channels;

        // Used to set virtual channels
        public void SetNewValues(List<float> values, int channel)
        {
            // The first value becomes CurrentValue, so an empty list throws.
            currentValue = values[0];
            SendValuesToController(values, ID, channel);
        }

        // Used to set physical channels
        public void SetValuesFromChannel(int channel, List<float> values)
        {
            // CurrentValue is not updated here, so the sent value is whatever the virtual path
            // last stored.
            SendValuesToController(values, ID, channel);
        }

        private void SendValuesToController(List<float> values, string id, int hardwarePort)
        {
            // IsInPacketMode reads SensorData, which is set only once TryLaunch has opened the
            // sensor.
            SensorsController.ManagedInstance.SensorValueUpdate(new SensorOutputData(currentValue, values, id, hardwarePort, IsInPacketMode()));
        }

        public void InitializeSensor<T>(string sensorName, List<SensorType> sensorTypes, T specificSensorData)
        {

        }

        public int ActiveHardwarePort { get; }
        public string ID => CharsToString(info.serialNumber);
        public bool IsMulti { get; }
        #endregion Sdk

        #region Params

        public string GetSensorName()
        {
            return sdkParams.GetName();
        }

        private Assets.Scripts.CL.IChannelInfoGetter GetChannelInfoGetter(int channel)
        {
            // Negative channels are virtual hardware ids. Unknown non-negative channels fall back
            // to the sensor-wide parameters.
            if (channel < 0) // Means that it's virtual channel with hardware id
            {
                return sdkParams.GetVirtualChannelByHWID(channel);
            }

            var cinfo = sdkParams.GetChannelByID(channel);
            if (cinfo.Item1)
            {
                return cinfo.Item2;
            }
            else
            {
                return sdkParams;
            }
        }

        public Vector2 GetValueRange(int channel)
        {
            return GetChannelInfoGetter(channel).GetValueRange();
        }

        public string GetUnits(int channel)
        {
            return GetChannelInfoGetter(channel).GetUnits();
        }

        public string GetCaption(int channel)
        {
            return GetChannelInfoGetter(channel).GetCaption();
        }

        public string GetCaptionAndUnitsLabel(int channel)
        {
            var channelInfo = GetChannelInfoGetter(channel);
            string units = channelInfo.GetUnits();
            string caption = channelInfo.GetCaption();


            // Caption "T" with units "C" gives "T, C"; empty units give just "T".
            if (string.IsNullOrEmpty(units))
            {
                //set only caption
                return caption;
            }
            else
            {
                //set units and caption
                return caption + ", " + units;
            }
        }

        public int GetFrequency()
        {
            return sdkParams.GetCurrentFrequency();
        }

        public bool TryGetPacketSize(out int size)
        {
            return sdkParams.TryGetPacketSize(out size);
        }

        public bool IsInPacketMode()
        {
            // Oscilloscope is always in packet mode. The sound sensor is in packet mode only if
            // its mode can be read and oscilloscope mode is on. Every other model is not.
            if (SensorData.sensorName == global::SensorData.CODE_OSCILLOSCOPE)
            {
                return true;
            }
            else if (SensorData.sensorName == global::SensorData.CODE_SOUND)
            {
                if (TryGetSoundSensorMode(out bool oscilloscopeModeEnabled))
                {
                    if(oscilloscopeModeEnabled)
                        return true;
                }
                return false;
            }
            return false;
        }

        #region Special Params
        public bool TryGetSoundSensorMode(out bool oscilloscopeModeEnabled)
        {
            return sdkParams.TryGetSoundSensorMode(out oscilloscopeModeEnabled);
        }

        public bool TryGetOscilloscopeSyncMode(out SDKParams.OscilloscopeSyncMode mode)
        {
            return sdkParams.TryGetOscilloscopeSyncMode(out mode);
        }

        public bool TryGetOscilloscopeSignalMode(int channel, out bool ac)
        {
            return sdkParams.TryGetOscilloscopeSignalMode(channel, out ac);
        }
        #endregion Special Params
        #endregion Params

        #region Working With Sensor
        public (bool, string, List<string>) TryGetSensorParameter()
        {
            return sdkParams.TryGetSensorParameter();
        }

        private void InitSensorAfterOpening()
        {
            string model = CharsToString(info.model);

            // SensorData is rebuilt from the model string the device reports, replacing any
            // earlier value.
            var sensorType = SensorData.GetSensorType(model);
            this.SensorData = SensorData.CreateDefault(sensorType);

            NauraSensorData specData = NauraSensorData.CreateDefault();
            this.SensorData.specificData = specData;
            this.SensorData.sensorName = model;
        }
        #endregion

        #region Sdk

        #region SensorInfo
        public GarvoTroApi.GarvoTroDeviceType GetSDKType()
        {
            return sdkDeviceType;
        }

        public int GetSDKIndex()
        {
            return sdkIndex;
        }

        public string GetModel()
        {
            return CharsToString(info.model);
        }

        public string GetID()
        {
            return CharsToString(info.serialNumber);
        }

        public string GetVersion()
        {
            return CharsToString(info.version);
        }

        public string GetDate()
        {
            return CharsToString(info.date);
        }

        public byte GetChannels()
        {
            return info.channels;
        }

        public uint GetSpeed()
        {
            return info.speed;
        }
        #endregion SensorInfo

        #region Preparing For Reading
        public Task<string> TryLaunch()
        {
            // Runs synchronously and returns a finished task. It reports "failed to open", "OK" or
            // "Failed".
            Debug.Log("TryLaunch started.");

            if (Open() != GarvoTroApi.GarvoTroStatus.SE_OK)
            {
                return Task.FromResult("failed to open");
            }

            Debug.Log("TryLaunch opened");


            GetParams();

            Debug.Log("Params got");

            // With three source channels, channels 1 and 2 are selected in turn, then channel 0.
            // Channel 0 is last, so sdkParams ends up holding the primary channel's parameters.
            if (channels > 1)
            {
                var srcChannelCheck = sdkParams.TryGetSrcChannel();
                if (srcChannelCheck.Item1)
                {
                    var srcChannels = srcChannelCheck.Item3;

                    for (int i = 1; i < srcChannels.Count; i++)
                    {
                        ChangeChannelAndGetParams(i);
                    }

                    ChangeChannelAndGetParams(0);
                }
            }

            InitSensorAfterOpening();

            var readingStatus = EnableReadingMode();

            return Task.FromResult(readingStatus == GarvoTroApi.GarvoTroStatus.SE_OK ? "OK" : "Failed");
        }
        
        private GarvoTroApi.GarvoTroStatus Open()
        {
            var statusOpen = connector.OpenSensor(sdkDeviceType, sdkIndex, ref info, ref sensorHandle);
            Debug.Log($"Open - {statusOpen} [{sensorHandle}] | " +
                 $"{CharsToString(info.model)}, {CharsToString(info.version)}, " +
                $"{CharsToString(info.date)}, {info.channels}, " +
                $"{CharsToString(info.serialNumber)}, {info.speed}");

            return statusOpen;
        }

        private GarvoTroApi.GarvoTroStatus EnableReadingMode()
        {
            var statusStart = connector.StartSensor(sdkDeviceType, sensorHandle);
            // The flag is set whatever status StartSensor returns.
            reading = true;
            return statusStart;
        }

        private void DisableReadingMode()
        {
            var status = connector.StopSensor(sdkDeviceType, sensorHandle);
            Debug.Log($"StopRead - {status}");
            reading = false;
        }

        public void Close()
        {
            if (reading)
            {
                Debug.LogError($"Stop reading before close");
                return;
            }

            if (connector.CloseSensor(sdkDeviceType, sensorHandle) == GarvoTroApi.GarvoTroStatus.SE_OK)
            {
                // The handle is cleared only when the close succeeds, so a failed close keeps it.
                sensorHandle = default(IntPtr);
            }
        }
        #endregion Preparing For Reading

        #region While Reading
        public (GarvoTroApi.GarvoTroStatus, float[][]) GetData(ushort channel)
        {
            uint size = 0;
            var statusDataSize = connector.GetDataSize(sdkDeviceType, sensorHandle, channel, ref size);

            if (statusDataSize == GarvoTroApi.GarvoTroStatus.SE_OK)
            {
                // The outer array has one entry per device channel, but only index 0 is filled
                // with the requested channel's samples.
                float[][] pairDataValues = new float[channels][];
                pairDataValues[0] = new float[size];
                var statusData = connector.GetData(sdkDeviceType, sensorHandle, channel, pairDataValues[0], ref size);
                return (statusData, pairDataValues);
            }
            else
            {
                Debug.LogError($"GetDataSize not ok: {statusDataSize}");
            }

            return (statusDataSize, null);
        }

        public (GarvoTroApi.GarvoTroStatus, float[][]) GetDataFromVirtualChannel(ushort virtualChannel)
        {
            uint size = 0;
            var statusDataSize = connector.GetVirtualDataSize(sdkDeviceType, sensorHandle, virtualChannel, ref size);

            if (statusDataSize == GarvoTroApi.GarvoTroStatus.SE_OK)
            {
                float[][] pairDataValues = new float[2][];
                pairDataValues[0] = new float[size];
                pairDataValues[1] = new float[size];

                GarvoTroApi.DrasavoCalculatedData[] data = new GarvoTroApi.DrasavoCalculatedData[size];
                var statusData = connector.GetVirtualData(sdkDeviceType, sensorHandle, virtualChannel, data, ref size);

                // Index 0 holds times converted from seconds to milliseconds, and index 1 holds
                // the values. For example, 0.25 s becomes 250.
                pairDataValues[0] = data.Select(pair => pair.time_s * 1000f).ToArray();
                pairDataValues[1] = data.Select(pair => pair.value).ToArray();

                return (statusData, pairDataValues);
            }
            else
            {
                Debug.LogError($"GetDataSize not ok: {statusDataSize}");
            }

            return (statusDataSize, null);
        }
        #endregion While Reading

        #region Parameter manipulation
        private void GetParams()
        {
            string parameters = new string(connector.GetParams(sensorHandle));
            // Replaces the whole parameter set with a fresh parse of the device's parameter text.
            sdkParams = new SDKParams(parameters);
        }

        private void ChangeChannelAndGetParams(int channel)
        {
            var parameters = new List<SDKParams.InfoParameter>();

            var channelParam = CreateChannelParam(channel);

            parameters.Add(channelParam);

            SetChannelAndGetParams(parameters, channel);
        }

        private SDKParams.WritableParameter CreateChannelParam(int channel)
        {
            return new SDKParams.WritableParameter("SrcChannel", channel.ToString());
        }

        private void GetParamsForChannel(int channel)
        {
            string parameters = new string(connector.GetParams(sensorHandle));

            SDKParams newParams = new SDKParams(parameters);

            // Only channel 0 replaces sdkParams; other channels log an error and keep the current
            // parameters.
            if (channel == 0)
            {
                // if channel is primary, we change all parameters
                sdkParams = newParams;
            }
            else
            {
                Debug.LogError("Getting params for other channels not supported");
            }
        }

        #endregion Parameter manipulation

        #region Virtual channels supporting
        public SDKParams.ChannelInfo[] GetVirtualChannels()
        {
            return sdkParams.GetVirtualChannels();
        }

        public int GetVirtualChannelsCount()
        {
            return sdkParams.GetVirtualChannels().Length;
        }
        #endregion

        #region Disposing
        public async Task<GarvoTroApi.GarvoTroStatus> DisposeAsync()
        {
            // Reading is stopped before closing. The close runs on a worker thread, and the handle
            // field is left as it was.
            if (reading)
            {
                DisableReadingMode();
            }

            var status = await Task.Run(() =>
            {
                return connector.CloseSensor(sdkDeviceType, sensorHandle);
            });
            Debug.Log($"Dispose {sdkDeviceType} {sdkIndex} - {status}");
            return status;
        }
        #endregion
        #endregion

        #region SetParameters
        public async Task SetParams(List<SDKParams.InfoParameter> parameters, 
            List<SDKParams.ChannelInfo> physicalChannels, List<SDKParams.ChannelInfo> calculatedChannels, Action successCallback)
        {
            // The loading indicator stays on until either the request finishes or three seconds
            // pass.
            LoadingProgress.isOn = true;

            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            Task delayTask = Task.Delay(TimeSpan.FromSeconds(3));

            SafeTaskRunner.Run(() =>
            {
                RequestCancellation();
                DisableReadingMode();
                ReCreateCancellationTokenSource();

                var paramsForSetting = sdkParams.CreateParamsForSetting(parameters, physicalChannels, calculatedChannels);

                SetParamsViaSensorsController(paramsForSetting, tcs, successCallback, OnParametersSettingFailed);
            });

            var finishedTask = await Task.WhenAny(tcs.Task, delayTask);
            // Success is shown only if the request finishes first with true. A reply after three
            // seconds still shows the failure message.
            if (finishedTask == tcs.Task && tcs.Task.Result)
            {
                LoadingProgress.instance.GreenProgramMessageShow(PARAMETERS_SET_SUCCESSFULLY_LABEL, 1.5f);
            }
            else
            {
                LoadingProgress.instance.RedProgramMessageShow(PARAMETERS_SETTING_FAILED_LABEL, null, 1.5f);
            }

            LoadingProgress.isOn = false;
        }

        private void OnParametersSettingFailed(string answer)
        {
            Debug.LogError($"Got error while setting params: {answer}");
        }

        private void SetParamsViaSensorsController(SDKParams.ParamsData paramsToSet, TaskCompletionSource<bool> tcs, Action successCallback, Action<string> failureCallback)
        {
            // The request is sent with the token source made just before, so a later parameter
            // change can cancel it.
            SensorsController.ManagedInstance.SendWithToken(new SensorRequest(() =>
            {
                return Task.FromResult(SetParamsToSensor(paramsToSet).ToString());
            }, answer =>
            {
                if (answer == GarvoTroApi.GarvoTroStatus.SE_OK.ToString())
                {
                    // Parameters are read again before listeners are told, so they see the new
                    // values. Then reading resumes.
                    GetParams();
                    Assets.Scripts.CL.SensorGraphConnector.Instance.OnParametersUpdated(this);
                    EnableReadingMode();
                    StartGettingValues(this);
                    successCallback();
                    tcs.SetResult(true);
                }
                else
                {
                    // On failure, reading and value fetching still resume with the old parameters.
                    EnableReadingMode();
                    StartGettingValues(this);
                    failureCallback(answer);
                    tcs.SetResult(false);
                }
            }, SensorType.Undefined, SensorRequest.RequestType.SetParams, cancellationTokenSource));
        }

        // Used CancellationToken
        // Used for set parameters AND CHANGE SOURCE CHANNEL
        private void SetChannelAndGetParams(List<SDKParams.InfoParameter> parameters, int channel)
        {
            // Pending work is cancelled and reading stopped before the new token source is made,
            // so requests started after this are not cancelled.
            RequestCancellation();
            DisableReadingMode();
            ReCreateCancellationTokenSource();

            var paramsForChangingChannel = sdkParams.CreateParamsForChangingChannel(parameters);
            SetParamsToSensor(paramsForChangingChannel);
            GetParamsForChannel(channel);
        }

        private GarvoTroApi.GarvoTroStatus SetParamsToSensor(SDKParams.ParamsData paramsToSet)
        {
            var charsToSet = sdkParams.GetCharArrayToSet(paramsToSet);

            var status = connector.SetParams(sensorHandle, charsToSet);
            Debug.Log($"Params set - {status}");
            return status;
        }
        #endregion

        public void SetActiveChannel(int channel)
        {
        }

        private string CharsToString(char[] chars)
        {
            var result = "";
            // Every zero character is dropped, not just trailing ones. For example, 'A', '\0', 'B'
            // gives "AB".
            foreach (var c in chars)
            {
                if (c != 0)
                {
                    result += c;
                }
            }

            return result;
        }

        public void RequestCancellation()
        {
            Debug.LogError("sensor cancellation requested");
            // The source stays cancelled until ReCreateCancellationTokenSource replaces it.
            cancellationTokenSource.Cancel();
        }

        private void ReCreateCancellationTokenSource()
        {
            cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(sdkCancellationToken);
        }
    }
}
