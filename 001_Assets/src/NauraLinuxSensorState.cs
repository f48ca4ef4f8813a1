/*
 * Adapts the desktop serial state to Linux: ports are used with no prefix, names containing ttyS
 * and ports already being read are filtered out, and a current-value read takes whatever bytes the
 * port has buffered.
 */
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using static SensorsController;

public class NauraLinuxSensorState<T> : NauraWinSensorState<T>
    where T : ISensorAssignment, new()
{
    private const string UNNEEDED_DEVICE_PREFIX = "ttyS";
    protected override string PlatformPortPrefix => "";


    protected override string[] GetNotReadingPorts(string[] portsToFilter)
    {
        return portsToFilter.Where(port => !port.Contains(UNNEEDED_DEVICE_PREFIX) && !SensorsController.ManagedInstance.HasKeyInReadingProcess(port)).ToArray();
    }

    protected override async Task<string> ReadCurrentValue(SerialPort serialPort)
    {
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        var bytesAmount = serialPort.BytesToRead;

        // Returns an empty string at once when no bytes are waiting, instead of blocking on the
        // port.
        if (bytesAmount < 1)
            return "";

        var valueByteArr = new byte[bytesAmount];
        serialPort.Read(valueByteArr, 0, bytesAmount);

        return ConvertCurrentValueAnswer(valueByteArr);
    }
}
