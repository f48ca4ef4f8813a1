/*
 * True-or-false test: only the first selected answer is checked against the data, and the first
 * picture is shown without animation.
 */
using System.Linq;

public class FalseOrTrue : BaseTest
{
	public override bool CheckAnswers()
    {
        testState = new ResultTestState();
        if(this.testData.CheckFalseOrTrue(selected[0]))
        {
            SayRight((_) => Succeed(selected));
            return true;
        }
        else
        {
            var answers = selected.ToList();
            SayWrong();
            Fail(answers);
            return false;
        }
    }

    protected override void LoadPictures() 
    {
        // First throws when Images is empty.
        TestView.Instance.ShowImageNoAnimation(testData.Images.First());
    }
}
