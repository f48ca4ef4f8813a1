/*
 * On Escape, unless the loading flag is on, invokes the back button's click handlers as if it were
 * pressed and reports the key as handled.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ByButtonBackKeyboardListener : KeyboardListener
{
    [SerializeField] private Button buttonBack;
    
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !LoadingProgress.isOn)
        {
            buttonBack.onClick.Invoke();
            actionDone = true;
            return;
        }
        
        actionDone = false;
    }
}
