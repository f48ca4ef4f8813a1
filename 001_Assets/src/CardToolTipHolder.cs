/// <summary>
/// Supplies the tooltip text as the card name last passed to SetCardNameToToolTip.
/// </summary>
public class CardToolTipHolder : ToolTipBase
{
    private string cardName;
    
    protected override string CurrentToolTipText => cardName;

    public void SetCardNameToToolTip(string cardName)
    {
        this.cardName = cardName;
    }
}
