/*
 * Passes one theme model to three child views: cards to the card GUI, tests to the test GUI and
 * the theme to the deck selector.
 */
using UnityEngine;

public class ModelInThemeGUI : DataBinded
{
    [SerializeField] private CardGUI cardGUI;
    [SerializeField] private TestGUI testGUI;
    [SerializeField] private DeckSelector deckSelector;

    public CardGUI CardGUI => cardGUI;
    public TestGUI TestGUI => testGUI;
    public DeckSelector DeckSelector => deckSelector;

    public override void SetData(object data)
    {
        var modelInThemeData = data as ThemeModelData;
        
        base.SetData(data);

        // The base binding above runs for any input. Only a null or non-ThemeModelData value stops
        // the forwarding here.
        if (modelInThemeData == null) return;
        
        cardGUI.SetData(modelInThemeData.CardData);
        testGUI.SetData(modelInThemeData.TestData);
        deckSelector.SetData(modelInThemeData.Theme);
    }
}
