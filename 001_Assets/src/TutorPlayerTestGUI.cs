/// <summary>
/// Hides the school test UI and registers a lesson callback that reports each result's pass flag
/// and answers to the lesson player. Only a pass unregisters the callback and hides the test view,
/// so after a failed attempt the next attempt reports again.
/// </summary>
public class TutorPlayerTestGUI : CardsAppSchoolTestGUI
{
	public override void SetFinishTestCallback()
	{
		LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(show: false);
		CardsAppSchoolTestController.Instance.SetFromLessonCallback(delegate(TestResult complete)
		{
			if (complete.passed)
			{
				CardsAppSchoolTestController.Instance.SetFromLessonCallback(null);
				CardsAppSchoolTestView.Instance.ShowTestView(show: false);
			}
			LessonPlayerController.Instance.FinishLessonElement(new LessonPlayerController.CompleteElementData(complete.passed, complete.answer.ToArray()));
		});
	}
}
