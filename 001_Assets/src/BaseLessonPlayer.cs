/*
 * Default lesson player that forwards each lesson step to the LessonPlayerController singleton,
 * reached as Instance through the static import. Starting loads the view, progress and elements,
 * finishing an element records it before page switching and completion checks, and stopping clears
 * the playing lesson.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using static LessonPlayerController;

public class BaseLessonPlayer : ILessonPlayer
{
    protected CancellationTokenSource cancellationTokenSource;

    public virtual bool CompleteLesson
    {
        // Complete only when every passed-element entry has at least one attempt marked Complete;
        // an empty list counts as complete, since All returns true on no items.
        get { return Instance.PassedElementsLesson.All(element => element.Attempts.Any(complete => complete.Complete)); }
    }

    public void CancelTokenizeTasks()
    {
        cancellationTokenSource?.Cancel();
    }

    public virtual void StartLesson(CardsAppLessonData cardsAppLessonData, List<PassedElementData> progress)
    {
        Instance.SetLessonLabel();
        Instance.ShowLessonView(true);
        Instance.SetUpPassedElements(cardsAppLessonData, progress);
        Instance.SetLessonDataElements(cardsAppLessonData.ObjectsInLesson.Cast<object>().ToList());
    }

    public virtual void FinishLessonElement(CompleteElementData complete)
    {
        Instance.PassedLessonElement(complete);
        Instance.TrySwitchPageLessonOnComplete();
        Instance.CheckCompleteLessonAndReport();
    }

    public virtual void StopLesson()
    {
        Instance.ShowLessonView(false);
        Instance.SetPlayingLesson(null);
        Instance.ClearPassedElements();
    }

    public virtual void Report()
    {
        Instance.ReportWindowShow(true);
        Instance.BuildReport();
    }

    protected virtual SerializablePicturesData NextElement(CardsAppLessonData cardsAppLessonData)
    {
        // Picks the first element in lesson order with zero attempts, which assumes
        // PassedElementsLesson is indexed in step with ObjectsInLesson; returns null when every
        // element has been tried.
        for (var i = 0; i < cardsAppLessonData.ObjectsInLesson.Count; i++)
        {
            if (Instance.PassedElementsLesson[i].Attempts.Count == 0)
            {
                Instance.SetCurrentLessonElement(i);
                return cardsAppLessonData.ObjectsInLesson[i];
            }
        }

        return null;
    }

    protected virtual void StartNextElement()
    {
        // The returned element is ignored; only the current-index side effect matters before the
        // element's GUI is clicked.
        NextElement(LessonPlayerController.PlayingLesson);
        Instance.CurrentElementGUIOfBaseType.ClickOnData();
    }
}
