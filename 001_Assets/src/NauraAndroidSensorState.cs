/*
 * Drives sensor hardware on Android through a Java plugin object, keeping the desktop state's flow
 * but replacing serial port I/O with calls on ftdiActivity. The constructor builds the Java
 * handles and has the sensor assignment create its readers, and every later Write, Read, SetBaud,
 * GetError or Terminate call depends on that setup. Each plugin call is wrapped in
 * AndroidJNI.AttachCurrentThread and DetachCurrentThread, because awaits with
 * ConfigureAwait(false) may resume on thread-pool threads. Devices are addressed by the id in
 * NauraSensorData, while the connection scan keys readings by column 4 of the plugin's JSON reply.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using static SensorsController;

public class NauraAndroidSensorState<T> : NauraWinSensorState<T>
    where T : ISensorAssignment, new()
{
    private AndroidJavaClass unityPlayer;
    private AndroidJavaObject unityActivity;
    /// <summary>
    /// Java object whose GetAttachedSensors, Write, Read, SetBaud, GetError and Terminate methods
    /// carry all device traffic in this class.
    /// </summary>
    private AndroidJavaObject ftdiActivity;

    public NauraAndroidSensorState()
    {
        // инициализация объектов, для взаимодействия с плагином
        InitJavaObjects();
        // The delays in the respond methods below observe this source, so cancelling it makes
        // those awaits throw.
        cancellationToken = new System.Threading.CancellationTokenSource();
    }

    private void InitJavaObjects()
    {
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // currentActivity is the running Unity activity; AndroidCreateReader receives it together
        // with the new ftdiActivity.
        unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        ftdiActivity = new AndroidJavaObject("com.naurasha.ftdi.FtdiActivity");

        // инициализация ридеров и т.д. в плагине
        sensorAssignment.AndroidCreateReader(ftdiActivity, unityActivity);
    }

    public override void FinishState()
    {
        UnityEngine.Debug.LogError("STATE: FinishState");
        // Passes null because this stop path never looks at a specific sensor.
        StopReading(null);
    }
    public override void StopReading(ISensor sensor)
    {
        // Queued start requests and registered readings are cleared first; Terminate then gets its
        // own fresh token source, so cancelling the state's token does not cancel it.
        SensorsController.ManagedInstance.ClearStartReadingQueue();
        SensorsController.ManagedInstance.ClearAllReadings();
        SensorsController.ManagedInstance.SendWithToken(new SensorRequest(
            request: () => TERMINATERespond(null),
            callback: (answer) =>
            {
                UnityEngine.Debug.LogError($"Terminate finished");
            },
            sensorType: SensorsController.TypedInstance.ActualSensorType,
            requestType: SensorRequest.RequestType.Terminate,
            cancellationToken: new System.Threading.CancellationTokenSource()));
        // Runs as soon as the request is handed over, without waiting for the Terminate callback.
        SensorsController.ManagedInstance.AfterStopReading();
    }

    public async override Task<string> GetConnectedRespond()
    {
        UnityEngine.Debug.LogError($"AndroidJNI AttachCurrentThread");
        // The plugin calls that follow run on whatever thread executes this method, so that thread
        // is attached first.
        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling GetAttachedSensors");
        var ftdiResponse = ftdiActivity.Call<string>("GetAttachedSensors");
        UnityEngine.Debug.LogError($"GetConnected plugin response: {ftdiResponse}");

        // The reply is a JSON array of string arrays, one per attached device; column 4 serves as
        // the port key in everything below.
        var convertResponse = JsonConvert.DeserializeObject<string[][]>(ftdiResponse);
        var actualPorts = convertResponse.Select(resData => resData[4]).ToArray();
        // Current ports are compared with existing readings before new ones are added, so
        // CheckDisconnectedSensors sees devices that have gone away.
        await CheckDisconnectedSensors(actualPorts);

        // Only rows whose port has no reading yet count as new, so repeated scans do not register
        // a device twice.
        var connectedInCurrentIneration = convertResponse.Where(prt => !SensorsController.ManagedInstance.HasKeyInReadingProcess(prt[4]));
        foreach (var data in connectedInCurrentIneration)
        {
            var port = data[4];
            // On failure the scan stops and returns this message instead of the usual continue
            // string.
            if (!SensorsController.ManagedInstance.AddNewReading(port))
            {
                UnityEngine.Debug.LogError("SensorState: AddNewReading FAILED!");
                return "SensorState: AddNewReading FAILED!";
            }

            FoundNewConnectedSensor(port, data, null);
        }

        AndroidJNI.DetachCurrentThread();
        // The fixed delay paces repeated scans; a cancelled token makes it throw instead of
        // returning.
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token);
        return "Go to next GetConnected";
    }

    protected override async Task<string> ACTIVATERespond(NauraSensorData data)
    {
        UnityEngine.Debug.Log("ACTIVATERespond 0");
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        UnityEngine.Debug.Log("ACTIVATERespond 1");
        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling ACTIVATERespond");
        // Write returns an int; zero or a negative value is turned into "error".
        var ftdiResponse = ftdiActivity.Call<int>("Write", SelectActivateCommand(data.hardwarePort), data.id);
        AndroidJNI.DetachCurrentThread();
        return ftdiResponse <= 0 ? "error" : "Activate sensor";
    }

    protected override async Task<string> STARTRespond(NauraSensorData data)
    {
        UnityEngine.Debug.Log("STARTRespond 0");
        await Task.Delay(500, cancellationToken.Token).ConfigureAwait(false);
        UnityEngine.Debug.Log("STARTRespond 1");

        // CheckForSensorM501 must succeed before the start command is sent; a false result ends
        // with "error".
        if (!await CheckForSensorM501(data))
        {
            return "error";
        }
        UnityEngine.Debug.Log("after check m501");


        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling STARTRespond");
        // The start command is written before any baud change; the device switches to
        // readingBaudRate only after Write returns a positive value and 100 ms pass.
        var ftdiResponse = ftdiActivity.Call<int>("Write", STARTComm, data.id);
        AndroidJNI.DetachCurrentThread();

        if (ftdiResponse <= 0)
            return "error";

        await Task.Delay(100, cancellationToken.Token).ConfigureAwait(false);

        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling readingModeBaud");
        ftdiActivity.Call("SetBaud", data.readingBaudRate, data.id);
        AndroidJNI.DetachCurrentThread();

        return "Start reading";
    }

    protected override async Task<bool> TryGetParameter(NauraSensorData data, byte[] command, string message)
    {
        await Task.Delay(50, cancellationToken.Token).ConfigureAwait(false);

        UnityEngine.Debug.Log($"sending command to sensor");
        AndroidJNI.AttachCurrentThread();
        // Write, wait 50 ms, then Read. The decoded reply is only logged, and success depends
        // solely on GetError returning null or empty.
        var writeFtdiResponse = ftdiActivity.Call<int>("Write", command, data.id);
        AndroidJNI.DetachCurrentThread();

        if (writeFtdiResponse <= 0)
            return false;

        await Task.Delay(50, cancellationToken.Token).ConfigureAwait(false);

        AndroidJNI.AttachCurrentThread();
        var readFtdiResponse = ftdiActivity.Call<byte[]>("Read", data.id);
        var convertResponse = ConvertCurrentValueAnswer(readFtdiResponse);
        UnityEngine.Debug.Log($"{message}: {convertResponse}");
        var getError = ftdiActivity.Call<string>("GetError");
        AndroidJNI.DetachCurrentThread();

        return string.IsNullOrEmpty(getError);
    }

    protected override async Task<string> TERMINATERespond(NauraSensorData nauraSensor)
    {
        UnityEngine.Debug.LogError($"TERMINATE RESPOND");
        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling TERMINATERespond");
        // Terminate takes no device id, so it is not limited to nauraSensor, and the argument is
        // ignored.
        ftdiActivity.Call("Terminate");
        AndroidJNI.DetachCurrentThread();
        return "Terminated";
    }

    protected override async Task<string> CurrentValueRespond()
    {
        // Android has no SerialPort, so null is passed; ReadCurrentValue below does not use the
        // parameter.
        return await ReadCurrentValue(serialPort: null);
    }

    protected override async Task<string> ReadCurrentValue(System.IO.Ports.SerialPort serialPort)
    {
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);

        AndroidJNI.AttachCurrentThread();
        UnityEngine.Debug.LogError($"ftdi: calling Read");
        // The device id comes from the current sensor's NauraSensorData, not from the argument.
        var valueByteArr = ftdiActivity.Call<byte[]>("Read", SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().id);

        var readingValue = ConvertCurrentValueAnswer(valueByteArr);

        UnityEngine.Debug.LogError($"ftdi: calling GetError");
        var getError = ftdiActivity.Call<string>("GetError");
        AndroidJNI.DetachCurrentThread();

        // When the plugin reports an error, its text is returned in place of the reading, through
        // the same string result.
        return string.IsNullOrEmpty(getError)
            ? readingValue
            : getError;
    }
}
