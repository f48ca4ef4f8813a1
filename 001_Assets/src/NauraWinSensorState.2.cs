/*
 * Drives Naura sensor boards over serial ports with a chain of SensorRequests queued on
 * SensorsController. GetConnected probes every port. StartReading optionally activates one
 * sub-sensor, sends START and starts GetCurrentValue, whose callback queues the next read. Any
 * answer found in SensorsController.ERRORS restarts the chain at GetConnected. Readings arrive as
 * raw bytes; they are hex-encoded, rewritten through a substitution map and parsed as
 * invariant-culture doubles. The protected Respond methods and ClosePort are the points the
 * Android subclass overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UniRx.Async;


public class NauraWinSensorState : ISensorsState
{
    /// <summary>
    /// Millisecond waits: the 300 ms value is used before ID reads, activation and value reads, and
    /// the 500 ms value is used around START.
    /// </summary>
    protected const int DELAY_SENSOR_TIME_1 = 300;
    protected const int DELAY_SENSOR_TIME_2 = 500;

    /// <summary>
    /// Ports open at commandModeBaud. STARTRespond raises the rate to one of the two reading bauds
    /// only after START has been written.
    /// </summary>
    protected const int readingModeBaud = 115200;
    protected const int soundReadingModeBaud = 921600;
    protected const int commandModeBaud = 38400;

    protected const int READ_TIME_OUT = 500;
    protected const int WRITE_TIME_OUT = 500;

    /// <summary>
    /// IDRespond always reads into a 40-byte buffer. Unfilled bytes stay zero and are trimmed off
    /// as '\0'.
    /// </summary>
    protected const int ID_ANSWER_SIZE = 40;

    /// <summary>
    /// Command byte sequences. Each ends in a 0x00 byte and is written whole.
    /// </summary>
    protected static byte[] IDComm = { 0x49, 0x00 };
    protected static byte[] STARTComm = { 0x53, 0x00 };
    protected static byte[] RESETComm = { 0x52, 0x00 };
    protected static byte[] TERMINATEComm = { 0x54, 0x00 };
    /// <summary>
    /// Activate commands for ports 0 to 3. They differ only in the byte before the final 0x00, and
    /// SelectActivateCommand picks one.
    /// </summary>
    static byte[] ACTIVATE0Comm = { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x30, 0x00 };
    static byte[] ACTIVATE1Comm = { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x31, 0x00 };
    static byte[] ACTIVATE2Comm = { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x32, 0x00 };
    static byte[] ACTIVATE3Comm = { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x33, 0x00 };

    /// <summary>
    /// Each map entry is applied to the output of the previous one, so later rules see the text
    /// left by earlier ones.
    /// </summary>
    protected static string StringBuilderReplace(StringBuilder data) {
        foreach (string key in map.Keys)
            data.Replace(key, map[key]);
        return data.ToString();
    }

    /// <summary>
    /// Null or empty input yields the literal "error". Otherwise it decodes UTF-8 and strips spaces
    /// and NUL padding from both ends.
    /// </summary>
    protected static string ByteArrayToString(byte[] answer) {
        if (answer == null || answer.Length == 0)
            return "error";
        return Encoding.UTF8.GetString(answer).Trim(new[] { ' ', '\0' });
    }
    /// <summary>
    /// Encodes each byte as two lowercase hex digits. For example, {0x1B, 0xA0} becomes "1ba0", and
    /// an empty array gives "".
    /// </summary>
    protected static string ConvertCurrentValueAnswer(byte[] answer) {
        StringBuilder hexString = new StringBuilder(answer.Length * 2);

        foreach (byte b in answer) {
            hexString.AppendFormat("{0:x2}", b);
        }

        return hexString.ToString();
    }

    /// <summary>
    /// Turns hex text into a number list. Each 'c' becomes a space, 'b' becomes a decimal point and
    /// 'a' becomes a minus sign. For example, "c1b5c" becomes " 1.5 ".
    /// </summary>
    private static readonly IDictionary<string, string> map = new Dictionary<string, string>() {
        { "cc", " " }, { "c", " " }, { "  ", " "}, { "b", "." }, { "a", "-" }
    };

    public bool SensorSimulated => false;

    /// <summary>
    /// Returns a factory rather than an instance. Sound, power and pulse get their own classes, and
    /// every other type gets a NauraSensor given that type.
    /// </summary>
    public virtual Func<ISensor> CreateSensor(SensorType sensorType) {
        switch (sensorType) {
            case SensorType.Sound: return () => new NauraSoundSensor();
            case SensorType.Power: return () => new NauraPowerSensor();
            case SensorType.Pulse: return () => new NauraPulseSensor();
            default: return () => new NauraSensor(sensorType);
        }
    }

    /// <summary>
    /// Queues port discovery. On success it registers the current sensor with settings, sets
    /// sampling and starts reading. Otherwise it queues GetConnected again before raising the error
    /// event, so discovery repeats until a sensor connects.
    /// </summary>
    public virtual void GetConnected() {
        SensorsController.sensorsController.Send(new SensorRequest() {
            request = GetConnectedRespond,
            callback = answer => {
                if (SensorsController.sensorsController.CurrentSensor.IsConnected) {
                    SettingsController.Instance.UploadSensor(SensorsController.sensorsController.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().id,
                        SensorsController.sensorsController.CurrentSensor.SensorData.sensorName);
                    SensorsController.sensorsController.RawData.setSampling();
                    StartReading();
                    SensorsController.sensorsController.OnGetConnectedSensors?.Invoke();
                }
                else {
                    GetConnected();
                    SensorsController.sensorsController.OnGetConnectedSensorsError?.Invoke();
                }
            }
        });
    }

    public virtual void StartReading() {
        // Multi-sensor boards get an ACTIVATE step for the chosen hardware port before START. An
        // error answer there falls back to rediscovery.
        if (SensorsController.sensorsController.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().isMulti) {
            SensorsController.sensorsController.Send(new SensorRequest() {
                request = () => ACTIVATERespond(SensorsController.sensorsController.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>()),
                callback = answer => {
                    if (!SensorsController.ERRORS.Contains(answer))
                        SendStartReadingNauraSensor();
                    else
                        GetConnected();
                }
            });
        }
        else
            SendStartReadingNauraSensor();
    }

    /// <summary>
    /// A non-error reply starts the read loop, and an error reply falls back to GetConnected.
    /// </summary>
    protected void SendStartReadingNauraSensor() {
        SensorsController.sensorsController.Send(new SensorRequest() {
            request = () => STARTRespond(SensorsController.sensorsController.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>()),
            callback = answer => {
                if (!SensorsController.ERRORS.Contains(answer))
                    GetCurrentValue();
                else
                    GetConnected();
            }
        });
    }

    /// <summary>
    /// A self-repeating read loop: each non-error reply queues the next read, even when it parses
    /// to no numbers. Only an error answer leaves the loop, by calling GetConnected.
    /// </summary>
    public virtual void GetCurrentValue() {
        SensorsController.sensorsController.Send(new SensorRequest() {
            request = CurrentValueRespond,
            callback = answer => {
                if (SensorsController.ERRORS.Contains(answer))
                    GetConnected();
                else {
                    List<double> values = ParseValues(answer);
                    if (values.Count > 0)
                        SensorsController.sensorsController.CurrentSensor.SetNewValues(values);
                    GetCurrentValue();
                }
            }
        });
    }

    /// <summary>
    /// With three or more tokens the first and last are dropped. For example, "x 1.5 2 y" keeps 1.5
    /// and 2. Shorter lists are parsed whole.
    /// </summary>
    private List<double> ParseValues(string data) {
        data = StringBuilderReplace(new StringBuilder(data, data.Length));

        // Split() with no arguments splits on whitespace. Empty tokens from repeated spaces fail
        // TryParse and are skipped.
        List<string> splitString = new List<string>(data.Trim().Split());
        var cleanValues = new List<double>();

        if (splitString.Count < 3){
            foreach(string value in splitString)
                ParseRawValue(ref cleanValues, value);
        }
        else{
            for (int i = 1; i < splitString.Count - 1; i++){
                ParseRawValue(ref cleanValues, splitString[i]);
            }
        }
        return cleanValues;
    }

    /// <summary>
    /// Adds the value only if it parses under invariant culture with the listed styles. Exponents
    /// and other text are skipped without error.
    /// </summary>
    protected void ParseRawValue(ref List<double> cleanValues, string rawValue){
        double result;
            if (double.TryParse(rawValue,
                                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign
                                | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                                CultureInfo.InvariantCulture, out result))
                                {
                                    cleanValues.Add(result);
                                }
    }

    /// <summary>
    /// A disconnected sensor returns early, so AfterStopReading is not called in that case.
    /// </summary>
    public virtual void StopReading(ISensor sensor) {
        if (!sensor.IsConnected)
            return;
        SensorsController.sensorsController.Send(new SensorRequest() {
            request = () => TERMINATERespond(sensor.SensorData.GetSpecificData<NauraSensorData>()),
            callback = answer => {
                SensorsController.sensorsController.AfterStopReading();
            }
        });
    }

    /// <summary>
    /// Closes the SerialPort of each sensor that has Naura-specific data. Sub-sensors of one board
    /// share a port, so it is closed once per sensor.
    /// </summary>
    public virtual void OnDestroy() {
        foreach (var sensorData in SensorsController.sensorsController.Sensors.Values.Select(sensor => sensor.SensorData.GetSpecificData<NauraSensorData>())
                                                                                   .Where(specData => specData != null)) {
            ClosePort(ref sensorData.serialPort);
        }
    }

    public virtual void OnApplicationPause(bool pause) { }

    /// <summary>
    /// Reuses the SerialPort of a known sensor whose stored port has the same digits. For example,
    /// "COM3" and "\\.\COM3" both reduce to "3", and the reused port is reset to command baud.
    /// Otherwise it creates a new port with 8 data bits, no parity, one stop bit and 500 ms
    /// timeouts. The \\.\ prefix is the Windows device path form.
    /// </summary>
    private void OpenPort(string port, ref SerialPort serialPort) {
        string portName =(@"\\.\" + port);
        NauraSensorData sensorData = SensorsController.sensorsController.Sensors.Values.Where(value => value.SensorData.specificData != null)
                                                                              .Select(sensor => sensor.SensorData.GetSpecificData<NauraSensorData>())
                                                                              .FirstOrDefault(data => String.Join("", data.comPort.ToCharArray().Where(Char.IsDigit))
                                                                                                  == String.Join("", portName.ToCharArray().Where(Char.IsDigit)));
        if (sensorData != null) {
            serialPort = sensorData.serialPort;
            serialPort.BaudRate = commandModeBaud;
        }
        else {
            serialPort = new SerialPort(portName, commandModeBaud) {
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None,
                RtsEnable = true,
                WriteTimeout = WRITE_TIME_OUT,
                ReadTimeout = READ_TIME_OUT
            };
        }
        // A reused port may already be open, so Open is called only when needed.
        if (!serialPort.IsOpen)
            serialPort.Open();
    }

    protected virtual void ClosePort(ref SerialPort serialPort) {
        serialPort?.Close();
    }

    /// <summary>
    /// Waits 300 ms on Unity's Update loop, then reads whatever bytes have arrived and hex-encodes
    /// them. If no bytes have arrived, the result is "".
    /// </summary>
    protected virtual async Task<string> ReadCurrentValue(SerialPort serialPort) {
        await UniTask.Delay(DELAY_SENSOR_TIME_1, false, PlayerLoopTiming.Update);
        int bytes = serialPort.BytesToRead;
        byte[] buf = new byte[bytes];
        serialPort.Read(buf, 0, bytes);
        return ConvertCurrentValueAnswer(buf);
    }

    /// <summary>
    /// Probes each port name: open, wait, write the two ID bytes, wait, read. One serialPort
    /// variable is reused, so each iteration replaces the previous port reference.
    /// </summary>
    public virtual async Task<string> GetConnectedRespond() {
        string[] ports = SerialPort.GetPortNames();
        List<SensorType> connectedSensors = new List<SensorType>();
        SerialPort serialPort = null;

        foreach (string port in ports) {
            try {
                OpenPort(port, ref serialPort);

                await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
                if (serialPort != null && serialPort.IsOpen) {
                    serialPort.Write(IDComm, 0, 2);
                }
                else continue;

                await Task.Delay(DELAY_SENSOR_TIME_1).ConfigureAwait(false);
                List<string> splitString = new List<string>(IDRespond(serialPort).Split(','));

                // Ports that reply with fewer than four comma fields are closed. Ports with
                // recognised replies stay open and are handed to FunctionForAddingSensors.
                if (splitString.Count < 4) {
                    ClosePort(ref serialPort);
                    continue;
                }
                FunctionForAddingSensors(port, splitString, serialPort, ref connectedSensors);
            }
            catch (Exception) {
                // Any exception, including a read timeout after 500 ms, closes the port and moves
                // on to the next one.
                ClosePort(ref serialPort);
            }
        }
        // The list replaces the connected set even when it is empty.
        SensorsController.sensorsController.SetConnectedSensors(connectedSensors);
        return connectedSensors.Count > 0 ? "sensor found" : "sensor not found";
    }

    /// <summary>
    /// Read may return fewer than 40 bytes. The rest of the buffer stays zero and is trimmed off.
    /// </summary>
    protected virtual string IDRespond(SerialPort serialPort) {
        byte[] answer = new byte[ID_ANSWER_SIZE];
        serialPort.Read(answer, 0, ID_ANSWER_SIZE);
        return ByteArrayToString(answer);
    }

    /// <summary>
    /// Returns null for any port outside 0 to 3.
    /// </summary>
    protected byte[] SelectActivateCommand(int port) {
        if (port == 0) return ACTIVATE0Comm;
        if (port == 1) return ACTIVATE1Comm;
        if (port == 2) return ACTIVATE2Comm;
        if (port == 3) return ACTIVATE3Comm;
        return null;
    }

    /// <summary>
    /// Returns "error" when the port is closed, and StartReading's callback turns that into
    /// rediscovery.
    /// </summary>
    protected virtual async Task<string> ACTIVATERespond(NauraSensorData data) {
        await UniTask.Delay(DELAY_SENSOR_TIME_1, false, PlayerLoopTiming.Update);
        byte[] ActivateCommand = SelectActivateCommand(data.hardwarePort);

        if (data.serialPort.IsOpen)
            data.serialPort.Write(ActivateCommand, 0, ActivateCommand.Length);
        else
            return "error";
        return "Activate sensor";
    }

    /// <summary>
    /// Waits 500 ms, writes START, waits again and only then raises the baud, so START goes out at
    /// command baud. The sound sensor and multi-sensor boards read at 921600, and the others read
    /// at 115200.
    /// </summary>
    protected virtual async Task<string> STARTRespond(NauraSensorData data) {
        await UniTask.Delay(DELAY_SENSOR_TIME_2, false, PlayerLoopTiming.Update);

        if (data.serialPort.IsOpen)
            data.serialPort.Write(STARTComm, 0, STARTComm.Length);
        else
            return "error";

        await UniTask.Delay(DELAY_SENSOR_TIME_2, false, PlayerLoopTiming.Update);

        data.serialPort.BaudRate = SensorsController.sensorsController.ActualSensorType == SensorType.Sound || data.isMulti == true
                ? soundReadingModeBaud : readingModeBaud;
        return "Start reading";
    }

    /// <summary>
    /// Reads from the current sensor's port each time it runs, so the loop follows whichever sensor
    /// is current at that moment.
    /// </summary>
    protected async Task<string> CurrentValueRespond() {
        return await ReadCurrentValue(SensorsController.sensorsController.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().serialPort);
    }

    /// <summary>
    /// Writes TERMINATE only if the port is open, but always closes it and returns "Terminated".
    /// </summary>
    protected virtual async Task<string> TERMINATERespond(NauraSensorData nauraSensor) {
        if (nauraSensor.serialPort.IsOpen) {
            nauraSensor.serialPort.Write(TERMINATEComm, 0, TERMINATEComm.Length);
        }
        ClosePort(ref nauraSensor.serialPort);
        return "Terminated";
    }
    
    /// <summary>
    /// Takes the last four characters of field 0 as the type name and passes field 4 into each
    /// NauraSensorData, so the reply needs at least five fields. The name "XX01" registers four
    /// sensors on one shared SerialPort: Temperature, Sound, Electricity and Light, with indices 0
    /// to 3. Any other name maps to a single sensor with index 0.
    /// </summary>
    public void FunctionForAddingSensors(string port, List<string> splitString, SerialPort serialPort, ref List<SensorType> connectedSensors) {
        string sensorName = NormalizeTypeName(splitString[0]);

        if (sensorName == "XX01") {
            SensorsController.sensorsController.GetSensor(SensorType.Temperature).InitializeSensor(
                                          new NauraSensorData(true, 0, port, splitString[4], serialPort));
            SensorsController.sensorsController.GetSensor(SensorType.Sound).InitializeSensor(
                                          new NauraSensorData(true, 1, port, splitString[4], serialPort));
            SensorsController.sensorsController.GetSensor(SensorType.Electricity).InitializeSensor(
                                          new NauraSensorData(true, 2, port, splitString[4], serialPort));
            SensorsController.sensorsController.GetSensor(SensorType.Light).InitializeSensor(
                                          new NauraSensorData(true, 3, port, splitString[4], serialPort));
            connectedSensors.AddRange(new[] { SensorType.Temperature, SensorType.Sound, SensorType.Electricity, SensorType.Light });
        } else {
            SensorType sensorType = SensorData.GetSensorType(sensorName);
            SensorsController.sensorsController.GetSensor(sensorType).InitializeSensor(
                                          new NauraSensorData(false, 0, port, splitString[4], serialPort));
            connectedSensors.Add(sensorType);
        }
    }

    /// <summary>
    /// Keeps only the last four characters, so "NS-XX01" becomes "XX01". Names of four characters
    /// or fewer pass through unchanged.
    /// </summary>
    private string NormalizeTypeName(string sensorName) {
        if (sensorName.Length > 4) {
            return sensorName.Substring(sensorName.Length - 4, 4);
        }
        return sensorName;
    }
}
