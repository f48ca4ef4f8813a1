/*
 * On Return, unless the loading flag is on, invokes the bound button's click handlers and reports
 * the key as handled.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class EnterKeyboardListener : KeyboardListener
{
    [SerializeField] private Button bindedButton;
    
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Return) && !LoadingProgress.isOn)
        {
            bindedButton.onClick.Invoke();
            actionDone = true;
            return;
        }
        
        actionDone = false;
    }
}
