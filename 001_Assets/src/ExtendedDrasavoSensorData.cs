using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;

using PortsReader;


public class ExtendedDrasavoSensorData : DrasavoSensorData
{
    public List<SensorType> types;
    public string[] splitAnswer;

    /// <summary>
    /// The answer array must hold at least three fields: sensor name, question, then vendor.
    /// </summary>
    public ExtendedDrasavoSensorData(int hardwarePort, string port, string id, System.IO.Ports.SerialPort serialPort, string[] answer, List<SensorType> types, int readingBaudRate) : 
        base(hardwarePort, port, id, serialPort, readingBaudRate, question: answer[1], vendor: answer[2], sensorName: answer[0])
    {
        splitAnswer = answer;
        this.types = types;
    }
}
