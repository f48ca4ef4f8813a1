/*
 * Declares the managed entry points into the native library se-sensors-lib, together with the
 * enums, structs and callback delegates their signatures need. Every import uses StdCall and
 * Unicode and reports failure only through the GarvoTroStatus it returns, never by throwing, so
 * callers must check that value after each call. seInitU writes a context pointer through its ref
 * parameter. That pointer is then the first argument of every other import except
 * seSetConfigFileNameU. Sensor handles written by seOpenSensorU or seGetSensorHandleU are passed
 * on to the start, stop, close, read, parameter and error-simulation calls.
 */
using System.Runtime.InteropServices;
using System.Security;
using System;

namespace GarvoTro
{
    public static class GarvoTroApi
    {
        const CallingConvention sdk_call = CallingConvention.StdCall;
        const CharSet sdk_charset = CharSet.Unicode;

        #region Dll Import Methods
        /// <summary>
        /// The new context comes back through the ref parameter, and every later import that takes
        /// a context expects this same pointer. config is marshalled as a UTF-16 string.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seInitU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seInitU(
            ref IntPtr context,
            string config);

        /// <summary>
        /// Takes the context pointer that seInitU wrote; the returned status is the only report of
        /// how the call went.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seDoneU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seDoneU(
            IntPtr context);

        /// <summary>
        /// The count comes back through deviceCount. dummy is passed straight through as a raw
        /// pointer.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seCreateSensorListU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seCreateSensorListU(
           IntPtr context,
           GarvoTroDeviceType deviceType,
           IntPtr dummy,
           ref int deviceCount);

        /// <summary>
        /// Takes only the context and a device type, so it acts on the whole list for that type
        /// rather than on one sensor.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seCleanSensorListU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seCleanSensorListU(
           IntPtr context,
           GarvoTroDeviceType deviceType);

        /// <summary>
        /// Both sensorData and sensorHandle are written through ref parameters.
        /// DrasavoSensorInfoData holds by-value arrays, so it is not blittable, and the marshaller
        /// copies it in and back out rather than pinning it.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seOpenSensorU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seOpenSensorU(
            IntPtr context,
            GarvoTroDeviceType deviceType,
            int sensorIndex,
            ref DrasavoSensorInfoData sensorData,
            ref IntPtr sensorHandle);

        /// <summary>
        /// The handle comes from seOpenSensorU or seGetSensorHandleU; seStopSensorU and
        /// seCloseSensorU take the same context and handle pair.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seStartSensorU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seStartSensorU(
            IntPtr context,
            IntPtr sensorHandle);

        [DllImport("se-sensors-lib"
            , EntryPoint = "seStopSensorU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seStopSensorU(
            IntPtr context,
            IntPtr sensorHandle);

        /// <summary>
        /// The handle is passed by value, so this call cannot clear the caller's IntPtr; a caller
        /// holding it must drop it after closing.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seCloseSensorU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seCloseSensorU(
            IntPtr context,
            IntPtr sensorHandle);

        /// <summary>
        /// subChannel picks which channel of the sensor is read. float is blittable, so the array
        /// is pinned for the call and values written by the library land directly in it. The array
        /// must exist before the call, because a null array reaches the library as a null pointer.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetDataU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetDataU(
            IntPtr context,
            IntPtr sensorHandle,
            UInt16 subChannel,
            float[] data,
            ref UInt32 dataSize);

        /// <summary>
        /// Same shape as seGetDataU, but each element is a DrasavoCalculatedData pair of floats;
        /// that struct is blittable too, so the array is pinned and filled in place.
        /// </summary>
        [DllImport("se-sensors-lib"
           , EntryPoint = "seGetCalculatedDataU"
           , CallingConvention = CallingConvention.StdCall
           , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetCalculatedDataU(
           IntPtr context,
           IntPtr sensorHandle,
           UInt16 subChannel,
           DrasavoCalculatedData[] data,
           ref UInt32 dataSize);

        /// <summary>
        /// size is in/out, like the data reads. A too-small buffer is reported through
        /// GarvoTroStatus rather than an exception.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetSensorParamsU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetSensorParamsU(
            IntPtr context,
            IntPtr sensorHandle,
            char[] data,
            ref UInt32 size);


        /// <summary>
        /// Unlike the getter, size is passed by value here, so the library cannot report a length
        /// back; only the returned status tells whether the parameters were accepted.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seSetSensorParamsU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seSetSensorParamsU(
            IntPtr context,
            IntPtr sensorHandle,
            char[] data,
            UInt32 size);

        /// <summary>
        /// Writes the number of sensors for one device type into deviceCount, without taking any
        /// sensor handle.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetSensorCountU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetSensorCountU(
            IntPtr context,
            GarvoTroDeviceType deviceType,
            ref int deviceCount);

        /// <summary>
        /// Fills sensorData for the sensor at sensorIndex; unlike seOpenSensorU, it writes no
        /// handle.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetSensorInfoU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetSensorInfoU(
          IntPtr context,
          GarvoTroDeviceType deviceType,
          int sensorIndex,
          ref DrasavoSensorInfoData sensorData);

        /// <summary>
        /// The only import here without a context parameter.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seSetConfigFileNameU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seSetConfigFileNameU(
            string fileName);

        /// <summary>
        /// Writes into sensorHandle a handle for the sensor at sensorIndex, the same kind of value
        /// that seOpenSensorU writes.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetSensorHandleU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetSensorHandleU(
            IntPtr context,
            GarvoTroDeviceType deviceType,
            int sensorIndex,
            ref IntPtr sensorHandle);

        /// <summary>
        /// The delay is a 32-bit unsigned value kept per device type; seGetAutodetectionDelayU
        /// reads it back through a ref parameter.
        /// </summary>
        [DllImport("se-sensors-lib"
          , EntryPoint = "seSetAutodetectionDelayU"
          , CallingConvention = CallingConvention.StdCall
          , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seSetAutodetectionDelayU(
          IntPtr context,
          GarvoTroDeviceType deviceType,
          uint delay);

        [DllImport("se-sensors-lib"
            , EntryPoint = "seGetAutodetectionDelayU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seGetAutodetectionDelayU(
            IntPtr context,
            GarvoTroDeviceType deviceType,
            ref uint delay);

        /// <summary>
        /// Takes the same context and handle pair as the start, stop and close calls.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seSimulateSensorErrorU"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seSimulateSensorErrorU(
           IntPtr context,
           IntPtr sensorHandle);

        /// <summary>
        /// Registers four delegates for one device type, and the marshaller turns each into a
        /// StdCall function pointer. A delegate passed this way is kept alive only for the length
        /// of this call. If the library invokes the pointers later, the caller must hold the
        /// delegate objects in fields, because calling a collected delegate from native code fails
        /// unpredictably.
        /// </summary>
        [DllImport("se-sensors-lib"
            , EntryPoint = "seSetNotifyProcs"
            , CallingConvention = CallingConvention.StdCall
            , CharSet = CharSet.Unicode)]
        public static extern GarvoTroStatus seSetNotifyProcs(
            IntPtr context,
            GarvoTroDeviceType deviceType,
            SDKCallback.SensorArrivalEvent arrivalCallback,
            SDKCallback.OpenedSensorRemovalEvent removalOpenCallback,
            SDKCallback.DeviceArrivalEvent candidateArrivalCallback,
            SDKCallback.NotASensorEvent notASensorCallback);

        #endregion

        #region Public Struct and Enums
        /// <summary>
        /// Values are fixed explicitly because they cross into the library as plain integers and
        /// must keep these exact numbers.
        /// </summary>
        public enum GarvoTroDeviceType
        {
            Ftdi = 0,
            Serial = 1,
            Hid = 2,
            Ble = 3
        }

        // SDK status codes
        public enum GarvoTroStatus
        {
            // OK
            SE_OK,
            /// <summary>
            /// No member has an explicit value, so each one is its position in the list: SE_OK is
            /// 0, SE_APP_STARTING_ERROR is 1, SE_APP_STARTING_TIMEOUT is 2, and so on. Integers
            /// returned by the library map onto the right names only while this order matches, so
            /// inserting or reordering a member shifts every later code.
            /// </summary>
            SE_APP_STARTING_ERROR,
            SE_APP_STARTING_TIMEOUT,
            // Not inited
            SE_APP_NOT_INITED,
            SE_LIB_NOT_INITED,
            SE_CONTEXT_CREATION_ERROR,

            // Parameter problems
            SE_INVALID_CONTEXT,
            SE_NOT_IMPLEMENTED,
            SE_DEVICE_TYPE_NOT_SUPPORTED,
            SE_HOST_TYPE_NOT_SUPPORTED,

            // SDK Init problems
            SE_LIB_INIT_ISSUE,
            SE_LIB_DEINIT_ISSUE,
            SE_EXT_LIB_LOAD_FAILED,

            // Enumeration
            SE_DEVICE_ENUMERATION_FAILED,
            SE_SENSOR_LIST_ALREADY_CREATED,
            SE_SENSOR_LIST_LOCKED,

            SE_SENSOR_INDEX_OUT_OF_BOUNDS,
            SE_SENSOR_NOT_FOUND,
            SE_SENSOR_NOT_INITIALIZED,
            SE_SENSOR_ALREADY_INITIALIZED,
            SE_SENSOR_ALREADY_IDENTIFIED,
            SE_SENSOR_NOT_IDENTIFIED,
            SE_SENSOR_NOT_OPENED,
            SE_SENSOR_USED_BY_ANOTHER_CONTEXT,
            SE_SENSOR_INVALID_ARGS,
            SE_SENSOR_ALREADY_OPENED,
            SE_SENSOR_ALREADY_STARTED,
            SE_SENSOR_NOT_STARTED,
            SE_SENSOR_STARTING_ISSUE,
            SE_SENSOR_STOPPING_ISSUE,
            SE_SENSOR_NOT_READY,
            SE_DECODER_ERROR,
            SE_SENSOR_INVALID_HANDLE,
            SE_DEVICE_REMOVED,
            // Device reconnect
            SE_SENSOR_IDENTIFICATION_ERROR,
            SE_SENSOR_INFO_ERROR,
            SE_NOT_A_SENSOR,

            // Params
            SE_PARAMS_ARRAY_TOO_SMALL,
            SE_PARAMS_FORMAT_ERROR,
            SE_CANT_GET_ONE_OR_MORE_PARAMS,
            SE_CANT_SET_ONE_OR_MORE_PARAMS,

            SE_INTERNAL_QT_ISSUE,
            SE_LIB_IS_BUSY,

            SE_SENSOR_OPEN_ERROR,

            SE_WRONG_SENSOR,
            SE_TIMEOUT,
            SE_REQUEST_CLOSED_SENSOR,
            SE_SENSOR_READ_REQUEST_FAILED,
            SE_SENSOR_READ_SIZE_MISMATCH,
            SE_SENSOR_WRITE_REQUEST_FAILED,
            SE_SENSOR_ERROR,
            SE_INVALID_RESPONSE_LENGTH,
            SE_PORT_ISSUE,
            SE_DEVICE_LIST_CLEANUP_ISSUE,
            SE_CLEANUP_ERROR,
            SE_LOGGING_ISSUE,
            SE_SETTINGS_OPEN_ERROR,
            SE_SETTINGS_ERROR,
            SE_INVALID_PARAMS_VERSION,
            SE_INVALID_PARAMETER,
            SE_INVALID_SENSOR_DESCRIPTOR,
            SE_SENSOR_CONFIG_ERROR,
            SE_INVALID_COMMAND,
            SE_INVALID_CONTROL,
            SE_INVALID_CHANNEL,
            SE_SENSOR_OPERATION_ERROR,
            SE_TOO_MANY_ERRORS,
            SE_GENERAL_ERROR,
            SE_UNKNOWN_ERROR,
            SE_CONTEXT_EXISTS,

            /// <summary>
            /// Takes the next number after SE_CONTEXT_EXISTS, so adding any code before it also
            /// changes its value.
            /// </summary>
            UnInitialized
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order so they line up with the
        /// library's struct; seOpenSensorU and seGetSensorInfoU fill it through ref parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DrasavoSensorInfoData
        {
            /// <summary>
            /// ByValArray embeds the 40 chars inline as 40 UTF-16 units, 80 bytes, rather than as a
            /// pointer; after a call the managed array always has 40 elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] model;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] version;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] date;
            /// <summary>
            /// A single byte sits between the date and serialNumber arrays, so the native struct
            /// needs a one-byte field at this same spot for the later fields to line up.
            /// </summary>
            public byte channels;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            public char[] serialNumber;
            public UInt32 speed;
        };

        /// <summary>
        /// Two 4-byte floats and no references make each element 8 bytes and blittable, so arrays
        /// of this struct are pinned rather than copied.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DrasavoCalculatedData
        {
            public float time_s;
            public float value;
        };

        #endregion

        #region SensorCallback

        /// <summary>
        /// Each delegate is marked StdCall so the function pointer made from it matches the
        /// convention of the imports above.
        /// </summary>
        public static class SDKCallback
        {

            /// <summary>
            /// hwid arrives as a pointer to a null-terminated UTF-16 string and is copied into a
            /// managed string before the handler runs; hwidLength arrives alongside it as a
            /// separate int.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void SensorArrivalEvent(int index, [MarshalAs(UnmanagedType.LPWStr)] string hwid, int hwidLength);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void DeviceArrivalEvent([MarshalAs(UnmanagedType.LPWStr)] string hwid, int hwidLength);

            /// <summary>
            /// Receives the raw sensor handle, the same kind of value that seOpenSensorU writes, so
            /// it can be compared against stored handles.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void OpenedSensorRemovalEvent(IntPtr sensorHandle);

            [UnmanagedFunctionPointer(CallingConvention.StdCall)]
            public delegate void NotASensorEvent([MarshalAs(UnmanagedType.LPWStr)] string hwid, int hwidLength);

        }
        #endregion
    }
}
