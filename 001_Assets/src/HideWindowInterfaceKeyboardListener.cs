/*
 * On Escape hides the active window of the assigned IHideWindow and reports the key as handled.
 */
using UnityEngine;

public class HideWindowInterfaceKeyboardListener : KeyboardListener
{
    /// <summary>
    /// It is stored as a Unity Object so it can be set in the inspector; the as-cast yields null
    /// for an object that does not implement IHideWindow.
    /// </summary>
    [SerializeField, Interface(typeof(IHideWindow))] private Object hideWindow;

    private IHideWindow HideWindow => hideWindow as IHideWindow;
    
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HideWindow.HideActiveWindow();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
