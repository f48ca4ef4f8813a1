/// <summary>
/// Lesson element that sets up and enables dragging on every SetData, and only records its position
/// in SetPositionElement.
/// </summary>
public class DummyLessonElementGUI : LessonElementGUI
{
    public override void SetData(object data)
    {
        InitElement(data);
        SetDragAction();
        EnableDragObject(true);
    }
    
    public override void SetPositionElement(int position)
    {
        currentPositionInLesson = position;
    }
}
