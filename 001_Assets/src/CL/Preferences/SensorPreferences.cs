/*
 * Two small settings holders. SensorPreferences names a sensor by code and channel.
 * SensorTablePreference keeps a table frequency of 500 unless one is given, marks it for
 * Newtonsoft.Json serialization, and its copy constructor takes the frequency from another
 * instance.
 */
namespace CL.Preferences
{
    public class SensorPreferences
    {
        public string SensorCode { get; set; }
        public int Channel { get; set; }

        public SensorPreferences() { }

        public SensorPreferences(string sensorCode, int channel)
        {
            SensorCode = sensorCode;
            Channel = channel;
        }

        public SensorPreferences(SensorPreferences preference)
        {
            SensorCode = preference.SensorCode;
        }
    }

    public class SensorTablePreference
    {
        [Newtonsoft.Json.JsonProperty]
        public int Frequency { get; set; } = 500;

        public SensorTablePreference() { }

        public SensorTablePreference(int frequency)
        {
            Frequency = frequency;
        }

        public SensorTablePreference(SensorTablePreference preference)
        {
            Frequency = preference.Frequency;
        }
    }
    
    
    

}
