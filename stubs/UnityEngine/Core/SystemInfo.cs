// Stand-in for the Unity engine: SystemInfo, read from this machine (/etc/machine-id, /proc, the runtime); no graphics device.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum NPOTSupport
    {
        None = 0,
        Restricted = 1,
        Full = 2
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        private static string ReadFirst(params string[] paths)
        {
            foreach (string p in paths)
            {
                try
                {
                    if (File.Exists(p)) return File.ReadAllText(p).Trim();
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            return null;
        }

        private static string CpuInfo(string key)
        {
            string text = ReadFirst("/proc/cpuinfo");
            string line = text?.Split('\n').FirstOrDefault(l => l.StartsWith(key, StringComparison.Ordinal));
            return line?.Substring(line.IndexOf(':') + 1).Trim();
        }

        // Stable for this machine: a hash of its machine id.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = ReadFirst("/etc/machine-id", "/var/lib/dbus/machine-id");
                if (string.IsNullOrEmpty(id)) return unsupportedIdentifier;
                using (var sha = SHA1.Create())
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(id)).Select(b => b.ToString("x2")));
            }
        }

        public static string deviceModel => ReadFirst("/sys/class/dmi/id/product_name") ?? "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();

        public static int processorFrequency =>
            double.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mhz) ? (int)mhz : 0;

        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        // No graphics device: the values of the engine's null renderer.
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static string graphicsDeviceVendor => "Unity Technologies";
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static bool graphicsMultiThreaded => false;
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 16384;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        OpenGLES3 = 11,
        Metal = 16,
        OpenGLCore = 17,
        Direct3D12 = 18,
        Vulkan = 21
    }
}
