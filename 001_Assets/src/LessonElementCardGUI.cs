/*
 * Card view for a fact element in a lesson. It shows or hides the data window, loads the deck
 * marker image from the fact's first tag, and passes the card to Show. Callers subscribed through
 * SetHandleDeckMarkerGeted receive the marker sprite once it has been obtained.
 */
using UnityEngine;

public class LessonElementCardGUI : AppCardsSchoolGUI
{
    [SerializeField] protected DeckImage deckMarker;
    [SerializeField] private CardToolTipHolder toolTipMarker;

    protected const string FACT_FROM = "interface_label_575";

    public Sprite DeckMarker => deckMarker.Sprite;
    public override void SetData(object data)
    {
        FactCard factCard = data as FactCard;
        // Non-null data makes the data window visible and loads the marker from the card's first
        // tag; null hides the window, and Show is still called in both cases.
        if (data != null)
        {
            ShowDataWindow(true);
            SetDeckMarker(factCard.tags[0]);
        }
        else
        {
            ShowDataWindow(false);
        }
        Show(factCard, null);
    }

    public void SetHandleDeckMarkerGeted(System.Action<Sprite> onSpriteGetted)
    {
        // Handlers are added with += and never removed here, so each call adds one more
        // subscriber.
        deckMarker.OnSpriteGetted += onSpriteGetted;
    }

    protected virtual void SetDeckMarker(string theme)
    {
        // The marker is optional, so a view without a DeckImage skips loading it.
        if (deckMarker != null)
        {
            deckMarker.SetImage(theme);
        }
    }

    protected void SetMarkerTooltip()
    {
        // The tooltip is the localized prefix followed by the localized deck name, taken from the
        // card's first tag and wrapped in «».
        toolTipMarker.SetCardNameToToolTip(LanguageControl.languagecontrol.GetbyIndex(FACT_FROM) + " «" +
                                           LanguageControl.languagecontrol.GetbyIndex(TagRepository.Instance.DeckSounds[_factCard.tags[0]]) + "»");
    }
}
