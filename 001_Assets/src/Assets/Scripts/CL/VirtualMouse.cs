namespace Assets.Scripts.CL
{
    /// <summary>
    /// Replays the current mouse click at the system level, so that a block activated by the
    /// click also passes it on to the control under the cursor. This is the non-Windows path:
    /// the engine cannot send a system click, so the click is not replayed and the control
    /// takes the next one.
    /// </summary>
    public static class VirtualMouse
    {
        public static void ReinvokeMouseClick()
        {
        }
    }
}
