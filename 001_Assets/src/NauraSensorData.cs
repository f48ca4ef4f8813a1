/*
 * Plain holder for one device's connection details, handed to the state's respond methods and read
 * back by sensors through GetSpecificData.
 */
using System.IO.Ports;

public class NauraSensorData
{
    public string id;
    public int hardwarePort;
    public string comPort;
    public SerialPort serialPort;
    public int readingBaudRate;
    public string fwVersion;
    public string fwDate;
    public string model;

    public NauraSensorData(int hardwarePort, string port, string id, SerialPort serialPort, int readingBaudRate, string fwVersion, string fwDate, string model)
    {
        this.id = id;
        comPort = port;
        this.hardwarePort = hardwarePort;
        this.serialPort = serialPort;
        this.readingBaudRate = readingBaudRate;
        this.fwVersion = fwVersion;
        this.fwDate = fwDate;
        this.model = model;
    }

    public static NauraSensorData CreateDefault()
    {
        // hardwarePort -1, no serial port, baud 0 and empty strings. NauraSimulationState
        // disconnects sensors whose id is null or empty when the simulation exits.
        return new NauraSensorData(-1, "", "", null,0, "", "", "");
    }
}
