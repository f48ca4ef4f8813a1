/// <summary>
/// Sets up a sequence GUI from the given test data.
/// </summary>
public interface ISequenceGUIType
{
    void SetUpGUI(TestData testData);
}
