/*
 * On Escape calls FactGUICards.Instance.OnClickHide and reports the key as handled.
 */
using UnityEngine;

public class FactGUICardsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            FactGUICards.Instance.OnClickHide();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
