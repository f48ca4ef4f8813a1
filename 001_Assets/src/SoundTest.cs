/*
 * Any-right test in which each click selects an image, highlights it, enables the check button and
 * cancels a delayed run. If the image is then selected, the speaker says the Idle phrase paired by
 * index with that image.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SoundTest : AnyRight
{
    public override void OnClickButtonTestAction(string imageId)
    {
        // With a single correct image, a new click replaces the previous selection instead of
        // adding to it.
        if (testData.CorrectImages.Count == 1 && selected.Count > 0)
        {
            TestView.Instance.HideLightAllImages();
            ClearSelected();
        }

        SelectImage(imageId);
        TestView.Instance.ShowRightTargetImage(imageId);
        TestView.Instance.CheckAnswerButtonState(true);
        TestController.Instance.CancelDelayedTestRun();

        if (selected.Contains(imageId))
        {
            QuestController.GetNPC("IRA_TEST_SPEAKER").ShutUp();
            QuestController.GetNPC("IRA_TEST_SPEAKER")
                .Say(testData.Idle[testData.Images.FindIndex(image => imageId == image)]);
        }
    }

    public override void OnIdle()
    {
        SayIdle(testData.Quest);
    }
}
