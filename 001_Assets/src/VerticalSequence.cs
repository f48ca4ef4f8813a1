/// <summary>
/// A Sequence test whose setup step selects the vertical sequence GUI.
/// </summary>
public class VerticalSequence : Sequence
{
	protected override void SetUpSequenceGUIRealization()
	{
		sequenceGUIType = new VerticalGUISequenceGUI();
	}
}
