/*
 * Runs a test in which each clicked image is marked, then judged after a one-second wait. An image
 * not marked correct shows a failure, and answers are checked after one more second. Correct picks
 * trigger the check once the selection count equals the number of correct images. Each wait has
 * its own cancellation source in a shared list, so Finish can cancel all pending waits. Idle
 * prompts depend on how many images are already selected.
 */
using System.Collections.Generic;
using System.Threading;

public class RemoveWrongFour : BaseTest
{
    protected List<CancellationTokenSource> cancellationTokenSources = new List<CancellationTokenSource>();

    protected void CancelTasks()
    {
        cancellationTokenSources.ForEach(source => source.Cancel());
    }

    public override async void OnClickButtonTestAction(string imageId)
    {
        base.OnClickButtonTestAction(imageId);
        TestView.Instance.SuccessImage(imageId);

        var cancellationTokenSource = new CancellationTokenSource();
        cancellationTokenSources.Add(cancellationTokenSource);
        // A false result means the wait was cancelled, and the handler stops without judging.
        if (await UniTaskExtension.DelayOrCancelling(1000, cancellationTokenSource) == false)
        {
            cancellationTokenSources.Remove(cancellationTokenSource);
            return;
        }

        // Ids are compared without extensions, so the same image stored under another extension
        // still matches.
        if (testData.IsCorrect(testData.Images.FindIndex(image => PictureRepository.RemoveExtension(image) == PictureRepository.RemoveExtension(imageId))) == false)
        {
            TestView.Instance.FailImage(imageId);

            if (await UniTaskExtension.DelayOrCancelling(1000, cancellationTokenSource) == false)
            {
                cancellationTokenSources.Remove(cancellationTokenSource);
                return;
            }

            TestController.Instance.CheckAnswers();
        }
        else
        {
            // With three correct images, for example, checking starts on the third correct pick.
            if (selected.Count == testData.CorrectImages.Count)
                TestController.Instance.CheckAnswers();
        }
    }

    public override void OnIdle()
    {
        // Selection counts of 0, 1 and 2+ map to Idle[0], Idle[1] and Idle[2]. A missing or empty
        // entry falls back to a random phrase from the matching tag.
        if (selected.Count == 0)
        {
            SayIdle(testData.Idle.Count < 1 || string.IsNullOrEmpty(testData.Idle[0]) ? TagRepository.Instance.TagById("testNeedMoreRemove").tags.GetRandomElement() : testData.Idle[0]);
        }
        else if (selected.Count == 1)
        {
            SayIdle(testData.Idle.Count < 2 || string.IsNullOrEmpty(testData.Idle[1]) ? TagRepository.Instance.TagById("testNeedMoreRemove").tags.GetRandomElement() : testData.Idle[1]);
        }
        else
        {
            SayIdle(testData.Idle.Count < 3 || string.IsNullOrEmpty(testData.Idle[2]) ? TagRepository.Instance.TagById("testContinued").tags.GetRandomElement() : testData.Idle[2]);
        }
    }

    protected override void Succeed(List<string> answers)
    {
        // Success always reports a full score of 1 out of 1 with Passed status.
        onDone(new TestResult(true, 1, 1, testData._id, TestResult.Status.Passed, answers));
    }

    public override void Finish()
    {
        // Cancelling the pending waits stops late failure marks and answer checks after the test
        // ends.
        CancelTasks();
    }
}
