// Stand-in for the Unity engine: Screen, QualitySettings and Cursor of a 1920x1080 desktop display (values kept, nothing drawn).
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public RectInt workArea;
        public string name;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        private const int DisplayWidth = 1920, DisplayHeight = 1080, TaskbarHeight = 40;
        private static FullScreenMode s_Mode;

        static Screen()
        {
            Init();
            EngineLoop.Resetting += Init;
        }

        private static void Init()
        {
            width = DisplayWidth;
            height = DisplayHeight;
            s_Mode = FullScreenMode.FullScreenWindow;
            mainWindowPosition = new Vector2Int(0, 0);
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static float dpi => 96f;
        public static ScreenOrientation orientation { get; set; }
        public static int sleepTimeout { get; set; }
        public static Vector2Int mainWindowPosition { get; private set; }

        public static Resolution currentResolution => fullScreen
            ? new Resolution { width = width, height = height, refreshRate = 60 }
            : new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = 60 };

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = 60 }
        };

        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo
        {
            width = DisplayWidth,
            height = DisplayHeight,
            workArea = new RectInt(0, 0, DisplayWidth, DisplayHeight - TaskbarHeight),
            name = "Display 1"
        };

        public static bool fullScreen
        {
            get { return s_Mode != FullScreenMode.Windowed; }
            set { s_Mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static FullScreenMode fullScreenMode
        {
            get { return s_Mode; }
            set { s_Mode = value; }
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            s_Mode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) =>
            SetResolution(width, height, fullscreenMode);

        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowPosition = position;
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }

        // The cursor image set last, for the host to read.
        public static Texture2D CurrentTexture { get; private set; }
        public static Vector2 CurrentHotspot { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }

    public static class GUIUtility
    {
        // The engine's clipboard: kept in memory here.
        public static string systemCopyBuffer { get; set; } = "";
    }
}
