// Stand-in for the Unity engine: Application. Data folders are real folders under $UNITY_STUB_DATA (or
// /tmp/unity-stub); Quit and OpenURL are recorded (no process or browser is launched).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static readonly List<string> s_OpenedUrls = new List<string>();

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        static Application()
        {
            EngineLoop.Resetting += () =>
            {
                s_OpenedUrls.Clear();
                QuitRequested = false;
                ExitCode = 0;
                targetFrameRate = -1;
            };
        }

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("UNITY_STUB_DATA");
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "unity-stub") : root;
            }
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Root, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string persistentDataPath => Folder("persistent");
        public static string dataPath => Folder("data");
        public static string temporaryCachePath => Folder("cache");

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.0.0";
        public static string productName => "Taldania";
        public static string identifier => "com.taldania.lab";

        // What Quit and OpenURL were asked to do, for the host to read.
        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }
        public static IReadOnlyList<string> OpenedUrls => s_OpenedUrls;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            if (wantsToQuit != null)
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList())
                    if (!ask()) return;
            QuitRequested = true;
            ExitCode = exitCode;
            quitting?.Invoke();
            EngineLoop.Broadcast("OnApplicationQuit", null);
            EngineLoop.Stop();
        }

        public static void OpenURL(string url)
        {
            s_OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        // Sends OnApplicationPause to the scripts, as a device going to the background and back would.
        public static void SimulatePause(bool paused) => EngineLoop.Broadcast("OnApplicationPause", paused);

        [ThreadStatic] private static bool t_Reporting;

        // A message logged by a log handler itself reaches the console only, so handlers cannot recurse.
        internal static void ReportLog(string message, string stackTrace, LogType type)
        {
            if (t_Reporting) return;
            t_Reporting = true;
            try
            {
                logMessageReceivedThreaded?.Invoke(message, stackTrace, type);
                if (EngineLoop.IsMainThread) RaiseLogMessage(message, stackTrace, type);
                else Debug.QueueForMainThread(message, stackTrace, type);
            }
            finally
            {
                t_Reporting = false;
            }
        }

        internal static void RaiseLogMessage(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);
    }
}
