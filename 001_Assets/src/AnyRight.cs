/// <summary>
/// A multiple-choice test built on BaseTest. Clicks toggle images, mark them as chosen and enable
/// the answer button, which is disabled again once answers are checked. A wrong answer clears the
/// choice, lights every image red and hides the lights after the wrong speech ends.
/// </summary>
public class AnyRight : BaseTest
{
    protected override void OnViewConnected()
    {
        TestView.Instance.SetUp(this, multischoice: true);
    }

    public override void OnClickButtonTestAction(string imageId)
    {
        base.OnClickButtonTestAction(imageId);
        TestView.Instance.ShowRightTargetImage(imageId);
        TestView.Instance.CheckAnswerButtonState(true);
    }

    protected override void SayWrong()
    {
        ClearSelected();
        TestView.Instance.ShowRedLightOnAllImages();
        BaseSayWrong(obj => TestView.Instance.DelayHideAllLights(obj.Length), null);
    }

    public override bool CheckAnswers()
    {
        var result = base.CheckAnswers();
        TestView.Instance.CheckAnswerButtonState(false);
        return result;
    }
    
    public override void OnIdle()
    {
        // With no image chosen the idle line is Idle[0], with one it is Idle[1], and with more it
        // is Idle[2]. A missing or empty entry falls back to a random tag phrase, asking for more
        // picks before two images are chosen and for the button press after that.
        if (selected.Count == 0)
        {
            SayIdle(testData.Idle.Count < 1 || string.IsNullOrEmpty(testData.Idle[0]) ? 
                TagRepository.Instance.TagById("testNeedMore").tags.GetRandomElement() : testData.Idle[0]);
        }
        else if (selected.Count == 1)
        {
            SayIdle(testData.Idle.Count < 2 || string.IsNullOrEmpty(testData.Idle[1]) ? 
                TagRepository.Instance.TagById("testNeedMore").tags.GetRandomElement() : testData.Idle[1]);
        }
        else
        {
            SayIdle(testData.Idle.Count < 3 || string.IsNullOrEmpty(testData.Idle[2]) ? 
                TagRepository.Instance.TagById("testPushButton").tags.GetRandomElement() : testData.Idle[2]);
        }
    }
}
