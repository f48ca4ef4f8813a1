/*
 * On Escape hides the lesson player intro and reports the key as handled.
 */
using UnityEngine;

public class LessonIntroKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            LessonPlayerController.Instance.HideLessonPlayerIntro();
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
