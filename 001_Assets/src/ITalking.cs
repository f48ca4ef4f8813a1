/// <summary>
/// Animated object that can speak, pause and resume speaking.
/// </summary>
public interface ITalking : IAnimated
{
    void Say();

    void Pause();

    void UnPause();
}
