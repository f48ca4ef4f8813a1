/*
 * On Escape closes the test map unless QuestController reports NorlalinHistoryRunning, in which
 * case the key passes on.
 */
using UnityEngine;

public class TestsMapKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !QuestController.Instance.NorlalinHistoryRunning())
        {
            TestMapController.Instance.CloseMap();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
