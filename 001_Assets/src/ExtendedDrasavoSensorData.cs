using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;



public class ExtendedDrasavoSensorData : NauraSensorData
{
    public List<SensorType> types;
    public string[] splitAnswer;

    /// <summary>
    /// The answer array must hold at least three fields: model, firmware version, then firmware date.
    /// </summary>
    public ExtendedDrasavoSensorData(int hardwarePort, string port, string id, System.IO.Ports.SerialPort serialPort, string[] answer, List<SensorType> types, int readingBaudRate) : 
        base(hardwarePort, port, id, serialPort, readingBaudRate, fwVersion: answer[1], fwDate: answer[2], model: answer[0])
    {
        splitAnswer = answer;
        this.types = types;
    }
}
