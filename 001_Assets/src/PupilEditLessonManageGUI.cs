/// <summary>
/// Removes the element through the base class, then notifies the pupil slide manager.
/// </summary>
public class PupilEditLessonManageGUI : EditLessonManageGUI
{
    public override void RemoveElementFromLesson()
    {
        base.RemoveElementFromLesson();
        
        PupilSlideManager.Instance.RemoveElementFromLessonHandler();
    }
}
