/*
 * Practice version of the quest lesson player. The lesson counts as complete only at the last
 * practice element, and only once that element has a complete attempt or has no attempts left.
 * Attempts left is worked out by comparing the element's attempt count with its test's
 * AttemptsBeforeFailure, with skipped tasks and pupil slides handled as special cases. After a
 * fact finishes, play jumps to the first practice element that still needs work and restarts it.
 */
using System;
using UnityEngine;
using System.Linq;

public class PracticeLessonPlayer : QuestLessonPlayer
{
    public override bool CompleteLesson
    {
        get
        {
            if (LessonPlayerController.Instance.CurrentLessonElementIndex != LessonPlayerController.PlayingLesson.QuestPracticeElementsIndexes().Last())
                return false;

            return LessonPlayerController.Instance.CurrentLessonElement.Attempts.Any(attempt => attempt.Complete) || !CheckRemainingAttempts();
        }
    }   
    
    protected override void ShowSkipTaskButton() => LessonPlayerController.Instance.SetActiveSkipTaskButton(true);

    protected override bool CheckRemainingAttempts() => CheckRemainingAttempts(LessonPlayerController.Instance.CurrentLessonElementIndex);

    private bool CheckRemainingAttempts(int element)
    {
        // A skipped task ends the element, so it reports no attempts left whatever its count.
        if (CheckSkipTask(element))
            return false;

        // Pupil slides have no attempt limit, so when they are not skipped they report attempts
        // left.
        if (LessonPlayerController.Instance.PassedElementsLesson[element].Type == "PupilSlide")
            return true;
        
        int attemptCount = LessonPlayerController.Instance.PassedElementsLesson[element].Attempts.Count;
        var elementTestData = allTestDatas.Find(data => data.Item1 == element);
        // When Item2 is null the count is null, and the lifted comparison below yields false,
        // meaning no attempts left. For example, 2 attempts against a limit of 3 gives true.
        int? countAttemptBeforeFailureInTest = elementTestData.Item2?.AttemptsBeforeFailure();
        return attemptCount < countAttemptBeforeFailureInTest;
    }

    protected override bool CheckSkipTask() => CheckSkipTask(LessonPlayerController.Instance.CurrentLessonElementIndex);

    /// <summary>
    /// Only the most recent attempt's answers are checked for the SkipTask marker.
    /// </summary>
    private bool CheckSkipTask(int element) => LessonPlayerController.Instance.PassedElementsLesson[element].Attempts.Last().Answers.Contains("SkipTask");

    protected override void AfterFinishFact()
    {
        // Matches an index that has no attempts yet, or one that has attempts left and whose last
        // attempt is not complete. The && binds tighter than ||, which keeps these two cases
        // separate.
        int elementsWithCompletingAttempt = LessonPlayerController.PlayingLesson.QuestPracticeElementsIndexes().Find(
                                            index => LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Count > 0 && CheckRemainingAttempts(index) && !LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Last().Complete
                                                     || LessonPlayerController.Instance.PassedElementsLesson[index].Attempts.Count == 0);
        
        LessonPlayerController.Instance.SetCurrentLessonElement(elementsWithCompletingAttempt);
        RestartCurrentElement();
    }
}
