/// <summary>
/// Exposes whether an instruction is executing or paused, and lets callers pause or resume it.
/// </summary>
public interface IInstruction
{
    bool IsExecuting { get; }
    bool IsPaused { get; }
    void Pause();
    void Resume();
}
