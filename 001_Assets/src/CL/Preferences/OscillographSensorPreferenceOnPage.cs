/*
 * Settings record for one oscillograph sensor on a page. It holds the sensor Id, a signal-type
 * flag for each of two channels, and the frequency, packet size and sync mode as strings. The
 * constructor fills every value, and all of them stay settable afterwards.
 */
namespace CL.Preferences
{
    public class OscillographSensorPreferenceOnPage
    {
        public string Id { get; set; }
        
        public bool SignalTypeChannelOne { get; set; }
        
        public bool SignalTypeChannelTwo { get; set; }
        
        public string FreqParam { get; set; }
        
        public string PacketSizeParam { get; set; }
        
        public string SyncModeParam { get; set; }

        public OscillographSensorPreferenceOnPage(string id, bool signalTypeChannelOne, bool signalTypeChannelTwo, string freqParam, string packetSizeParam, string syncModeParam)
        {
            Id = id;
            FreqParam = freqParam;
            PacketSizeParam = packetSizeParam;
            SyncModeParam = syncModeParam;
            SignalTypeChannelOne = signalTypeChannelOne;
            SignalTypeChannelTwo = signalTypeChannelTwo;
        }
    }
}
