/*
 * Wraps a sensor SDK reached through GarvoTroApi. Init builds a config string, calls seInitU on a
 * worker thread to obtain sdkContext, then registers connection callbacks for the serial and HID
 * device types. Each SDKCallbacks adapts the SDK's callback signatures to one shared ActionList,
 * adding its device type and dropping the length arguments. The remaining methods pass sdkContext,
 * and a sensor index or handle, to the matching seXxxU call and return its status. Init has to
 * finish before the other calls, which all use sdkContext. DisposeAsync cancels and disposes the
 * attached sensors before calling seDoneU, while the finalizer only calls seDoneU.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace GarvoTro
{
    public class GarvoTroConnector : IAsyncDisposable
    {
        /// <summary>
        /// Bridges the SDK notification callbacks for one device type to the shared ActionList.
        /// </summary>
        public class SDKCallbacks
        {
            public GarvoTroApi.GarvoTroDeviceType Type
            {
                get;
            }

            public GarvoTroApi.SDKCallback.SensorArrivalEvent OnSensorConnectedCallback
            {
                get;
            }

            public GarvoTroApi.SDKCallback.OpenedSensorRemovalEvent OnSensorDisconnectedCallback
            {
                get;
            }

            public GarvoTroApi.SDKCallback.DeviceArrivalEvent OnCandidateArrivedCallback
            {
                get;
            }

            public GarvoTroApi.SDKCallback.NotASensorEvent OnNotASensorResolvedCallback
            {
                get;
            }

            private ActionList actionList;

            public SDKCallbacks(GarvoTroApi.GarvoTroDeviceType type, ActionList actionList)
            {
                Type = type;
                this.actionList = actionList;

                // Storing the delegates in properties keeps them reachable for as long as this
                // object lives, which matters if the SDK keeps them as native function pointers
                // after seSetNotifyProcs.
                OnSensorConnectedCallback = OnSensorConnected;
                OnSensorDisconnectedCallback = OnSensorDisconnected;
                OnCandidateArrivedCallback = OnCandidateArrived;
                OnNotASensorResolvedCallback = NotASensorResolved;
            }

            /// <summary>
            /// hwidLength is ignored; the hwid string is forwarded as received.
            /// </summary>
            private void OnSensorConnected(int index, string hwid, int hwidLength)
            {
                actionList.OnSensorConnectedAction(Type, index, hwid);
            }

            private void OnSensorDisconnected(IntPtr sensorHandle)
            {
                actionList.OnSensorDisconnectedAction(Type, sensorHandle);
            }

            private void OnCandidateArrived(string hwid, int hwidLength)
            {
                actionList.OnCandidateArrivedAction(Type, hwid);
            }
            private void NotASensorResolved(string hwid, int hwidLength)
            {
                actionList.NotASensorAction(Type, hwid);
            }

            /// <summary>
            /// A single ActionList instance is shared by the serial and HID callbacks, so its
            /// handlers tell the two sources apart by the device type argument.
            /// </summary>
            public class ActionList
            {
                public Action<GarvoTroApi.GarvoTroDeviceType, int, string> OnSensorConnectedAction
                {
                    get;
                }
                public Action<GarvoTroApi.GarvoTroDeviceType, IntPtr> OnSensorDisconnectedAction
                {
                    get;
                }
                public Action<GarvoTroApi.GarvoTroDeviceType, string> OnCandidateArrivedAction
                {
                    get;
                }

                public Action<GarvoTroApi.GarvoTroDeviceType, string> NotASensorAction
                {
                    get;
                }

                public ActionList(Action<GarvoTroApi.GarvoTroDeviceType, int, string> onSensorConnectedAction,
                    Action<GarvoTroApi.GarvoTroDeviceType, IntPtr> onSensorDisconnectedAction,
                    Action<GarvoTroApi.GarvoTroDeviceType, string> onCandidateArrivedAction,
                    Action<GarvoTroApi.GarvoTroDeviceType, string> notASensorAction)
                {
                    OnSensorConnectedAction = onSensorConnectedAction;
                    OnSensorDisconnectedAction = onSensorDisconnectedAction;
                    OnCandidateArrivedAction = onCandidateArrivedAction;
                    NotASensorAction = notASensorAction;
                }
            }
        }

        public List<GarvoTroApi.GarvoTroDeviceType> DeviceTypes
        {
            get;
        }

        /// <summary>
        /// Stays IntPtr.Zero until seInitU sets it; Dispose calls Done only when it is non-zero.
        /// </summary>
        IntPtr sdkContext = IntPtr.Zero;
        /// <summary>
        /// Set on the first Dispose, so later calls, including the finalizer, do nothing.
        /// </summary>
        bool _disposing;

        SDKCallbacks serialCallbacks, hidCallbacks;

        /// <summary>
        /// Enumerated twice in DisposeAllSensors, so a collection the caller still changes is read
        /// in its current state each time.
        /// </summary>
        IEnumerable<SDKSensor> AttachedSensors
        {
            get;
        }

        public GarvoTroConnector(List<GarvoTroApi.GarvoTroDeviceType> types, SDKCallbacks.ActionList callbacks, IEnumerable<SDKSensor> sensorList)
        {
            DeviceTypes = types;

            // Callback sets are always created for both Serial and Hid, whatever the types list
            // contains.
            serialCallbacks = new SDKCallbacks(GarvoTroApi.GarvoTroDeviceType.Serial, callbacks);
            hidCallbacks = new SDKCallbacks(GarvoTroApi.GarvoTroDeviceType.Hid, callbacks);

            AttachedSensors = sensorList;
        }
        ~GarvoTroConnector()
        {
            // The finalizer path skips sensor disposal and only releases the SDK context.
            Dispose(false);
        }

        public async ValueTask DisposeAsync()
        {
            // Sensors are disposed before Done, so the SDK context is still valid while they shut
            // down.
            await DisposeAllSensors();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private async Task DisposeAllSensors()
        {
            // Cancellation is requested from every sensor first; the disposals then start together
            // and are awaited as a group, so no sensor's cancellation waits on another sensor's
            // disposal.
            foreach (var sensor in AttachedSensors)
                sensor.RequestCancellation();

            var disposeTaskList = new List<Task>();

            foreach (var sensor in AttachedSensors)
                disposeTaskList.Add(sensor.DisposeAsync());

            await Task.WhenAll(disposeTaskList);
        }

        /// <summary>
        /// Returns the sensor count written by seCreateSensorListU; the status of that call is
        /// discarded.
        /// </summary>
        public int InitConnected(GarvoTroApi.GarvoTroDeviceType type)
        {
            return CreateSensorList(type);
        }

        public void CleanSensorList(GarvoTroApi.GarvoTroDeviceType deviceType)
        {
            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seCleanSensorListU(sdkContext, deviceType);
            Debug.Log($"CleanSensorList {deviceType} - {sdk_status} {sdkContext}");
        }

        public GarvoTroApi.GarvoTroStatus OpenSensor(GarvoTroApi.GarvoTroDeviceType deviceType, int sensorIndex, ref GarvoTroApi.DrasavoSensorInfoData sensorData, ref IntPtr sensorHandle)
        {
            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seOpenSensorU(sdkContext, deviceType, sensorIndex, ref sensorData, ref sensorHandle);
            Debug.Log($"OpenSensor {deviceType} {sensorIndex} [{sensorHandle}] - {sdk_status} [{sensorData}]");
            return sdk_status;
        }

        public GarvoTroApi.GarvoTroStatus StartSensor(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle)
        {
            return GarvoTroApi.seStartSensorU(sdkContext, sensorHandle);
        }

        public GarvoTroApi.GarvoTroStatus StopSensor(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle)
        {
            return GarvoTroApi.seStopSensorU(sdkContext, sensorHandle);
        }

        public GarvoTroApi.GarvoTroStatus CloseSensor(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle)
        {
            return GarvoTroApi.seCloseSensorU(sdkContext, sensorHandle);
        }

        public GarvoTroApi.GarvoTroStatus GetData(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle, ushort subChannel, float[] data, ref uint dataSize)
        {
            return GarvoTroApi.seGetDataU(sdkContext, sensorHandle, subChannel, data, ref dataSize);
        }

        /// <summary>
        /// Calls GetData with a null buffer, so the only useful output is the value written into
        /// dataSize.
        /// </summary>
        public GarvoTroApi.GarvoTroStatus GetDataSize(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle, ushort subChannel, ref uint dataSize)
        {
            float[] data = null;
            return GetData(deviceType, sensorHandle, subChannel, data, ref dataSize);
        }

        public GarvoTroApi.GarvoTroStatus GetVirtualData(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle, ushort subChannel, GarvoTroApi.DrasavoCalculatedData[] data, ref uint dataSize)
        {
            return GarvoTroApi.seGetCalculatedDataU(sdkContext, sensorHandle, subChannel, data, ref dataSize);
        }

        /// <summary>
        /// Works the same way as GetDataSize, but for calculated data.
        /// </summary>
        public GarvoTroApi.GarvoTroStatus GetVirtualDataSize(GarvoTroApi.GarvoTroDeviceType deviceType, IntPtr sensorHandle, ushort subChannel, ref uint dataSize)
        {
            GarvoTroApi.DrasavoCalculatedData[] data = null;
            return GetVirtualData(deviceType, sensorHandle, subChannel, data, ref dataSize);
        }

        public GarvoTroApi.GarvoTroStatus GetSensorInfo(GarvoTroApi.GarvoTroDeviceType deviceType, int sensorIndex, ref GarvoTroApi.DrasavoSensorInfoData sensorData)
        {
            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seGetSensorInfoU(sdkContext, deviceType, sensorIndex, ref sensorData);
            Debug.Log($"GetSensorInfo {deviceType} {sensorIndex} - {sdk_status} [{sensorData}]");
            return sdk_status;
        }

        /// <summary>
        /// Uses the two-call pattern: the first call, with a null buffer and size 0, reports the
        /// needed size. SE_PARAMS_ARRAY_TOO_SMALL or SE_OK means the size was obtained, so a buffer
        /// of that length is filled by the second call. For example, a reported size of 120 gives a
        /// char[120]. Any other status is logged and null is returned.
        /// </summary>
        public char[] GetParams(IntPtr sensorHandle)
        {
            uint sensorParamsSize = 0;
            char[] paramsBuf = null; // null && 0 - get size to sensorParamsSize

            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seGetSensorParamsU(sdkContext, sensorHandle, paramsBuf, ref sensorParamsSize);

            if (GarvoTroApi.GarvoTroStatus.SE_PARAMS_ARRAY_TOO_SMALL != sdk_status && GarvoTroApi.GarvoTroStatus.SE_OK != sdk_status)
            {
                Debug.Log("\r\nseGetSensorParams: Can not get sensor params. Result: " + sdk_status);
            }
            else
            {
                paramsBuf = new char[sensorParamsSize];
                GarvoTroApi.seGetSensorParamsU(sdkContext, sensorHandle, paramsBuf, ref sensorParamsSize);
                Debug.Log(new string(paramsBuf));
            }

            return paramsBuf;
        }

        public GarvoTroApi.GarvoTroStatus SetParams(IntPtr sensorHandle, char[] data)
        {
            // The size passed to the SDK is the array length, so a null array throws before the
            // native call.
            uint sensorParamsSize = (uint)data.Length;

            return GarvoTroApi.seSetSensorParamsU(sdkContext, sensorHandle, data, sensorParamsSize);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set even when there is no context, so Done runs at most once.
            if (_disposing) return;

            if (sdkContext != IntPtr.Zero)
            {
                Done();
            }

            _disposing = true;
        }

        public Task<GarvoTroApi.GarvoTroStatus> Init(bool enableLogs, bool searchInPluginsFolder)
        {
            // The config is built before Task.Run, so Application.persistentDataPath is read on
            // the calling thread.
            string config = CreateInitConfig(enableLogs, searchInPluginsFolder);
            return Task.Run(() =>
            {
                GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seInitU(ref sdkContext, config);
                Debug.Log($"Init lib : {sdk_status} {sdkContext}");
                // Callbacks are registered right after seInitU, whatever status it returned.
                InitDevicesConnectionStateCallbacks();
                return sdk_status;
            });
        }

        /// <summary>
        /// Produces newline-separated key=value lines. With both flags set, the result is
        /// WriteLogs=true, then LogFileTemplate pointing into persistentDataPath\SDK_Logs, then
        /// HIDAPILib. With both flags clear, the result is null, which selects the SDK defaults.
        /// </summary>
        private string CreateInitConfig(bool enableLogs, bool searchInPluginsFolder)
        {
            string config = "";
            if (enableLogs)
            {
                config += $"WriteLogs=true";
                string logFolder = Application.persistentDataPath + @"\SDK_Logs";
                // The log folder is created up front, so the SDK has a place to write its log
                // files.
                if (!System.IO.Directory.Exists(logFolder))
                {
                    System.IO.Directory.CreateDirectory(logFolder);
                }
                string logFilesPath = logFolder + @"\se_sdk_%1.log";
                config += $"\nLogFileTemplate={logFilesPath}";
            }

            if (searchInPluginsFolder)
            {
                // A separator is added only when an earlier line exists, so the config never
                // starts with a blank line.
                if (config.Length > 0)
                    config += '\n';
                config += @"HIDAPILib=CL_Data\Plugins\x86_64\hidapi.dll";
            }
            
            if (config.Length == 0)
            {
                config = null;
            }
            
            if (config == null)
            {
                Debug.Log("Using default SDK config");
            }
            else
            {
                Debug.Log($"Using SDK config: {config}");
            }
            
            return config;
        }

        /// <summary>
        /// Sets the SDK config file name to a fixed absolute path and only logs the returned
        /// status.
        /// </summary>
        void SetConfigFile()
        {
            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seSetConfigFileNameU(@"H:\Unity\taldania\Client\Assets\Data\sensors.json");
            Debug.Log($"seSetConfigFileName : {sdk_status}");
        }

        GarvoTroApi.GarvoTroStatus Done()
        {
            // sdkContext is not reset after seDoneU; the _disposing flag in Dispose is what
            // prevents a second release.
            GarvoTroApi.GarvoTroStatus sdk_status = GarvoTroApi.seDoneU(sdkContext);
            Debug.Log($"Done: seDoneU {sdk_status}");
            return sdk_status;
        }

        int CreateSensorList(GarvoTroApi.GarvoTroDeviceType deviceType)
        {
            int sensorCount = 0;
            // IntPtr.Zero is passed in place of a list, and only the count written back through
            // the ref argument is used.
            GarvoTroApi.seCreateSensorListU(sdkContext, deviceType, IntPtr.Zero, ref sensorCount);
            return sensorCount;
        }

        void InitDevicesConnectionStateCallbacks()
        {
            // The type stored in each SDKCallbacks is what lets one ActionList tell serial events
            // from HID events.
            GarvoTroApi.seSetNotifyProcs(sdkContext, serialCallbacks.Type, serialCallbacks.OnSensorConnectedCallback,
               serialCallbacks.OnSensorDisconnectedCallback, serialCallbacks.OnCandidateArrivedCallback,
               serialCallbacks.OnNotASensorResolvedCallback);

            GarvoTroApi.seSetNotifyProcs(sdkContext, hidCallbacks.Type, hidCallbacks.OnSensorConnectedCallback,
                   hidCallbacks.OnSensorDisconnectedCallback, hidCallbacks.OnCandidateArrivedCallback,
                   hidCallbacks.OnNotASensorResolvedCallback);
        }
    }
}
