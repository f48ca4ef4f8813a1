/*
 * Checks a true-or-false test against the first selected answer and shows the test's first image.
 */
using System.Linq;

public class TrueOrFalse : BaseTest
{
	public override bool CheckAnswers()
	{
		testState = new ResultTestState();
		if (testData.CheckTrueOrFalse(selected[0]))
		{
			SayRight(delegate
			{
				base.Succeed(selected);
			});
			return true;
		}
		// The selection is copied into a list before SayWrong and Fail run.
		var answers = selected.ToList();
		SayWrong();
		base.Fail(answers);
		return false;
	}

	protected override void LoadPictures()
	{
		// First throws when Images is empty.
		TestView.Instance.ShowImageNoAnimation(TestData.Images.First(), 1);
	}
}
