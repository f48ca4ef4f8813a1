// Stand-in for the Unity engine: Input (legacy input manager). Nothing is pressed unless a host or test
// simulates it; presses and releases count as "down"/"up" for the next frame only, as in the engine.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static Touch[] s_Touches = new Touch[0];

        static Input()
        {
            EngineLoop.Resetting += () =>
            {
                s_Held.Clear();
                s_Down.Clear();
                s_Up.Clear();
                s_Touches = new Touch[0];
                mousePosition = Vector3.zero;
                mouseScrollDelta = Vector2.zero;
            };
        }

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        /// <summary>
        /// The flag is only stored here and never limits the simulated touches, unlike Unity, where
        /// it controls whether the system handles more than one touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();

        // ---- simulation by the host or a test ----

        public static void SimulateKeyDown(KeyCode key)
        {
            if (s_Held.Add(key)) s_Down.Add(key);
        }

        public static void SimulateKeyUp(KeyCode key)
        {
            if (s_Held.Remove(key)) s_Up.Add(key);
        }

        public static void SimulateMouseButtonDown(int button) => SimulateKeyDown(KeyCode.Mouse0 + button);
        public static void SimulateMouseButtonUp(int button) => SimulateKeyUp(KeyCode.Mouse0 + button);
        public static void SimulateMousePosition(Vector3 position) => mousePosition = position;
        public static void SimulateScroll(Vector2 delta) => mouseScrollDelta = delta;
        public static void SimulateTouches(params Touch[] touches) => s_Touches = touches?.ToArray() ?? new Touch[0];

        // Called by the frame loop when a frame ends: this frame's presses and releases are over.
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }

    public class TouchScreenKeyboard
    {
        /// <summary>
        /// This is always false here, unlike Unity, where it reports whether the on-screen keyboard
        /// is shown on platforms that have one.
        /// </summary>
        public static bool visible => false;
    }
}
