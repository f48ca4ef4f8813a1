/*
 * On Escape, hides the save-custom-image warning and reports the key as handled.
 */
using UnityEngine;

public class TestCropTextureKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            TestRequestManager.Instance.HideSaveCustomImageWarning();
            actionDone = true;
        }
        else actionDone = false;
    }
}
