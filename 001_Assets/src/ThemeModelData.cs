/// <summary>
/// Holds an optional card, test and theme name. The model is empty only when card and test are null
/// and the theme is null, empty or whitespace.
/// </summary>
public class ThemeModelData : EmptyModelData
{
    private readonly CardGUI.CardGUIData cardData;
    private readonly TestData testData;
    private readonly string theme;

    public CardGUI.CardGUIData CardData
    {
        get { return cardData; }
    }

    public TestData TestData
    {
        get { return testData; }
    }

    public string Theme
    {
        get { return theme; }
    }

    public override bool EmptyModel => cardData == null && testData == null && string.IsNullOrWhiteSpace(theme);

    public ThemeModelData(CardGUI.CardGUIData cardData, TestData testData, string theme)
    {
        this.cardData = cardData;
        this.testData = testData;
        this.theme = theme;
    }
}
