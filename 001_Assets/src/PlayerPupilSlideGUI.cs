/*
 * Clicking opens the pupil slide player window with the element id, its first sound (or an empty
 * string), and its latest complete attempt, null if none.
 */
using System.Linq;

public class PlayerPupilSlideGUI : LessonElementPupilSlideGUI
{
    public override void OnClick()
    {
        var completeAttempt = LessonPlayerController.Instance.PassedElementsLesson[ElementWithPosition.LessonPosition].Attempts.LastOrDefault(attempt => attempt.Complete);
        PupilSlideManager.Instance.SetupAndShowPlayerWindow(ElementWithPosition.ElementData._id, ElementWithPosition.ElementData.sounds.Count > 0 ? ElementWithPosition.ElementData.sounds[0] : "", completeAttempt);
    }
}
