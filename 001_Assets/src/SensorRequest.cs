/*
 * Bundles one sensor operation: an async request delegate, a callback for its result, a
 * cancellation source and the stored response. Equality looks only at the sensor type and the
 * request type, so two requests with different delegates or callbacks count as equal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

public struct SensorRequest
{
    public string response;
    public Func<Task<string>> request;
    public Action<string> callback;
    public SensorType sensorType;
    public RequestType requestType;

    public CancellationTokenSource cancellationToken;
    
    public SensorRequest(Func<Task<string>> request, Action<string> callback, SensorType sensorType, RequestType requestType, CancellationTokenSource cancellationToken)
    {
        this.request = request;
        this.sensorType = sensorType;
        this.requestType = requestType;
        this.callback = callback;
        this.cancellationToken = cancellationToken;
        // The response starts empty.
        this.response = string.Empty;
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        if (obj is SensorRequest == false)
            return false;

        var other = (SensorRequest) obj;
        return sensorType == other.sensorType && requestType == other.requestType;
    }

    public override int GetHashCode()
    {
        // Equal requests give equal hashes because the hash uses only the two compared fields. Any
        // request with GetConnected (value 0), or with a sensor type whose value is 0, hashes to
        // 0.
        return (int) sensorType * (int) requestType;
    }

    public enum RequestType
    {
        GetConnected,
        StartReading,
        ActivateSensor,
        GetCurrentValue,
        Terminate,
        SetParams
    }
}
