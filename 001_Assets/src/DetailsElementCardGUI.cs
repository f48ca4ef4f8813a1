
/// <summary>
/// Card in a details list that sets a tooltip for non-null data and hides the details element while
/// its fact runs, showing it again from the fact's completion callback.
/// </summary>
public class DetailsElementCardGUI : LessonElementCardGUI
{
    public override void SetData(object data)
    {
        base.SetData(data);
        if (data != null)
        {
            SetToolTipText();
        }
    }
    
    public override void OnClickFact()
    {
        ClassesManager.Instance.HideLessonElementInDetails();
        base.OnClickFact();
        _callbackAfterFact += complete => { ClassesManager.Instance.ShowLessonElementInDetails(); };
    }
}
