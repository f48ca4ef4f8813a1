/*
 * On Escape deactivates this GameObject, then silences every NPC through QuestController, and
 * reports the key as handled.
 */
using UnityEngine;

public class ShutUpKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            gameObject.SetActive(false);
            QuestController.ShutUpEveryoneNPC();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
