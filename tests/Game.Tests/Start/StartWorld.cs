using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Authorization;
using GameServer;
using Player;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tests.Start
{
    /// <summary>
    /// A fresh engine, a data folder of its own and the game server stand-in on a free port of
    /// 127.0.0.1; the app-wide singletons of the start are built on request, as the Preloader
    /// scene holds them.
    /// </summary>
    internal sealed class StartWorld : IDisposable
    {
        private const string DATA_VARIABLE = "UNITY_STUB_DATA";

        private readonly string previousData;
        private readonly string dataFolder;

        public GameServerStandIn Server { get; }
        public int Port { get; }

        public StartWorld()
        {
            EngineLoop.Reset();
            previousData = Environment.GetEnvironmentVariable(DATA_VARIABLE);
            dataFolder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable(DATA_VARIABLE, dataFolder);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new GameServerStandIn();
            Server.Start(Port);
            NtpTimeService.NtpServerInteraction.Host = "127.0.0.1";
            NtpTimeService.NtpServerInteraction.Port = Server.SntpPort;
            S3ImagesBucketReader.BucketUrl = Server.BaseUrl + GameServerStandIn.IMAGES_BUCKET;
            // A new run of the program: no server time yet, no main control of an earlier scene, no
            // connection checked yet.
            TimeChecker.LastTimeFromServer = default;
            MainControl.mainControl = null;
            typeof(InternetChecker).GetField("internetState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, InternetChecker.InternetState.IsNotDefined);
        }

        /// <summary>
        /// Main-thread calls, language, build, server address, files, events, authorization and
        /// settings, as the Preloader scene's object holds them.
        /// </summary>
        public GameObject Singletons(BuildConfig buildConfig = BuildConfig.Taldania)
        {
            var root = new GameObject("Singletons");
            root.SetActive(false);
            root.AddComponent<MainThreadInvoker>();
            var language = root.AddComponent<LanguageControl>();
            PreloaderScene.Set(language, "language", Language.Russian);
            PreloaderScene.Set(language, "languageIdentifierXML", new TextAsset(""));
            PreloaderScene.Set(root.AddComponent<VersionController>(), "buildConfig", buildConfig);
            var statistics = root.AddComponent<Statistics>();
            PreloaderScene.Set(statistics, "server", Statistics.Server.Localhost);
            PreloaderScene.Set(statistics, "serverAddressType", Statistics.ServerAddressType.Http);
            PreloaderScene.Set(statistics, "serverPort", Port.ToString());
            root.AddComponent<JSONRepository>();
            root.AddComponent<EventProcessor>();
            root.AddComponent<AuthorizationController>();
            PreloaderScene.Set(root.AddComponent<SettingsController>(), "_customAsset", new TextAsset("{}"));
            PreloaderScene.Set(root.GetComponent<SettingsController>(), "savedServerTime", root.AddComponent<SavedServerTime>());
            root.SetActive(true);
            return root;
        }

        /// <summary>
        /// Runs frames (and lets the background requests go on) until done, for at most the time
        /// given.
        /// </summary>
        /// <summary>
        /// A component on a new object whose serialized fields are set before its Awake, as a scene sets them.
        /// </summary>
        public static T Build<T>(string name, params (string field, object value)[] fields) where T : Component =>
            Build<T>(name, true, fields);

        /// <summary>
        /// The same, left inactive (its Awake not run) unless asked.
        /// </summary>
        public static T Build<T>(string name, bool active, params (string field, object value)[] fields) where T : Component
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                PreloaderScene.Set(component, field, value);
            }
            gameObject.SetActive(active);
            return component;
        }

        /// <summary>
        /// The loading window with its image and messages, the green one showing a text.
        /// </summary>
        public static LoadingProgress LoadingWindow()
        {
            var green = new GameObject("GreenMessage");
            new GameObject("Text").AddComponent<Text>().transform.SetParent(green.transform);
            return Build<LoadingProgress>("LoadingProgress", ("image", new GameObject("Image")), ("redMessage", new GameObject("RedMessage")),
                ("greenMessage", green), ("transpatent", new GameObject("Transparent")));
        }

        /// <summary>
        /// A component whose empty object and component fields get objects of their own below it, as the
        /// scene or prefab holds them (the program's own components among them wired the same way); the
        /// fields given are set first. Below an inactive parent its Awake waits for the parent's.
        /// </summary>
        public static T Wired<T>(string name, Transform parent, params (string field, object value)[] fields) where T : Component =>
            Wired<T>(name, parent, 2, fields);

        /// <summary>
        /// The same, its parts wired as many levels down as asked (for a deeper prefab).
        /// </summary>
        public static T Wired<T>(string name, Transform parent, int depth, params (string field, object value)[] fields) where T : Component
        {
            var gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.SetActive(false);
            if (parent != null)
            {
                gameObject.transform.SetParent(parent, false);
            }
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                PreloaderScene.Set(component, field, value);
            }
            Fill(component, depth);
            gameObject.SetActive(true);
            return component;
        }

        private static void Fill(Component component, int depth)
        {
            for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(field => field.GetValue(component) == null
                             && (field.IsDefined(typeof(SerializeField)) || field.IsPublic && !field.IsDefined(typeof(HideInInspector)))))
                {
                    if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, Child(component.gameObject, field.Name));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        var part = Child(component.gameObject, field.Name).AddComponent(field.FieldType);
                        field.SetValue(component, part);
                        if (depth > 0 && part is MonoBehaviour && !(field.FieldType.Namespace ?? "").StartsWith("UnityEngine"))
                        {
                            Fill(part, depth - 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new object below the one given.
        /// </summary>
        public static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        public static bool WaitFor(Func<bool> done, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                EngineLoop.Frame();
                Thread.Sleep(5);
            }
            return true;
        }

        public void Dispose()
        {
            Server.Stop();
            EngineLoop.Reset();
            // Static events outlive the objects of a run: a later test's quit must not call a loader or a cleaner of this one.
            typeof(Statistics).GetField(nameof(Statistics.OnFinalizingBefore), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, (Action)(() => { }));
            typeof(Statistics).GetField(nameof(Statistics.OnDelayedQuitPressed), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .SetValue(null, (Action)(() => { }));
            Environment.SetEnvironmentVariable(DATA_VARIABLE, previousData);
            try
            {
                Directory.Delete(dataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
