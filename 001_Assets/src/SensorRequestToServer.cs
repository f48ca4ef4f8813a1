    /// <summary>
    /// Plain pair of id and type strings for a sensor.
    /// </summary>
    public class SensorRequestToServer
    {
        public string id;
        public string type;
    }
