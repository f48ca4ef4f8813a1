
/*
 * Builds the deck tooltip as a localized label followed by the localized text for the id in
 * guillemets.
 */
namespace Scripts.CL.UI
{
    public class DeckToolTipHandler : ToolTipHandler
    {
        protected override string GetTextToolTip(string textId)
        {
            return LanguageControl.languagecontrol.GetbyIndex("cardsapp_label_2") + " «" +
                   LanguageControl.languagecontrol.GetbyIndex(textId) + "»";
        }
    }
}
