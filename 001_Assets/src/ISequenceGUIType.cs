/// <summary>
/// Chooses the sequence layout: each implementation passes the test data to the matching horizontal
/// or vertical TestView setup.
/// </summary>
public interface ISequenceGUIType
{
    void SetUpGUI(TestData testData);
}

public class HorizontalGUISequenceGUI : ISequenceGUIType
{
    public void SetUpGUI(TestData testData)
    {
        TestView.Instance.SetUpHorizontalSequenceGUI(testData);
    }
}

public class VerticalGUISequenceGUI : ISequenceGUIType
{
    public void SetUpGUI(TestData testData)
    {
        TestView.Instance.SetUpVerticalSequenceGUI(testData);
    }
}
