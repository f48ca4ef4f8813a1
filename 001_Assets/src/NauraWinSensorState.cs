/*
 * Finds sensor devices on serial ports and streams their readings into SensorsController. A
 * repeating GetConnected poll lists the ports, drops sensors whose ports have vanished, and probes
 * each idle port with an identify command. A reply of six fields queues a start action that
 * registers one sensor, or up to four for a multi-channel device; a device whose type is already
 * taken waits in awaitingSensors until that type is freed. Starting a sensor may first activate
 * its channel, then sends a start command, switches the port to the reading baud and loops
 * GetCurrentValue, which hex-encodes raw bytes and parses floats from them. An error answer during
 * activation, start or reading closes the sensor's port and disconnects its sensors.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.Concurrent;

/// <summary>
/// Generic over the assignment type T, which parses identify replies; the constructor builds one
/// instance of it. Static fields, awaitingSensors among them, are shared per closed generic type,
/// so each T keeps its own waiting devices.
/// </summary>
public class NauraWinSensorState<T> : ISensorsState where T : ISensorAssignment, new()
{
    /// <summary>
    /// Command arrays written to the port as they are: IDComm while probing, STARTComm before
    /// reading and TERMINATEComm on stop. Each is two bytes long and ends in zero.
    /// </summary>
    protected static byte[] IDComm = new byte[] { 0x49, 0x00 };

    protected static byte[] STARTComm = new byte[] { 0x53, 0x00 };

    protected static byte[] TERMINATEComm = new byte[] { 0x54, 0x00 };

    /// <summary>
    /// Channel activation commands that differ only in the byte before the trailing zero;
    /// SelectActivateCommand picks one by hardware port 0 to 3.
    /// </summary>
    static byte[] ACTIVATE0Comm = new byte[] { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x30, 0x00 };
    static byte[] ACTIVATE1Comm = new byte[] { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x31, 0x00 };
    static byte[] ACTIVATE2Comm = new byte[] { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x32, 0x00 };
    static byte[] ACTIVATE3Comm = new byte[] { 0x43, 0x20, 0x32, 0x34, 0x20, 0x41, 0x43, 0x54, 0x49, 0x56, 0x45, 0x5F, 0x48, 0x41, 0x52, 0x44, 0x57, 0x41, 0x52, 0x45, 0x5F, 0x53, 0x45, 0x4E, 0x53, 0x4F, 0x52, 0x3D, 0x33, 0x00 };

    /// <summary>
    /// Sent only by TryGetDirectionForM501, and its reply is only logged.
    /// </summary>
    static byte[] GetDirectionComm = new byte[] { 67, 32, 49, 49, 32, 68, 73, 82, 69, 67, 84, 73, 79, 78, 61, 63, 0 };

    /// <summary>
    /// Shared by polling, probing and the start and read delays. The shown code creates it only in
    /// the constructor, so after StopGetConnected cancels it, every later Task.Delay on its token
    /// throws and newly found devices are closed instead of queued.
    /// </summary>
    protected CancellationTokenSource cancellationToken;

    public CancellationTokenSource CancellationTokenSource { get { return cancellationToken; } }

    protected T sensorAssignment;

    /// <summary>
    /// Prepended to a bare port name before opening. This is the Windows device-namespace prefix,
    /// which also lets names past COM9 open; it is virtual so a subclass can use another prefix.
    /// </summary>
    protected virtual string PlatformPortPrefix => @"\\.\";

    /// <summary>
    /// Rewrites a hex string into number text by applying each map entry to the whole buffer, in
    /// the dictionary's enumeration order. Example: "12b5c3b0" becomes "12b5 3b0" after "c", then
    /// "12.5 3.0" after "b", and ParseValues splits that at the space.
    /// </summary>
    protected static string StringBuilderReplace(StringBuilder data)
    {
        foreach (string key in map.Keys)
        {
            data.Replace(key, map[key]);
        }
        return data.ToString();
    }

    /// <summary>
    /// The hex digits c, b and a act as separator, decimal point and minus sign; "cc" and double
    /// spaces collapse to one space so tokens stay separated.
    /// </summary>
    private static readonly IDictionary<string, string> map = new Dictionary<string, string>
    {
        {"cc", " " },
        {"c", " " },
        {"  "," " },
        {"b","." },
        {"a","-" }
    };

    /// <summary>
    /// Extracts the text between the first START_LINE_BYTE and the first FINISH_LINE_BYTE of an
    /// identify reply; null or empty input returns the literal "error".
    /// </summary>
    protected static string IDRespondToString(byte[] answer)
    {
        if (answer == null || answer.Length == 0)
        {
            return "error";
        }

        // With no start byte, FindIndex gives -1, so the slice begins at index 0.
        int startIndex = Array.FindIndex(answer, bt => bt == START_LINE_BYTE);
        int endIndex = Array.FindIndex(answer, bt => bt == FINISH_LINE_BYTE);
        // With no end byte, the last byte is still left out because the range end is exclusive:
        // bytes [0, x, y, z] decode only x and y.
        if (endIndex < 0)
        {
            endIndex = answer.Length-1;
        }

        return Encoding.UTF8.GetString(answer[(startIndex + 1)..endIndex]);
    }

    /// <summary>
    /// Hex-encodes every byte as two lowercase digits, so {0x0A, 0xFF} gives "0aff".
    /// </summary>
    protected static string ConvertCurrentValueAnswer(byte[] answer) 
    {
        StringBuilder sb = new StringBuilder(answer.Length * 2);
        foreach (byte b in answer)
        {
            sb.AppendFormat("{0:x2}", b);
        }
        return sb.ToString();
    }

    public bool SensorSimulated => false;

    /// <summary>
    /// Ports whose device answered identify and whose start action is queued. StartReadingSensor
    /// removes its entry, and ClosePortsOnStopReading closes whatever is still here.
    /// </summary>
    protected ConcurrentDictionary<string, SerialPort> foundSensorsToStartReading = new ConcurrentDictionary<string, SerialPort>();

    /// <summary>
    /// Dictionary for storing objects with waiting(not finished awaiting responses) awaitingSensors until reconnection
    /// </summary>
    static private ConcurrentDictionary<string, ExtendedDrasavoSensorData> awaitingSensors = new ConcurrentDictionary<string, ExtendedDrasavoSensorData>();

    /// <summary>
    /// 300 ms is waited after opening a port, after each command write and before each value read.
    /// </summary>
    protected const int DELAY_SENSOR_TIME_1 = 300;

    /// <summary>
    /// Waited before the start command is written.
    /// </summary>
    protected const int DELAY_SENSOR_TIME_2 = 500;

    /// <summary>
    /// Pause before and after each parameter query write.
    /// </summary>
    protected const int GET_PARAMS_DELAY = 50;

    protected const int DELAY_BEFORE_SET_READING_MODE_BAUD_RATE = 100;

    /// <summary>
    /// Baud rate for identify and commands. STARTRespond switches a port to the sensor's reading
    /// rate, and CreatePort resets a reused port back to this one.
    /// </summary>
    protected const int commandModeBaud = 38400;

    /// <summary>
    /// These timeouts apply to blocking Read and Write calls on ports built by CreateNewSerialPort.
    /// </summary>
    protected const int READ_TIME_OUT = 500;

    protected const int WRITE_TIME_OUT = 500;

    protected const int START_LINE_BYTE = 0;

    protected const int FINISH_LINE_BYTE = 32;

    /// <summary>
    /// An identify reply must split into exactly this many fields, since FunctionForAddingSensors
    /// reads indices 0 to 5.
    /// </summary>
    protected const int ID_RESPOND_ANSWER_WORD_COUNT = 6;

    /// <summary>
    /// Type code, after NormalizeTypeName, that marks a four-channel device.
    /// </summary>
    protected const string MULTISENSOR_TYPE_CODE = "XX01";

    /// <summary>
    /// Model and firmware versions that CheckForSensorM501 handles specially before the start
    /// command.
    /// </summary>
    private const string BUGGED_SOUND_SENSOR = "M501";
    private const string OLD_BUGGED_FIRMWARE = "2.04";
    private const string NEW_BUGGED_FIRMWARE = "2.02";

    /// <summary>
    /// Creates the reply parser and the cancellation source used for this state's whole lifetime.
    /// </summary>
    public NauraWinSensorState()
    {
        sensorAssignment = new T();
        cancellationToken = new CancellationTokenSource();
    }

    /// <summary>
    /// Returns a factory, not an instance. Sound, power and pulse get their own classes; any other
    /// type gets a plain NauraSensor that carries the type.
    /// </summary>
    public virtual Func<ISensor> CreateSensor(SensorType sensorType) => sensorType switch 
            {
                SensorType.Sound => () => new NauraSoundSensor() ,
                SensorType.Power => () => new NauraPowerSensor() ,
                SensorType.Pulse => () => new NauraPulseSensor() ,
                _ => () => new NauraSensor(sensorType) 
            };

    /// <summary>
    /// Same mapping, but builds the sensor at once; used when registering found devices.
    /// </summary>
    public static NauraSensor CreateNauraSensor(SensorType sensorType) => sensorType switch
        {
            SensorType.Sound => new NauraSoundSensor() ,
            SensorType.Power =>  new NauraPowerSensor() ,
            SensorType.Pulse => new NauraPulseSensor() ,
            _ =>  new NauraSensor(sensorType) 
        };

    /// <summary>
    /// Starts a self-repeating discovery poll. GetConnectedRespond is the request's work, and the
    /// completion callback tries to start queued sensors and then issues the next GetConnected, so
    /// the loop goes on as long as the controller completes requests.
    /// </summary>
    public virtual void GetConnected()
    {
        SensorsController.ManagedInstance.SendGetConnected(
            new SensorRequest(GetConnectedRespond, (string answer) =>
                {
                    SensorsController.ManagedInstance.TryStartReadingSensors();
                    GetConnected();
                }, SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.GetConnected, cancellationToken: cancellationToken)
        );
    }

    /// <summary>
    /// Tears down the current sensor after a failed activation, start or read. It is async void, so
    /// callers continue at once and do not observe its exceptions.
    /// </summary>
    async void DisconnectReadingSensor()
    {
        if (!SensorsController.TypedInstance.IsCurrentSensorConnected())
        {
            return;
        }
        var specSensorData = SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>();
        // Drops any waiting device on the same port first, because its SerialPort is the one
        // closed next.
        awaitingSensors.TryRemove(specSensorData.comPort, out var deletedSens);
        ClosePort(specSensorData.serialPort);
        // The port is released from the controller after 500 ms, and only after that are sensors
        // disconnected.
        await SensorsController.ManagedInstance.TryRemovePortAfterDelay(specSensorData.comPort, 500);
        // A multi-channel device shares one port across several sensor types, so each type is
        // checked against that port.
        if (SensorsController.TypedInstance.CurrentSensor.SensorData.IsMulti)
        {
            foreach (var multiSensorType in SensorsController.TypedInstance.CurrentSensor.SensorData.sensorTypes)
            {
                DisconnectSensorIfCurrent(multiSensorType, specSensorData.comPort);
            }
        }
        else
        {
            DisconnectSensorIfCurrent(SensorsController.TypedInstance.ActualSensorType, specSensorData.comPort);
        }
    }

    /// <summary>
    /// Disconnects the sensor of the given type only when it uses the given port, so a sensor of
    /// the same type on another port stays.
    /// </summary>
    private void DisconnectSensorIfCurrent(SensorType type, string comPortToCheck) 
    {
        var type_sensor = SensorsController.Instance.TryGetSensorOfType(type);
        if (type_sensor.Item1 && type_sensor.Item2.SensorData.GetSpecificData<NauraSensorData>().comPort == comPortToCheck)
        {
            DisconnectSensor(type_sensor.Item2.ID);
        }
    }

    /// <summary>
    /// Promotes the first waiting device that lists this type. It leaves awaitingSensors and goes
    /// through FoundNewConnectedSensor again with its open port and saved identify fields, so it is
    /// queued for start.
    /// </summary>
    private bool TryRetrieveAwaitingSensor(SensorType type)
    {
        var awaitingSensor = awaitingSensors.FirstOrDefault(pair => pair.Value.types.Contains(type));
        // When nothing matches, FirstOrDefault yields a default pair whose key is null.
        if (!string.IsNullOrEmpty(awaitingSensor.Key))
        {
            awaitingSensors.TryRemove(awaitingSensor.Key, out var deletedSens);
            FoundNewConnectedSensor(deletedSens.comPort, deletedSens.splitAnswer, deletedSens.serialPort);
            return true;
        }
        return false;
    }

    /// <summary>
    /// A multi-channel device needs its channel activated first; an error answer there disconnects
    /// instead of starting.
    /// </summary>
    public virtual void StartReading() 
    {
        if (SensorsController.TypedInstance.CurrentSensor.SensorData.IsMulti)
        {
            SensorsController.ManagedInstance.SendWithToken(
                new SensorRequest(() => ACTIVATERespond(SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>()), (string answer) =>
                {
                    if (!SensorsController.ERRORS.Contains(answer))
                        SendStartReadingNauraSensor();
                    else
                        DisconnectReadingSensor();
                }, SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.ActivateSensor, cancellationToken: cancellationToken)
            );
        }
        else
        {
            SendStartReadingNauraSensor();
        }

    }

    /// <summary>
    /// Sends START, then either begins the value loop or, on an error answer or an empty sensor
    /// name, disconnects.
    /// </summary>
    private void SendStartReadingNauraSensor()
    {
        SensorsController.ManagedInstance.SendWithToken(
            new SensorRequest(() => STARTRespond(SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>()), (string answer) =>
            {
                Debug.Log("STARTRespond answer got");
                string sensorName = SensorsController.TypedInstance.CurrentSensor.SensorData.sensorName;
                if (!SensorsController.ERRORS.Contains(answer) && !string.IsNullOrEmpty(sensorName))
                {
                    Debug.Log("Читаем. Name: " + sensorName);
                    GetCurrentValue();
                }
                else
                {
                    Debug.Log("Не удалось начать чтение датчика. Name " + SensorsController.TypedInstance.CurrentSensor.SensorData.sensorName);
                    DisconnectReadingSensor();
                }
            }, SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.StartReading, cancellationToken: cancellationToken)
        );
    }

    /// <summary>
    /// Self-repeating read loop: each completed request parses its answer and at once issues the
    /// next request. The loop ends only on an error answer, which disconnects, or when the
    /// controller stops completing requests.
    /// </summary>
    public virtual void GetCurrentValue() 
    {
        SensorsController.ManagedInstance.SendWithToken(
            new SensorRequest(CurrentValueRespond, (string answer) =>
            {
                if (SensorsController.ERRORS.Contains(answer))
                {
                    DisconnectReadingSensor();
                    return;
                }
                List<float> values = ParseValues(answer);

                // An answer with no number that parses keeps the previous values, and the loop
                // still continues.
                if (values.Count > 0)
                {
                    var currentSensor = SensorsController.TypedInstance.CurrentSensor;
                    currentSensor.SetNewValues(values, currentSensor.ActiveHardwarePort);
                }
                GetCurrentValue();
            }, SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.GetCurrentValue, cancellationToken: cancellationToken)
        );
    }

    /// <summary>
    /// Turns a hex-encoded answer into floats. With fewer than three tokens, all are parsed;
    /// otherwise the first and last are skipped as framing. Example: "x 1.5 2.0 y" gives 1.5 and
    /// 2.0, while "1.5 2.0" gives both.
    /// </summary>
    protected List<float> ParseValues(string data) 
    {
        data = StringBuilderReplace(new StringBuilder(data, data.Length));
        // Split() with no arguments splits on whitespace and keeps empty tokens, which
        // ParseRawValue then rejects.
        List<string> splittedData = new List<string>(data.Trim().Split());
        List<float> cleanValues = new List<float>();
        if (splittedData.Count < 3)
        {
            foreach (var rawValue in splittedData)
            {
                ParseRawValue(ref cleanValues, rawValue);
            }
        }
        else
        {
            for (int i = 1; i < splittedData.Count - 1; i++)
            {
                ParseRawValue(ref cleanValues, splittedData[i]);
            }
        }

        return cleanValues;
    }

    /// <summary>
    /// Invariant culture makes "." the decimal separator every time; tokens that fail to parse are
    /// dropped without notice.
    /// </summary>
    protected void ParseRawValue(ref List<float> cleanValues, string rawValue)
    {
        if (float.TryParse(rawValue, NumberStyles.Number, CultureInfo.InvariantCulture, out float result))
        {
            cleanValues.Add(result);
        }
    }

    /// <summary>
    /// Stops everything for one sensor. It clears pending start actions, closes every other known
    /// port in the background, sends TERMINATE on this sensor's port, then disconnects its sensors
    /// and clears the controller.
    /// </summary>
    public virtual void StopReading(ISensor sensor)
    {
        SensorsController.ManagedInstance.ClearStartReadingQueue();
        var nauraSensor = sensor.SensorData.GetSpecificData<NauraSensorData>();
        // Keeps this sensor's port open so the terminate command can still be written to it.
        ClosePortsOnStopReading(nauraSensor.comPort);

        // A fresh token source is passed, so this request does not carry the shared token, which
        // may already be cancelled.
        SensorsController.ManagedInstance.SendWithToken(
            new SensorRequest(() => TERMINATERespond(nauraSensor),
            (string answer) => { },
            SensorsController.TypedInstance.ActualSensorType, SensorRequest.RequestType.Terminate,
            cancellationToken: new CancellationTokenSource())
        );
        // Runs right after the request is queued, not after it completes.
        TrySetDisconnectedOnCOM(nauraSensor.comPort);
        
        SensorsController.ManagedInstance.ExecuteOnStopReading();
        SensorsController.ManagedInstance.ClearSensors();
    }

    /// <summary>
    /// Closes the ports of registered sensors, waiting devices and queued discoveries, except
    /// comPortToKeep, then removes them from the controller in parallel. It is async void, so
    /// callers do not wait for it.
    /// </summary>
    async void ClosePortsOnStopReading(string comPortToKeep = "")
    {
        List<string> comPortsToRemove = new List<string>();

        foreach (var sensorData in SensorsController.ManagedInstance.Sensors.Values.Select(sensor => sensor.SensorData.GetSpecificData<NauraSensorData>()).Where((NauraSensorData specData) => specData != null))
        {
            if (sensorData.comPort != comPortToKeep)
            {
                // A sensor's port is listed for removal only when a port object existed; waiting
                // and queued ports are listed every time.
                if (ClosePort(sensorData.serialPort))
                {
                    comPortsToRemove.Add(sensorData.comPort);
                }
            }
        }

        foreach (var awaiter in awaitingSensors)
        {
            if (awaitingSensors[awaiter.Key].comPort != comPortToKeep)
            {
                ClosePort(awaitingSensors[awaiter.Key].serialPort);
                comPortsToRemove.Add(awaitingSensors[awaiter.Key].comPort);
            }
        }

        // Queued discoveries are closed whatever comPortToKeep is.
        foreach (var foundToStart in foundSensorsToStartReading)
        {
            ClosePort(foundToStart.Value);
            comPortsToRemove.Add(foundToStart.Key);
        }

        // awaitingSensors is cleared only after all removals finish, and only when at least one
        // port was listed.
        if (comPortsToRemove.Count > 0)
        {
            var taskList = new List<Task>();
            foreach (var comPort in comPortsToRemove)
            {
                taskList.Add(SensorsController.ManagedInstance.TryRemovePortAfterDelay(comPort, 500));
            }
            await Task.WhenAll(taskList);
            awaitingSensors.Clear();
        }
    }

    /// <summary>
    /// Disconnects every registered sensor on the given port; for a multi-channel device that means
    /// all its channels.
    /// </summary>
    private void TrySetDisconnectedOnCOM(string comPort)
    {
        foreach (var sensor in SensorsController.ManagedInstance.Sensors)
        {
            var nSensor = sensor.Value.SensorData.GetSpecificData<NauraSensorData>();
            if (nSensor.comPort.Equals(comPort))
            {
                SensorsController.ManagedInstance.DisconnectSensor(sensor.Value.ID, true);
            }
        }
    }

    /// <summary>
    /// Each channel of a multi-channel device is its own sensor here, so there is no port to switch.
    /// </summary>
    public virtual void SwitchHardwarePort(string sensorID, SensorType sensorType)
    {
    }

    /// <summary>
    /// Cancels the shared token; the shown code never replaces it.
    /// </summary>
    public virtual void StopGetConnected()
    {
        cancellationToken?.Cancel();
        Debug.Log("cancellationToken.Cancel()");
    }

    /// <summary>
    /// An empty keep-port closes the port of every entry whose port name is not empty.
    /// </summary>
    public virtual void FinishState()
    {
        ClosePortsOnStopReading("");
        SensorsController.ManagedInstance.ClearStartReadingQueue();
        SensorsController.ManagedInstance.ClearSensors();
    }

    /// <summary>
    /// Finds a registered sensor whose port matches by digits alone, ignoring prefixes. With the
    /// default prefix, "COM3" reduces to "3" and matches a saved "COM3" but not "COM13".
    /// </summary>
    NauraSensorData GetSavedSerialPort(string port)
    {
        var portName = PlatformPortPrefix + port;
        return SensorsController.ManagedInstance.Sensors.Values.Where(value => value.SensorData.specificData != null).Select(sensor => sensor.SensorData.GetSpecificData<NauraSensorData>()).FirstOrDefault(data => string.Join("", data.comPort.ToCharArray().Where(char.IsDigit)).Equals(string.Join("", portName.ToCharArray().Where(char.IsDigit))));
    }

    /// <summary>
    /// Reuses the SerialPort of a sensor already registered on the same port and resets it to the
    /// command baud, because STARTRespond moves ports to the reading baud.
    /// </summary>
    protected virtual SerialPort CreatePort(string port)
    {
        SerialPort newSerialPort;

        var savedSensorData = GetSavedSerialPort(port);

        if (savedSensorData != null)
        {
            newSerialPort = savedSensorData.serialPort;
            newSerialPort.BaudRate = commandModeBaud;
        }
        else
        {
            // Create a new SerialPort object with default settings.
            var portName = PlatformPortPrefix + port;
            newSerialPort = CreateNewSerialPort(portName);
        }
        return newSerialPort;
    }

    /// <summary>
    /// Builds a port that is not yet open, at the command baud: 8 data bits, no parity, one stop
    /// bit, no handshake, RTS raised, and 500 ms read and write timeouts.
    /// </summary>
    protected SerialPort CreateNewSerialPort(string portName)
    {
        var port = new SerialPort(portName, commandModeBaud)
        {
            Parity = Parity.None,
            StopBits = StopBits.One,
            DataBits = 8,
            Handshake = Handshake.None,
            RtsEnable = true,
            WriteTimeout = WRITE_TIME_OUT,
            ReadTimeout = READ_TIME_OUT,
            ReadBufferSize = 33178

        };
        return port;
    }

    /// <summary>
    /// Returns true whenever a port object was given, whether it was open or not.
    /// </summary>
    protected bool ClosePort(SerialPort serialPort)
    {
        if (serialPort != null)
        {
            serialPort.Close();
            serialPort.Dispose();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Waits 300 ms so the device's output builds up, then drains the buffer. ConfigureAwait(false)
    /// lets the read continue off the Unity main thread.
    /// </summary>
    protected virtual async Task<string> ReadCurrentValue(SerialPort serialPort)
    {
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        return ReadCurrentValueAfterDelay(serialPort);
    }

    /// <summary>
    /// Reads exactly what is buffered at this moment, which may be nothing, and hex-encodes it.
    /// </summary>
    protected string ReadCurrentValueAfterDelay(SerialPort serialPort)
    {
        int bytes = serialPort.BytesToRead;
        byte[] starting = new byte[bytes];
        serialPort.Read(starting, 0, bytes);
        return ConvertCurrentValueAnswer(starting);
    }

    /// <summary>
    /// Skips ports the controller is already probing or reading.
    /// </summary>
    protected virtual string[] GetNotReadingPorts(string[] portsToFilter)
    {
        return portsToFilter.Where(prt => !SensorsController.ManagedInstance.HasKeyInReadingProcess(prt)).ToArray();
    }

    /// <summary>
    /// One discovery pass: it purges sensors on vanished ports, then marks each idle port as
    /// reading and probes it on a background task without awaiting it. If the controller refuses a
    /// port, the pass ends early and the ports after it wait for the next pass. The closing 300 ms
    /// pause sets the poll's pace.
    /// </summary>
    public virtual async Task<string> GetConnectedRespond()
    {
        var ports = SerialPort.GetPortNames();
        await CheckDisconnectedSensors(ports);
        foreach (var port in GetNotReadingPorts(ports))
        {
            var copyPort = port;
            if (!SensorsController.ManagedInstance.AddNewReading(copyPort))
            {
                Debug.LogError("SensorState: AddNewReading FAILED!");
                return "SensorState: AddNewReading FAILED!";
            }
            // Not awaited; GetSerialPortRespond handles its own failures.
            SafeTaskRunner.Run(() => GetSerialPortRespond(copyPort));
        }
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token);
        return "Go to next GetConnected";
    }

    /// <summary>
    /// Handles ports the controller reports as gone. It closes and drops waiting devices on them
    /// and removes those ports at once; after all removals finish, it disconnects sensors still
    /// bound to those ports, which may promote waiting devices of the same type.
    /// </summary>
    protected virtual async Task CheckDisconnectedSensors(string[] ports) 
    {
        var disconnectedDevices = SensorsController.ManagedInstance.GetDisconnectedPorts(ports);
        List<Task> taskList = new List<Task>();
        foreach (var port in disconnectedDevices)
        {
            if (awaitingSensors.ContainsKey(port.Key) && awaitingSensors.TryRemove(port.Key, out var delAwait))
                ClosePort(delAwait.serialPort);
            taskList.Add(SensorsController.ManagedInstance.TryRemovePortAfterDelay(port.Key, 0));
        }
        await Task.WhenAll(taskList);
        foreach (var port in disconnectedDevices)
        {
            var sensors = SensorsController.ManagedInstance.Sensors.Values.Select(sens => new {sens, data = sens.SensorData.GetSpecificData<NauraSensorData>()}).Where(a => a.data.comPort == port.Key).Select(a => a.sens);
            foreach (var sens in sensors)
            {
                DisconnectSensor(sens.ID);
            }
        }
    }

    /// <summary>
    /// After a disconnect succeeds, a waiting device of the freed type takes its place.
    /// </summary>
    void DisconnectSensor(string sensorID) 
    {
        var succeed_type = SensorsController.ManagedInstance.DisconnectSensor(sensorID, true);
        if (succeed_type.Item1)
            TryRetrieveAwaitingSensor(succeed_type.Item2.Type);
    }

    /// <summary>
    /// Probes one port: open, wait, send identify, wait, read, and accept only a reply that parses
    /// into six fields. Any failure closes the port, falling back to the registered sensor's port
    /// when creating it failed, and schedules the port's removal after 500 ms without awaiting it.
    /// </summary>
    private async void GetSerialPortRespond(string port)
    {
        SerialPort serialPort = null;
        try
        {
            serialPort = CreatePort(port);
            if (!serialPort.IsOpen)
            {
                serialPort.Open();
            }
            await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
            serialPort.Write(IDComm, 0, 2);
            await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
            string answer = IDRespond(serialPort);
            var splitAnswer = sensorAssignment.IDRespondParse(answer);
            if (splitAnswer.Length != ID_RESPOND_ANSWER_WORD_COUNT)
            {
                ClosePort(serialPort);
                SensorsController.ManagedInstance.TryRemovePortAfterDelay(port, 500);
                return;
            }
            FoundNewConnectedSensor(port, splitAnswer, serialPort);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Calling port {port} error: {e.Message}");
            SerialPort portToClose = serialPort;
            if (portToClose == null)
                portToClose = GetSavedSerialPort(port)?.serialPort;
            ClosePort(portToClose);
            SensorsController.ManagedInstance.TryRemovePortAfterDelay(port, 500);
        }
    }

    /// <summary>
    /// Runs from the controller's start queue. Settings are uploaded and reading started only when
    /// a sensor of the currently selected type was added.
    /// </summary>
    protected virtual void StartReadingSensor(string port, string[] splitAnswer, SerialPort serialPort)
    {
        foundSensorsToStartReading.TryRemove(port, out var val);
        if (FunctionForAddingSensors(port, splitAnswer, serialPort))
        {
            SettingsController.Instance.UploadSensor(SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().id, SensorsController.TypedInstance.CurrentSensor.SensorData.sensorName);
            StartReading();
        }
    }

    /// <summary>
    /// Records the device's four-character type code as the port's name, which
    /// FunctionForAddingSensors reads back later. It then queues the start action, unless discovery
    /// has been cancelled; in that case the port is closed and released.
    /// </summary>
    protected void FoundNewConnectedSensor(string port, string[] splitAnswer, SerialPort serialPort)
    {
        Debug.LogError($" FoundNewConnectedSensor {port}");
        // find out portName (M2704 ...)
        var deviceTypeCode = NormalizeTypeName(splitAnswer[0]);
        SensorsController.ManagedInstance.SetReadingPortName(port, deviceTypeCode);
        if (!cancellationToken.IsCancellationRequested)
        {
            SensorsController.ManagedInstance.AddNewStartReadingAction(() => StartReadingSensor(port, splitAnswer, serialPort));
            foundSensorsToStartReading.TryAdd(port, serialPort);
        }
        else
        {
            ClosePort(serialPort);
            SensorsController.ManagedInstance.TryRemovePortAfterDelay(port, 500);
        }
    }

    /// <summary>
    /// Reads only what has arrived since the identify command, so a device slower than the 300 ms
    /// wait gives a short or empty reply.
    /// </summary>
    string IDRespond(SerialPort serialPort)
    {
        byte[] bytes = new byte[serialPort.BytesToRead];
        serialPort.Read(bytes, 0, bytes.Length);
        return IDRespondToString(bytes);
    }

    /// <summary>
    /// Any value outside 0 to 3 returns null.
    /// </summary>
    protected byte[] SelectActivateCommand(int port)
    {
        if (port == 0)
        {
            return ACTIVATE0Comm;
        }
        else if (port == 1)
        {
            return ACTIVATE1Comm;
        }
        else if (port == 2)
        {
            return ACTIVATE2Comm;
        }
        else if (port == 3)
        {
            return ACTIVATE3Comm;
        }
        return null;
    }

    /// <summary>
    /// Writes the activate command for the sensor's channel after 300 ms. A closed port gives
    /// "error", which makes StartReading disconnect.
    /// </summary>
    protected virtual async Task<string> ACTIVATERespond(NauraSensorData data)
    {
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        var dataToWrite = SelectActivateCommand(data.hardwarePort);
        if (data.serialPort.IsOpen)
        {
            data.serialPort.Write(dataToWrite, 0, dataToWrite.Length);
        }
        else
        {
            return "error";
        }

        return "Activate sensor";
    }

    /// <summary>
    /// Waits 500 ms, applies the model-specific handling, sends START, waits 300 ms and then
    /// switches the port to the sensor's reading baud. Later reads use that speed, while identify
    /// used commandModeBaud.
    /// </summary>
    protected virtual async Task<string> STARTRespond(NauraSensorData data)
    {
        await Task.Delay(DELAY_SENSOR_TIME_2, cancellationToken.Token).ConfigureAwait(false);
        if (data.serialPort.IsOpen)
        {
            await CheckForSensorM501(data);
            data.serialPort.Write(STARTComm, 0, STARTComm.Length);
        }
        else
        {
            return "error";
        }
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        data.serialPort.BaudRate = data.readingBaudRate;
        return "Start reading";
    }

    /// <summary>
    /// For the listed model, old firmware dated before 2020 gets an extra 3000 ms wait before
    /// START, and new firmware dated 2020 or later first has a parameter queried. The year is the
    /// third dot-separated part of fwDate; if that part is not a number, nothing extra happens.
    /// </summary>
    protected async Task<bool> CheckForSensorM501(NauraSensorData data)
    {
        if (data.model == BUGGED_SOUND_SENSOR)
        {
            if (data.fwVersion == OLD_BUGGED_FIRMWARE)
            {
                if (int.TryParse(data.fwDate.Split('.')[2], out int year))
                {
                    if (year < 2020)
                    {
                        Debug.Log("applying extended delay due to fw ver.");
                        await Task.Delay(3000, cancellationToken.Token).ConfigureAwait(false);
                    }
                }
            }
            else if (data.fwVersion == NEW_BUGGED_FIRMWARE)
            {
                if (int.TryParse(data.fwDate.Split('.')[2], out int year))
                {
                    if (year >= 2020)
                    {
                        Debug.Log("requesting parameters");
                        return await TryGetDirectionForM501(data);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Queries the parameter, then waits another 50 ms before START is written.
    /// </summary>
    private async Task<bool> TryGetDirectionForM501(NauraSensorData data)
    {
        bool success = await TryGetParameter(data, GetDirectionComm, "Direction");
        await Task.Delay(GET_PARAMS_DELAY, cancellationToken.Token).ConfigureAwait(false);
        return success;
    }

    /// <summary>
    /// Writes the command between two 50 ms pauses and logs the drained reply; in this code the
    /// result is always true.
    /// </summary>
    protected virtual async Task<bool> TryGetParameter(NauraSensorData data, byte[] command, string message)
    {
        await Task.Delay(GET_PARAMS_DELAY, cancellationToken.Token).ConfigureAwait(false);
        data.serialPort.Write(command, 0, command.Length);
        await Task.Delay(GET_PARAMS_DELAY, cancellationToken.Token).ConfigureAwait(false);
        string answer = ReadCurrentValueAfterDelay(data.serialPort);
        Debug.Log($"{message}: {answer}");
        return true;
    }

    /// <summary>
    /// Reads from the port of whichever sensor is current when the request runs.
    /// </summary>
    protected virtual async Task<string> CurrentValueRespond()
    {
        return await ReadCurrentValue(SensorsController.TypedInstance.CurrentSensor.SensorData.GetSpecificData<NauraSensorData>().serialPort);
    }

    /// <summary>
    /// Writes TERMINATE only if the port is open, but closes the port and schedules its release
    /// after 500 ms either way; the answer is always "Terminated".
    /// </summary>
    protected virtual async Task<string> TERMINATERespond(NauraSensorData nauraSensor)
    {
        if (nauraSensor.serialPort == null)
        {
            Debug.Log("Terminate not send. Serial port null");
            return "Terminated";
        }

        if (nauraSensor.serialPort.IsOpen)
        {
            nauraSensor.serialPort.Write(TERMINATEComm, 0, TERMINATEComm.Length);
        }

        ClosePort(nauraSensor.serialPort);
        SensorsController.ManagedInstance.TryRemovePortAfterDelay(nauraSensor.comPort, 500);
        return "Terminated";
    }

    //Adding new sensor to SensorsController from NauraWinSensorState
    private bool FunctionForAddingSensors(string port, string[] splitString, SerialPort serialPort)
    {
        // Identify fields by index: 0 model, 1 firmware version, 2 firmware date, 3 channels, 4
        // id, and 5 a number read with Convert.ToInt32, which throws on text that is not numeric.
        var reconnectedSensors = new List<ISensor>();
        // An empty name means the port was released after FoundNewConnectedSensor recorded it.
        string sensorName = SensorsController.ManagedInstance.GetReadingPortName(port);
        if (string.IsNullOrEmpty(sensorName))
        {
            Debug.LogError($"The port {port} was already removed");
            return false;
        }
        // A multi-channel device gives up to four sensors on one port, one per listed type.
        if (sensorName == MULTISENSOR_TYPE_CODE)
        {
            var multiTypes = new List<SensorType>() { SensorType.Temperature, SensorType.Sound, SensorType.Electricity, SensorType.Light };
            foreach (var type in multiTypes)
            {
                var success_sensor = TryInitMultiSensor(type, sensorName, multiTypes, port, serialPort, splitString);
                if (success_sensor.Item1)
                {
                    reconnectedSensors.Add(success_sensor.Item2);
                }
            }
        }
        else// Sensor is mono
        {
            var sensorType = SensorData.GetSensorType(sensorName);
            // Only one sensor per type may be registered. A second device of the same type waits
            // with its open port until DisconnectSensor frees that type.
            if (!SensorsController.Instance.TryGetSensorOfType(sensorType).Item1)// No sensor with such type
            {
                Debug.LogError($"Version of firmware: {splitString[1]} Data of firmware creation: {splitString[2]} id of sensor: {splitString[4]} model: {splitString[0]} channels:{splitString[3]}");
                var sensor = CreateNauraSensor(sensorType);
                sensor.InitializeSensor<NauraSensorData>(sensorName, new List<SensorType> { sensorType },
                new NauraSensorData(0, port, splitString[4], serialPort, Convert.ToInt32(splitString[5]), splitString[1], splitString[2], splitString[0]));                
                SensorsController.ManagedInstance.SetConnectedSensor(sensor, false);
                reconnectedSensors.Add(sensor);
            }
            else
            {
                awaitingSensors.TryAdd(port, new ExtendedDrasavoSensorData(0, port, splitString[4], serialPort, splitString, new List<SensorType> { sensorType }, Convert.ToInt32(splitString[5])));
                return false;
            }
        }

        SensorsController.ManagedInstance.SetConnectedSensors(reconnectedSensors);
        // True only if a sensor of the currently selected type was added; this decides whether
        // StartReadingSensor starts reading.
        return reconnectedSensors.Any(s => s.Type == SensorsController.TypedInstance.ActualSensorType);
    }

    /// <summary>
    /// Channel numbers are temperature 0, sound 1, electricity 2 and light 3. A new sensor takes
    /// the device id, with the channel number appended unless its type is the selected one, so id
    /// "A7" becomes "A71" for a sound channel that is not selected. If the type is held by a sensor
    /// on another port, the whole device waits under its port; TryAdd keeps only the first entry
    /// per port.
    /// </summary>
    private (bool, ISensor) TryInitMultiSensor(SensorType type, string sensorName, List<SensorType> sensorTypes, string port, SerialPort serialPort,  string[] splitAnswer)
    {
        int hdPort = 0;
        switch (type)
        {
            case SensorType.Sound:
                hdPort = 1;
                break;
            case SensorType.Electricity: 
                hdPort = 2;
                break;
            case SensorType.Light: 
                hdPort = 3;
                break;
        }
        var succeed_sensor = SensorsController.Instance.TryGetSensorOfType(type);
        if (!succeed_sensor.Item1)
        {
            var sensor = CreateNauraSensor(type);
            var sensId = type == SensorsController.TypedInstance.ActualSensorType ? splitAnswer[4] : splitAnswer[4] + hdPort.ToString();
            sensor.InitializeSensor<NauraSensorData>(sensorName, sensorTypes, new NauraSensorData(hdPort, port, sensId, serialPort, Convert.ToInt32(splitAnswer[5]), splitAnswer[1], splitAnswer[2], splitAnswer[0]));
            return (true, sensor);
        }
        else
        {
            // A type held on the same port means this channel is already registered, so nothing is
            // added to the waiting list.
            if (succeed_sensor.Item2.SensorData.GetSpecificData<NauraSensorData>().comPort != port)
            {
                awaitingSensors.TryAdd(port, new ExtendedDrasavoSensorData(0, port, splitAnswer[4], serialPort, splitAnswer, sensorTypes, Convert.ToInt32(splitAnswer[5])));
                Debug.LogError($"Added multisensor to awaiting {type.ToString()}");
            }
        }
        return (false, null);
    }

    /// <summary>
    /// Keeps the last four characters, so "XYZ1234" gives "1234"; names of four characters or fewer
    /// pass through unchanged.
    /// </summary>
    private string NormalizeTypeName(string sensorName)
    {
        if (sensorName.Length > 4)
        {
            return sensorName.Substring(sensorName.Length - 4, 4);
        }
        return sensorName;
    }
}
