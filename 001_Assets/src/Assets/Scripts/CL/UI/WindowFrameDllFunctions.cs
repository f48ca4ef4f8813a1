using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    /// <summary>
    /// Window calls of the borderless frame. This is the non-Windows path: the window is resized
    /// through the engine, which can neither move it nor change the system cursor, so the move
    /// offsets are not applied and the cursor calls leave the cursor as it is.
    /// </summary>
    public static class WindowFrameDllFunctions
    {
        public static void MoveWindowSize(int moveX, int moveY, int width, int height)
        {
            Screen.SetResolution(width, height, FullScreenMode.Windowed);
        }

        public static void SetDefaultCursor()
        {
        }

        public static void SetHorizontalCursor()
        {
        }

        public static void SetVerticalCursor()
        {
        }

        public static void SetAscendingDiagonalCursor()
        {
        }

        public static void SetDescendingDiagonalCursor()
        {
        }
    }
}
