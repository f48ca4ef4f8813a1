/// <summary>
/// Base class for fact players: it holds the shared GUI and gives subclasses each fact's filtered
/// label.
/// </summary>
public abstract class FactPleer : IFactPleer
{
    protected readonly FactGUI factGUI;

    public FactPleer(FactGUI factGUI)
    {
        this.factGUI = factGUI;
    }

    public abstract void PlayFact(Fact fact);
    public abstract void StopFact();

    protected string GetFactLabel(Fact fact)
    {
        return fact.LabelAfterFilter();
    }
}
