/// <summary>
/// Edit panel whose removal also notifies the fact request manager after the base removal has run.
/// </summary>
public class FactEditLessonManageGUI : EditLessonManageGUI
{
    public override void RemoveElementFromLesson()
    {
        base.RemoveElementFromLesson();
        FactRequestManager.Instance.RemoveElementFromLessonHandler();
    }
}
