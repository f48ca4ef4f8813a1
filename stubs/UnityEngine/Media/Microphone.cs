// Stand-in for the Unity engine: Microphone. This machine has no microphone: no devices, Start logs an
// error and returns no clip.
namespace UnityEngine
{
    public static class Microphone
    {
        public static string[] devices => new string[0];

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            Debug.LogError("Microphone.Start: no microphone device" + (string.IsNullOrEmpty(deviceName) ? "" : " named '" + deviceName + "'") + ".");
            return null;
        }

        public static void End(string deviceName) { }

        public static bool IsRecording(string deviceName) => false;

        public static int GetPosition(string deviceName) => 0;

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }
    }
}
