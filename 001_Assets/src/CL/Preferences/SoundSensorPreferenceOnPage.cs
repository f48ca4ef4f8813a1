/*
 * Settings for one sound sensor on a page: an Id that matches the sensor, an oscilloscope mode
 * flag, and frequency and packet size as strings.
 */
using Newtonsoft.Json;

namespace CL.Preferences
{
    public class SoundSensorPreferenceOnPage
    {
        public string Id { get; set; }
        public bool IsOscilloscopeMode { get; set; }
        public string FreqParam { get; set; }
        public string PacketSizeParam { get; set; }

        public SoundSensorPreferenceOnPage(string id, bool isOscilloscopeMode, string freqParam, string packetSizeParam)
        {
            Id = id;
            IsOscilloscopeMode = isOscilloscopeMode;
            FreqParam = freqParam;
            PacketSizeParam = packetSizeParam;
        }
    }
}
