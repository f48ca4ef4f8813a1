/// <summary>
/// Removes the lesson element through the base, then notifies TestRequestManager.
/// </summary>
public class TestEditLessonManageGUI : EditLessonManageGUI
{ 
    public override void RemoveElementFromLesson()
    {
        base.RemoveElementFromLesson();
        TestRequestManager.Instance.RemoveElementFromLessonHandler();
    }
}
