/*
 * On Escape, unless the test map is shown, builds the report window objects with false, reports
 * the passage, stops the practice test when tests are showing, and then reports the key as
 * handled.
 */
using UnityEngine;

public class PupilLessonKeyboardListener : KeyboardListener
{
    public override void HandleKeyboard(out bool actionDone)
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !TestMapController.Instance.MapShowed)
        {
            PupilLessonPlayerController.Instance.BuildReportWindowObjects(false);
            PupilLessonPlayerController.Instance.ReportAboutPassage();
            if(TestView.Instance.TestsIsShowed)
                PupilLessonPlayerController.Instance.StopOrRestartQuestPracticeTest(false);
            actionDone = true;
        }
        else
        {
            actionDone = false;
        }
    }
}
