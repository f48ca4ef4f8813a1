/*
 * While tests are shown, Escape hides the test view, then calls FailAnswerQuest and reports the
 * key as handled.
 */
using UnityEngine;

public class TestsKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && TestView.Instance.TestsIsShowed)
        {
            TestView.Instance.ShowTestView(false);
            TestView.Instance.FailAnswerQuest();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
