/*
 * Runs each connected sensor through its own chain of serial requests, so several sensors read in
 * parallel. A detected port becomes a sensor built from the fields of its handshake answer. A
 * multisensor is activated before the START command, and after START a value request is queued
 * again after every answer until an error answer ends the chain. Each sensor's chain owns a
 * CancellationTokenSource, stored in readingTokens under the sensor ID; stopping, port switching
 * and shutdown cancel or remove it. Disconnecting closes the port, waits for the controller to
 * drop that port, then removes the sensor from the shared Sensors map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class NauraWinParallelSensorState<T> : NauraWinSensorState<T>, IParallelSensorState where T : ISensorAssignment, new()
{
    /// <summary>
    /// One token source per reading sensor ID. It is added when START succeeds, removed by
    /// TryStopReadingThread and DisconnectSensor, and cancelled in bulk by StopGetConnected.
    /// </summary>
    private ConcurrentDictionary<string, CancellationTokenSource> readingTokens = new ConcurrentDictionary<string, CancellationTokenSource>();

    protected override async Task CheckDisconnectedSensors(string[] ports)
    {
        var disconnectedDevices = SensorsController.ManagedInstance.GetDisconnectedPorts(ports);
        var disconnectedPortTasks = new List<Task>();
        foreach (var device in disconnectedDevices)
        {
            // The port removals all start at once with zero delay and are awaited together, so no
            // sensor is dropped until every lost port has been removed.
            disconnectedPortTasks.Add(SensorsController.ManagedInstance.TryRemovePortAfterDelay(device.Key, 0));
        }

        await Task.WhenAll(disconnectedPortTasks);

        // Every sensor whose comPort matches a lost port is removed, however many records share
        // that port.
        foreach (var device in disconnectedDevices)
        {
            foreach (var sensor in SensorsController.ManagedInstance.Sensors.Values)
            {
                var naurasSensor = sensor.SensorData.GetSpecificData<NauraSensorData>();
                if (naurasSensor.comPort == device.Key)
                {
                    DisconnectSensor(naurasSensor.id);
                }
            }
        }
    }

    protected override SerialPort CreatePort(string port)
    {
        // The platform prefix is added here, so callers pass the bare port name.
        string newPort = PlatformPortPrefix + port;
        return CreateNewSerialPort(newPort);
    }

    protected override void StartReadingSensor(string port, string[] splitAnswer, SerialPort serialPort)
    {
        string sensorID;
        // The port leaves the pending map before the sensor is added, so ClosePortsOnStopReading
        // no longer treats it as a waiting device, even if adding fails.
        foundSensorsToStartReading.TryRemove(port, out _);
        if (FunctionForAddingSensors(port, splitAnswer, serialPort, out sensorID))
        {
            // The upload happens only after registration, because the sensor name is read back
            // from the controller by the returned ID.
            SettingsController.Instance.UploadSensor(sensorID, SensorsController.ManagedInstance.GetSensorData(sensorID).sensorName);
            StartReading(sensorID);
        }
    }

    bool FunctionForAddingSensors(string port, string[] splitString, SerialPort serialPort, out string sensorID)
    {
        string readPort = SensorsController.ManagedInstance.GetReadingPortName(port);
        // An empty reading name means the port was removed between detection and this call; no
        // sensor is created and the ID comes back empty.
        if (string.IsNullOrEmpty(readPort))
        {
            Debug.LogError("The port " + port + " was already removed");
            sensorID = "";
            return false;
        }

        bool isSuccesfuly = false;
        // Handshake fields by position are 0 model, 1 firmware version, 2 date, 4 serial and 5
        // reading baud rate. Fewer than six fields throws IndexOutOfRangeException, and a
        // non-numeric field 5 throws FormatException from Convert.ToInt32.
        string serial = splitString[4];
        SensorType type;
        string version = splitString[1];
        string date = splitString[2];
        string model = splitString[0];

        if (readPort == MULTISENSOR_TYPE_CODE)
        {
            // A multisensor starts on hardware port 0 as a Temperature sensor but is registered
            // with all four types, which are the ones SwitchHardwarePort can move it between.
            int hardwarePort = 0;
            type = SensorType.Temperature;
            // CreateSensor returns a factory, which is invoked at once.
            ISensor multisensor = CreateSensor(type)();
            multisensor.InitializeSensor(readPort, new List<SensorType>() { SensorType.Temperature, SensorType.Light, SensorType.Sound, SensorType.Electricity }, new NauraSensorData(hardwarePort, port, serial, serialPort, Convert.ToInt32(splitString[5]), version, date, model));
            isSuccesfuly = SensorsController.ManagedInstance.SetConnectedSensor(multisensor);
        }
        else
        {
            type = SensorData.GetSensorType(readPort);
            ISensor typedSensor = CreateSensor(type)();
            // A single-type sensor is always on hardware port 0 and lists only its own type.
            typedSensor.InitializeSensor(readPort, new List<SensorType>() { type }, new NauraSensorData(0, port, splitString[4], serialPort, Convert.ToInt32(splitString[5]), version, date, model));
            isSuccesfuly = SensorsController.ManagedInstance.SetConnectedSensor(typedSensor);
        }

        if (isSuccesfuly)
        {
            // The serial number becomes the sensor ID that every later lookup in this class uses.
            sensorID = serial;
            return true;
        }
        else
        {
            sensorID = "";
            return false;
        }

    }

    private void StartReading(string sensorID)
    {
        // A multisensor needs an ACTIVATE exchange first. START is sent from its callback only
        // when the answer is not in ERRORS; otherwise the sensor is torn down.
        if (SensorsController.ManagedInstance.GetSensorData(sensorID).IsMulti)
        {
            // ACTIVATERespond looks the sensor data up by ID when the request runs, not when it is
            // queued.
            SensorsController.ManagedInstance.SendWithToken(new SensorRequest(() => ACTIVATERespond(SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>()),
                                                                                     (answer) =>
                                                                                     {
                                                                                         if (!SensorsController.ERRORS.Contains(answer))
                                                                                         {
                                                                                             SendStartReadingNauraSensor(sensorID);
                                                                                         }
                                                                                         else
                                                                                         {

                                                                                             Debug.LogError("Disconnecting after error in start reading");
                                                                                             DisconnectReadingSensor(sensorID);
                                                                                         }

                                                                                     },
                                                                                     SensorsController.Instance.GetSensorType(sensorID),
                                                                                     SensorRequest.RequestType.ActivateSensor,
                                                                                     cancellationToken));
        }
        else
        {
            SendStartReadingNauraSensor(sensorID);
        }
    }
    async Task<string> StopReadingRespond(NauraSensorData nauraSensor)
    {
        // With no port, nothing is written, but the same "Terminated" answer is returned as when
        // the command is sent.
        if (nauraSensor.serialPort == null)
        {
            Debug.Log("Terminate not send. Serial port null");
            return "Terminated";
        }
        if (nauraSensor.serialPort.IsOpen)
        {
            nauraSensor.serialPort.Write(TERMINATEComm, 0, TERMINATEComm.Length);
        }

        // The answer arrives only after 500 ms, whether or not the command was written. The
        // SwitchHardwarePort callback that resets the baud rate therefore runs after this pause.
        await Task.Delay(500).ConfigureAwait(false);
        return "Terminated";
    }
    private void SendStartReadingNauraSensor(string sensorID)
    {
        SensorsController.ManagedInstance.SendWithToken(new SensorRequest(() => STARTRespond(SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>()),
                                                                        (answer) =>
                                                                        {
                                                                            Debug.Log("STARTRespond answer got");
                                                                            ISensor sensor;
                                                                            // The sensor must still be in Sensors, since it may
                                                                            // have been removed while START was pending.
                                                                            // Otherwise its port is closed and the sensor is
                                                                            // dropped.
                                                                            if (!SensorsController.ERRORS.Contains(answer) && SensorsController.ManagedInstance.Sensors.TryGetValue(sensorID, out sensor))
                                                                            {
                                                                                Debug.Log("Читаем. Name: " + sensor.SensorData.sensorName);
                                                                                CancellationTokenSource sensorCancellationTokenSource = new CancellationTokenSource();
                                                                                readingTokens.TryAdd(sensorID, sensorCancellationTokenSource);
                                                                                SensorData sensorData = SensorsController.ManagedInstance.GetSensorData(sensorID); // типизированный SensorData. Получим значения для случая, когда сенсор упадет и будет нужно обрабатывать данные
                                                                                int period = GetSensorPeriod(sensorData.sensorType);
                                                                                GetValue(sensorID, sensorData.GetSpecificData<NauraSensorData>().serialPort, sensorCancellationTokenSource, period);
                                                                            }
                                                                            else
                                                                            {
                                                                                Debug.Log("Не удалось начать чтение датчика. ID " + sensorID);
                                                                                DisconnectSensorInReadingProcess(sensorID);
                                                                            }

                                                                        },
                                                                        SensorsController.Instance.GetSensorType(sensorID),
                                                                        SensorRequest.RequestType.StartReading,
                                                                        cancellationToken));
    }

    /// <summary>
    /// Humidity is polled every 500 ms; every other type waits DELAY_SENSOR_TIME_1 between value
    /// requests.
    /// </summary>
    private int GetSensorPeriod(SensorType type)
    {
        if (type == SensorType.Humidity)
        {
            return 500;
        }
        else
        {
            return DELAY_SENSOR_TIME_1;
        }
    }

    /// <summary>
    /// There is no loop statement here. Each answer's callback queues the next GetValue with the
    /// same token source, and only an answer found in ERRORS returns without queuing another.
    /// </summary>
    private void GetValue(string sensorID, SerialPort serialPort, CancellationTokenSource cancellationTokenSource, int period)
    {
        SensorsController.ManagedInstance.SendWithToken(new SensorRequest(() => RequestValue(serialPort, period),
                                                                                   (answer) =>
                                                                                   {
                                                                                       if (SensorsController.ERRORS.Contains(answer))
                                                                                       {

                                                                                           DisconnectSensorInReadingProcess(sensorID);
                                                                                           return;
                                                                                       }

                                                                                       // An answer that parses to no values skips the
                                                                                       // update but still schedules the next read.
                                                                                       var parsedData = ParseValues(answer);

                                                                                       if (parsedData.Count > 0)
                                                                                       {
                                                                                           // The sensor is looked up on every answer rather
                                                                                           // than captured, so whichever sensor object is
                                                                                           // currently stored under the ID receives the values.
                                                                                           var sensor = SensorsController.Instance.GetSensor(sensorID);
                                                                                           sensor.SetNewValues(parsedData, sensor.ActiveHardwarePort);
                                                                                       }

                                                                                       GetValue(sensorID, serialPort, cancellationTokenSource, period);
                                                                                   },
                                                                                   SensorsController.Instance.GetSensorType(sensorID),
                                                                                   SensorRequest.RequestType.GetCurrentValue,
                                                                                   cancellationTokenSource));

    }



    private async Task<string> RequestValue(SerialPort serialPort, int period)
    {
        // The delay observes the state-wide cancellationToken, not the per-sensor source. When
        // that token is cancelled, Task.Delay throws TaskCanceledException and no read happens.
        await Task.Delay(period, cancellationToken.Token).ConfigureAwait(false);
        return ReadCurrentValueAfterDelay(serialPort);
    }
    /// <summary>
    /// Used when activation fails. Being async void, it lets its caller continue before the port
    /// removal finishes.
    /// </summary>
    private async void DisconnectReadingSensor(string sensorID)
    {
        if (!SensorsController.Instance.HasSensor(sensorID))
        {
            return;
        }
        var naurasSensor = SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>();
        // The port is closed before its removal is awaited, and the sensor is dropped only after
        // the 500 ms wait completes.
        ClosePort(naurasSensor.serialPort);
        await SensorsController.ManagedInstance.TryRemovePortAfterDelay(naurasSensor.comPort, 500);
        DisconnectSensor(sensorID);
    }

    private bool TryStopReadingThread(string sensorID)
    {
        CancellationTokenSource cancellationTokenSource;
        // Returns false when the sensor has no reading chain, which makes SwitchHardwarePort
        // return without doing anything.
        if (!readingTokens.TryGetValue(sensorID, out var token))
        {
            return false;
        }

        // Another thread may remove the entry between the lookup and this call. In that case
        // nothing is cancelled and false is returned.
        if (readingTokens.TryRemove(sensorID, out cancellationTokenSource))
        {
            cancellationTokenSource.Cancel();
            return true;
        }
        else
        {
            Debug.LogError("Trying to stop reading thread with no token: " + sensorID);
            return false;
        }
    }

    private async void DisconnectSensorInReadingProcess(string sensorID)
    {
        if (!SensorsController.Instance.HasSensor(sensorID))
        {
            return;
        }
        var specSensorData = SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>();
        ClosePort(specSensorData.serialPort);
        await SensorsController.ManagedInstance.TryRemovePortAfterDelay(specSensorData.comPort, 500);
        // After the 500 ms wait, the sensor is removed only if it still exists on the same COM
        // port. A sensor that reconnected on another port during the wait is kept.
        if (SensorsController.Instance.HasSensor(sensorID) && SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>().comPort == specSensorData.comPort)
        {
            DisconnectSensor(sensorID);
        }

    }

    private void DisconnectSensor(string sensorID)
    {
        ISensor removedSensor;
        bool fromSensors = SensorsController.ManagedInstance.Sensors.TryRemove(sensorID, out removedSensor);
        // The token source is dropped from the map without being cancelled.
        readingTokens.TryRemove(sensorID, out var tokenSource);
        if (fromSensors)
        {
            // Only a sensor actually removed here is passed to AddSensorToUpdate, so repeated
            // disconnects of one ID report it once.
            SensorsController.ManagedInstance.AddSensorToUpdate(removedSensor, false);
        }
    }



    public override void StopGetConnected()
    {
        base.StopGetConnected();
        // Cancels every reading chain but leaves the entries in readingTokens, so
        // TryStopReadingThread can still find them.
        foreach (var taskToken in readingTokens)
        {
            taskToken.Value.Cancel();
        }
    }

    public override void FinishState()
    {
        // Ports are closed first, then the start-reading queue is cleared.
        ClosePortsOnStopReading();

        SensorsController.ManagedInstance.ClearStartReadingQueue();
    }

    /// <summary>
    /// Contains no await, so all its work runs synchronously inside FinishState. Each
    /// TryRemovePortAfterDelay task is started and not awaited.
    /// </summary>
    async void ClosePortsOnStopReading()
    {
        var portsToWait = new List<string>();

        var naurasSensors = SensorsController.ManagedInstance.Sensors.Values.Select(sensor => sensor.SensorData.GetSpecificData<NauraSensorData>());
        foreach (var naurasSensor in naurasSensors)
        {
            ClosePort(naurasSensor.serialPort);
            portsToWait.Add(naurasSensor.comPort);
        }

        // Ports that were detected but not yet handed to StartReadingSensor are closed as well,
        // keyed by port name.
        foreach (var foundSensorToStartReading in foundSensorsToStartReading)
        {
            ClosePort(foundSensorToStartReading.Value);
            portsToWait.Add(foundSensorToStartReading.Key);
        }
        if (portsToWait.Count > 0)
        {
            foreach (var port in portsToWait)
            {
                SensorsController.ManagedInstance.TryRemovePortAfterDelay(port, 500);
            }
        }
    }

    public override void SwitchHardwarePort(string sensorID, SensorType sensorType)
    {
        // Only a sensor with an active reading chain can switch, and its chain is cancelled before
        // the terminate request is sent.
        if (!TryStopReadingThread(sensorID))
        {
            return;
        }

        // Maps the requested type to a multisensor channel: Sound 1, Electricity 2, Light 3, and
        // any other type, such as Temperature, stays 0. For example, SensorType.Light gives 3.
        int hardwarePort = 0;
        switch (sensorType)
        {
            case SensorType.Sound: hardwarePort = 1; break;
            case SensorType.Electricity: hardwarePort = 2; break;
            case SensorType.Light: hardwarePort = 3; break;
        }

        var data = SensorsController.ManagedInstance.GetSensorData(sensorID).GetSpecificData<NauraSensorData>();
        SensorsController.ManagedInstance.SendWithToken(new SensorRequest(() => StopReadingRespond(data),
                                                                            (answer) =>
                                                                            {
                                                                                // Leftover reading-mode bytes are discarded and the
                                                                                // port goes back to commandModeBaud before
                                                                                // StartReading runs ACTIVATE and START again.
                                                                                data.serialPort.DiscardInBuffer();
                                                                                data.serialPort.BaudRate = commandModeBaud;
                                                                                ISensor currentSensor = SensorsController.Instance.GetSensor(sensorID);
                                                                                // Listeners are told the old sensor left its
                                                                                // previous hardware port before the replacement is
                                                                                // stored under the same ID and announced on the new
                                                                                // port.
                                                                                SensorsController.ManagedInstance.InvokeSensorPortSwitched(currentSensor, data.hardwarePort, false);
                                                                                ISensor newSensor = CreateSensor(sensorType)();
                                                                                // The replacement keeps the COM port, ID, open
                                                                                // SerialPort, reading baud and firmware fields, and
                                                                                // lists all four types, so it can be switched again.
                                                                                newSensor.InitializeSensor(SensorsController.ManagedInstance.GetReadingPortName(data.comPort), new List<SensorType>() { SensorType.Temperature, SensorType.Light, SensorType.Sound, SensorType.Electricity },
                                                                                                            new NauraSensorData(hardwarePort, data.comPort, sensorID, data.serialPort, data.readingBaudRate, data.fwVersion, data.fwDate, data.model));
                                                                                SensorsController.ManagedInstance.Sensors[sensorID] = newSensor;
                                                                                SensorsController.ManagedInstance.InvokeSensorPortSwitched(newSensor, hardwarePort, true);
                                                                                StartReading(sensorID);
                                                                            },
                                                                                SensorsController.Instance.GetSensorType(sensorID),
                                                                                SensorRequest.RequestType.Terminate,
                                                                                cancellationToken));
    }
}
