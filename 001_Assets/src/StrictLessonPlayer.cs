/*
 * Advances a lesson strictly in list order. Each finished element is recorded first, and only a
 * completed attempt lets the player reveal and switch to the next element. After a pause it starts
 * the first element in list order that has no completed attempt.
 */
using System.Linq;
using UniRx.Async;

public class StrictLessonPlayer : BaseLessonPlayer
{
    public override async void FinishLessonElement(LessonPlayerController.CompleteElementData complete)
    {
        LessonPlayerController.Instance.PassedLessonElement(complete);
        if (!complete.Complete)
        {
            return;
        }

        if (LessonPlayerController.Instance.CheckCompleteLessonAndReport())
        {
            return;
        }

        LessonPlayerController.Instance.SetVisibleNextElement();

        LessonPlayerController.Instance.TrySwitchPageLessonOnComplete();

        // Two-second pause before auto-starting the next element. The viewed flag is read after
        // the delay, so the next element starts only if the player is still viewed once the pause
        // ends.
        await UniTask.Delay(2000);
        
        if (LessonPlayerController.Instance.BaseTypeLessonPlayerViewed)
        {
            StartNextElement();
        }
    }

    protected override SerializablePicturesData NextElement(CardsAppLessonData cardsAppLessonData)
    {
        for (var i = 0; i < cardsAppLessonData.ObjectsInLesson.Count; i++)
        {
            // PassedElementsLesson is indexed with the same i as ObjectsInLesson, so the two lists
            // must line up. If every element already has a complete attempt, nothing is selected
            // and null is returned.
            if (LessonPlayerController.Instance.PassedElementsLesson[i].Attempts.Any(attempt => attempt.Complete))
            {
                continue;
            }

            LessonPlayerController.Instance.SetCurrentLessonElement(i);
            return cardsAppLessonData.ObjectsInLesson[i];
        }

        return null;
    }

    protected override void StartNextElement()
    {
        var dataForSwitch = NextElement(LessonPlayerController.PlayingLesson);
        LessonPlayerController.Instance.ShowElementGUI(dataForSwitch);
        LessonPlayerController.Instance.CurrentElementGUIOfBaseType.ClickOnData();
    }
}
