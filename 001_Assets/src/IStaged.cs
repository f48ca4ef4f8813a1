/// <summary>
/// Quest object that can be shown or hidden.
/// </summary>
public interface IStaged : IQuestObject
{
    void Show(bool state);
}
