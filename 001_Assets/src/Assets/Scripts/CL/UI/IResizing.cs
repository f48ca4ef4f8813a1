/*
 * Callback for objects that must react when the window is resized.
 */
namespace Assets.Scripts.CL.UI
{
    public interface IResizing
    {
        void OnWindowResized();
    }
}
