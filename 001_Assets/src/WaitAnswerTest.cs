/// <summary>
/// A test state that always reports itself ready for interaction.
/// </summary>
public class WaitAnswerTest : ITestState
{
	public bool ReadyToInteract => true;
}
