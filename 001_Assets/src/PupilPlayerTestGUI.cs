/*
 * Hides the player UI and installs a TestController callback. A passed test clears the callback
 * and closes the test view, and the player UI returns once no tests are showing. Every result,
 * passed or failed, is passed on as a finished lesson element.
 */
using UnityEngine;

public class PupilPlayerTestGUI : CardsAppSchoolTestGUI
{
    public override void SetFinishTestCallback()
    {
        LessonPlayerController.Instance.HidePlayerUI(true);
        TestController.Instance.SetFromLessonCallback(complete =>
        {
            if (complete.passed)
            {
                TestController.Instance.SetFromLessonCallback(null);
                TestView.Instance.ShowTestView(false);
            }
            if (!TestView.Instance.TestsIsShowed)
                LessonPlayerController.Instance.HidePlayerUI(false);
            LessonPlayerController.Instance.FinishLessonElement(new LessonPlayerController.CompleteElementData(complete.passed, complete.answer.ToArray()));
        });
    }
}
