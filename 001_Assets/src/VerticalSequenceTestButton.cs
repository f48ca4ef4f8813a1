/// <summary>
/// A click plays a sound, reports the id and position to TestView, then passes the id to the active
/// test.
/// </summary>
public class VerticalSequenceTestButton : SequenseTestButton
{
    public override void OnClick()
    {
        AudioManager.ClickSound();
        TestView.Instance.OnClickVerticalSequenceTestButton(id, positionInTest);
        TestController.Instance.ActiveTest.OnClickButtonTestAction(id);
    }
}
