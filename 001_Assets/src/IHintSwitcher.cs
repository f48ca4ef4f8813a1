/// <summary>
/// A contract for setting a hint and for checking whether one can be set.
/// </summary>
public interface IHintSwitcher
{
    void SetHint();

    bool CanSetHint();
}
