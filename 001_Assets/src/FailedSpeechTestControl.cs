/*
 * Decides when a speech test should stop after repeated failures. It stops at a streak of exactly
 * 90, or at more than 30 once MAX_TIME_FOR_ANSWER (90 s of real time) has passed since
 * StartControl. After the timer ends, for example, the 31st failure in a streak stops it.
 */
using System.Collections;
using UnityEngine;

public class FailedSpeechTestControl
{
    public const int MAX_FAILED_ANSWER_STREAK = 90;
    public const int MAX_FAILED_ANSWER_STREAK_WHEN_TIME_UP = 30;
    public const float MAX_TIME_FOR_ANSWER = 90f;

    protected int failedAnswersStreak;
    protected Coroutine failedTestByTime;
    protected bool timeIsUp;

    private IEnumerator FailedTestByTime()
    {
        timeIsUp = false;
        yield return new CustomWaitForSecondsRealtime(MAX_TIME_FOR_ANSWER);
        Debug.Log("Time is up");
        timeIsUp = true;
    }

    public void ResetFailCounter()
    {
        failedAnswersStreak = 0;
    }

    public bool FailTest()
    {
        failedAnswersStreak++;
        Debug.Log("Failed streak: " + failedAnswersStreak.ToString());
        return (failedAnswersStreak == FailedSpeechTestControl.MAX_FAILED_ANSWER_STREAK)
            || (timeIsUp && (failedAnswersStreak > FailedSpeechTestControl.MAX_FAILED_ANSWER_STREAK_WHEN_TIME_UP));
    }

    public void StartControl()
    {
        // The timer runs as a coroutine hosted on TestController, since this plain class cannot
        // start one itself.
        failedTestByTime = TestController.Instance.StartCoroutine(FailedTestByTime());
    }

    /// <summary>
    /// Stopping leaves timeIsUp as it was; only the next StartControl clears it.
    /// </summary>
    public void StopControl()
    {
        failedTestByTime = CoroutineExtension.CancelAndResetLink(failedTestByTime, TestController.Instance);
    }
}
