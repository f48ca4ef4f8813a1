// Stand-in for the Input System: the devices of this machine: a mouse (its position is the engine's mouse position) and no touchscreen.
namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        public string displayName { get; protected set; }
        public bool added => true;
        public bool enabled => true;
    }

    public class Vector2Control
    {
        private readonly System.Func<Vector2> read;

        public Vector2Control(System.Func<Vector2> read)
        {
            this.read = read;
        }

        public Vector2 value => read();

        public Vector2 ReadValue() => read();
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; protected set; }
    }

    public class Mouse : Pointer
    {
        private static readonly Mouse mouse = new Mouse();

        private Mouse()
        {
            displayName = "Mouse";
            position = new Vector2Control(() => Input.mousePosition);
        }

        public static Mouse current => mouse;
    }

    /// <summary>This machine has no touch device: current is null.</summary>
    public class Touchscreen : Pointer
    {
        public static Touchscreen current => null;
    }
}
