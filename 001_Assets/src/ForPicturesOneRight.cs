/// <summary>
/// Picture test that checks the answer as soon as a picture is clicked.
/// </summary>
public class ForPicturesOneRight : BaseTest
{
    public override void OnClickButtonTestAction(string imageId)
    {
        base.OnClickButtonTestAction(imageId);
        TestController.Instance.CheckAnswers();
    }
}
