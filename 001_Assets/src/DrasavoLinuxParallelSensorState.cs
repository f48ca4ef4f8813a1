/*
 * Linux variant of the parallel sensor state that uses no port name prefix. It skips ports whose
 * name contains the ttyS prefix or that the controller is already reading. A read waits a fixed
 * delay, then reads all pending bytes and converts them, and returns an empty string when no bytes
 * are waiting.
 */
using System.Linq;
using System.Threading.Tasks;

public class DrasavoLinuxParallelSensorState<T> : NauraWinParallelSensorState<T> where T : ISensorAssignment, new()
{
    private const string UNNEEDED_DEVICE_PREFIX = "ttyS";

    protected override string PlatformPortPrefix => "";

    protected override string[] GetNotReadingPorts(string[] portsToFilter)
    {
        return portsToFilter
            .Where(port => !port.Contains(UNNEEDED_DEVICE_PREFIX) && !SensorsController.ManagedInstance.HasKeyInReadingProcess(port)).ToArray();
    }

    protected override async Task<string> ReadCurrentValue(System.IO.Ports.SerialPort serialPort)
    {
        // Cancelling the token during the delay throws TaskCanceledException.
        // ConfigureAwait(false) lets the rest of the read run off Unity's main thread.
        await Task.Delay(DELAY_SENSOR_TIME_1, cancellationToken.Token).ConfigureAwait(false);
        var numReads = serialPort.BytesToRead;
        if (numReads < 1)
        {
            return "";
        }
        var readBytes = new byte[numReads];
        serialPort.Read(readBytes, 0, numReads);
        return ConvertCurrentValueAnswer(readBytes);
    }
}
