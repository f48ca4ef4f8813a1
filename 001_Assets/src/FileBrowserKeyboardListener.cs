/*
 * Turns Escape into a cancel click on the FileBrowser that sits on the same GameObject and reports
 * the key as handled.
 */
using SimpleFileBrowser;
using UnityEngine;

public class FileBrowserKeyboardListener : KeyboardListener
{
    private FileBrowser fileBrowser;

    protected override void OnEnable()
    {
        base.OnEnable();
        
        fileBrowser = GetComponent<FileBrowser>();
        // HandleKeyboard dereferences fileBrowser, so when the component is missing the listener
        // is turned off instead.
        if (fileBrowser == null)
        {
            enabled = false;
        }
    }

    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            fileBrowser.OnCancelButtonClicked();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
