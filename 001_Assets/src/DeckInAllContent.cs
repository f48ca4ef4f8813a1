/// <summary>
/// On click, deselects every deck in the all-content view, selects this one and shows its theme's
/// content.
/// </summary>
public class DeckInAllContent : CardsAppSchoolDeckSelector
{
    public override void OnClick()
    {
        AudioManager.ClickSound();
        AllCardsContentController.Instance.UnSelectAllDecks();
        Select(true);
        AllCardsContentController.Instance.ShowThemeContent(Theme);
    }
}
