/// <summary>
/// Листание вперед и назад урока
/// </summary>
public static class BrowseLessonElementHandler
{
    /// <summary>
    /// Asks the element to hide itself with the default argument, and only if that returns true
    /// does it play the element one position later in the lesson.
    /// </summary>
    public static void NextLessonElement(IBrowseLessonElement browseLessonElement)
    {
        if (browseLessonElement.HideCurrentElement())
        {
            CardsAppLessonsController.Instance.PlayElementByPosition(browseLessonElement.ElementPositionInLesson + 1);
        }
    }

    /// <summary>
    /// Works like NextLessonElement, but passes false to HideCurrentElement and, on success, plays
    /// the element one position earlier.
    /// </summary>
    public static void PrevLessonElement(IBrowseLessonElement browseLessonElement)
    {
        if (browseLessonElement.HideCurrentElement(false))
        {
            CardsAppLessonsController.Instance.PlayElementByPosition(browseLessonElement.ElementPositionInLesson - 1);
        }
    }

    public static void BrowsingLessonElementsShow(IBrowseLessonElement browseLessonElement)
    {
        // The browse panel is visible only in the current lesson window, and only when the lesson
        // holds more than one object.
        browseLessonElement.BrowsingLessonElements.SetActive(CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.CurrentLessonWindow && CardsAppLessonsController.Instance.ObjectsInLessonCount > 1);
        // Next is enabled when the position is set (not -1) and a later element exists; for
        // example, position 2 in a 3-object lesson gives 3 > 3, so Next is disabled.
        browseLessonElement.NextElement.interactable = browseLessonElement.ElementPositionInLesson > -1 &&
                                                       CardsAppLessonsController.Instance.ObjectsInLessonCount >
                                                       browseLessonElement.ElementPositionInLesson + 1;
        // Previous is enabled from position 1 upward, so the first element (position 0) and an
        // unset position (-1) both disable it.
        browseLessonElement.PrevElement.interactable = browseLessonElement.ElementPositionInLesson - 1 > -1;
    }
}
