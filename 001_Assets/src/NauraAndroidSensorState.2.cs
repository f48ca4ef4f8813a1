/*
 * Android variant of the Naura protocol. It keeps the base class's request chain but reads,
 * writes, changes baud and closes through one Java reader object instead of a SerialPort. Calls
 * that run after ConfigureAwait(false) may resume on a pool thread, so each Java call is wrapped
 * in AndroidJNI attach and detach. Port arguments are ignored, and every close targets the single
 * Java device.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using UnityEngine;

public class NauraAndroidSensorState : NauraWinSensorState
{
    /// <summary>
    /// Java-side device wrapper created in the constructor. Every device operation in this class
    /// goes through it.
    /// </summary>
    private AndroidJavaObject javaClass;
    private AndroidJavaClass unityPlayer;
    private AndroidJavaObject context;

    public NauraAndroidSensorState() {
        CreateJavaObject();
    }

    /// <summary>
    /// Builds the Java object, takes the current Unity activity as a context and passes it to
    /// createReader. It runs in the constructor, so javaClass is ready before any other call.
    /// </summary>
    private void CreateJavaObject() {
        javaClass = new AndroidJavaObject("com.naurasha.ftdi.FtdiActivity");
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		javaClass.Call("createReader",
                context);
    }

    /// <summary>
    /// Replaces the base loop that closes each sensor's SerialPort with no action.
    /// </summary>
    public override void OnDestroy() {
        
    }

    /// <summary>
    /// When pausing with a connected sensor, it sends the terminate bytes, drops to command baud
    /// and closes the device, then reports that reading stopped. No JNI attach is done here.
    /// </summary>
    public override void OnApplicationPause(bool pause) {
        if (pause && SensorsController.sensorsController.CurrentSensor.IsConnected) {
            javaClass.Call<byte>("Write", TERMINATEComm);
            javaClass.Call("SetBaud", commandModeBaud);
            // ClosePort ignores its argument in this class, so a null local only satisfies the ref
            // parameter.
            SerialPort serialPort = null;
            ClosePort(ref serialPort);
            SensorsController.sensorsController.AfterStopReading();
        }
    }

    /// <summary>
    /// Unlike the base version, there is no IsConnected check, and null data is passed;
    /// TERMINATERespond here never reads that data.
    /// </summary>
    public override void StopReading(ISensor sensor) {
        SensorsController.sensorsController.Send(
            new SensorRequest() {
                request = () => TERMINATERespond(null),
                callback = answer => {
                    SensorsController.sensorsController.AfterStopReading();
                }
            }
        );
    }

    /// <summary>
    /// Probes the one Java device instead of enumerating ports: open, wait 300 ms, send ID, wait
    /// 300 ms, then split the reply on commas.
    /// </summary>
    public override async Task<string> GetConnectedRespond() {
        List<SensorType> connectedSensors = new List<SensorType>();

        AndroidJNI.AttachCurrentThread();
        bool open = javaClass.Call<bool>("Open");
        AndroidJNI.DetachCurrentThread();

        if (open) {
            await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
            AndroidJNI.AttachCurrentThread();
            javaClass.Call<byte>("Write", IDComm);

            AndroidJNI.DetachCurrentThread();
            await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
            List<string> splitString = new List<string>(IDRespond(null).Split(','));

            // A reply with fewer than four fields, such as the single field "error", resets the
            // device and marks all sensors disconnected. It then returns "GCS FAIL" without
            // calling SetConnectedSensors.
            if (splitString.Count < 4) {
                await Task.Delay(500).ConfigureAwait(false);
                await ResetRespond().ConfigureAwait(false);
                SensorsController.sensorsController.SetConnectedAllSensors(false);
                await Task.Delay(500).ConfigureAwait(false);
                return "GCS FAIL";
            }
            // An empty port name and a null port are passed because the Java object is the only
            // device.
            FunctionForAddingSensors("", splitString, null, ref connectedSensors);
        }

        // Also reached when Open fails; an empty list is recorded and "sensor not found" is
        // returned.
        SensorsController.sensorsController.SetConnectedSensors(connectedSensors);
        return connectedSensors.Count > 0 ? "sensor found" : "sensor not found";
    }

    /// <summary>
    /// Returns the Java error text if there is one. Otherwise it decodes the read bytes as trimmed
    /// UTF-8, giving "error" when nothing was read.
    /// </summary>
    protected override string IDRespond(SerialPort serialPort) {
        AndroidJNI.AttachCurrentThread();
        string error = javaClass.Call<string>("GetError");
        if (String.IsNullOrEmpty(error))
            error = ByteArrayToString(javaClass.Call<byte[]>("Read"));
        AndroidJNI.DetachCurrentThread();
        return error;
    }

    /// <summary>
    /// Writes the activate command chosen by data.hardwarePort. There is no open check here, so it
    /// always returns "Activate sensor".
    /// </summary>
    protected override async Task<string> ACTIVATERespond(NauraSensorData data) {
        await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
        byte[] ActivateCommand = SelectActivateCommand(data.hardwarePort);
        AndroidJNI.AttachCurrentThread();
        javaClass.Call<byte>("Write", ActivateCommand);
        AndroidJNI.DetachCurrentThread();
        return "Activate sensor";
    }

    /// <summary>
    /// Sends START, waits, then switches baud the same way the base class does: the sound sensor or
    /// any multi-sensor board gets soundReadingModeBaud, and all others get readingModeBaud.
    /// </summary>
    protected override async Task<string> STARTRespond(NauraSensorData data) {
        await Task.Delay(500).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        javaClass.Call<byte>("Write", STARTComm);
        AndroidJNI.DetachCurrentThread();
        await Task.Delay(500).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        if (SensorsController.sensorsController.ActualSensorType == SensorType.Sound || data.isMulti == true)
            javaClass.Call("SetBaud", soundReadingModeBaud);
        else
            javaClass.Call("SetBaud", readingModeBaud);
        AndroidJNI.DetachCurrentThread();

        return "Start reading";
    }

    /// <summary>
    /// Stops streaming with three steps 300 ms apart: terminate bytes, command baud, close.
    /// </summary>
    protected override async Task<string> TERMINATERespond(NauraSensorData nauraSensor) {
        AndroidJNI.AttachCurrentThread();
        javaClass.Call<byte>("Write", TERMINATEComm);
        AndroidJNI.DetachCurrentThread();
        await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        javaClass.Call("SetBaud", commandModeBaud);
        AndroidJNI.DetachCurrentThread();
        await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        SerialPort serialPort = null;
        ClosePort(ref serialPort);
        AndroidJNI.DetachCurrentThread();
        return "Terminated";
    }

    /// <summary>
    /// Called from GetConnectedRespond after a bad ID reply. It sets command baud, sends RESET,
    /// then closes, with 500 ms between steps.
    /// </summary>
    protected async Task<string> ResetRespond() {
        AndroidJNI.AttachCurrentThread();
        javaClass.Call("SetBaud", commandModeBaud);
        AndroidJNI.DetachCurrentThread();
        await Task.Delay(500).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        javaClass.Call<byte>("Write", RESETComm);
        AndroidJNI.DetachCurrentThread();
        await Task.Delay(500).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        SerialPort serialPort = null;
        ClosePort(ref serialPort);
        AndroidJNI.DetachCurrentThread();
        return "Reset sensor";
    }

    /// <summary>
    /// Waits 300 ms, then hex-encodes the read bytes. A non-empty Java error replaces the value,
    /// and the read loop treats it as an error only if that text is in SensorsController.ERRORS.
    /// </summary>
    protected override async Task<string> ReadCurrentValue(SerialPort serialPort) {
        await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
        AndroidJNI.AttachCurrentThread();
        string text = ConvertCurrentValueAnswer(javaClass.Call<byte[]>("Read"));
        string error = javaClass.Call<string>("GetError");
        AndroidJNI.DetachCurrentThread();
        return String.IsNullOrEmpty(error) ? text : error;
    }

    /// <summary>
    /// Ignores serialPort and closes the Java device.
    /// </summary>
    protected override void ClosePort(ref SerialPort serialPort) {
        javaClass.Call("Close");
    }
}
