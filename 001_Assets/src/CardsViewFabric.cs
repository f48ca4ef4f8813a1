/*
 * Generic middle layer that implements the view hooks of CardsViewBase over CardsInView, the list
 * of live card components of type T. Each search finds cards by their _factCard id, speech or
 * state, then asks the card to redraw, open or change its frame. Cards with no _factCard are
 * skipped by every search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class CardsViewFabric<T> : CardsViewBase where T : CardGUI
{
    public readonly List<T> CardsInView = new List<T>();

    /// <summary>
    /// True while any visible card has its click animator enabled.
    /// </summary>
    public override bool ClickAnimatorsState => CardsInView.Any(card => card.clickAnimatorEnabled);

    public abstract List<string> Decks { get; }

    public abstract void Show(bool state);

    public override void InstallGoldFrameForCurrentTag()
    {
        CardsInView.ForEach(card =>
        {
            if (card._factCard != null) card.ChangeFrame(card._factCard.quantity);
        });
    }

    public override void SetSpeedAnimationsCards(bool showAnimations)
    {
        foreach (var card in CardsInView)
        {
            card.SetSpeedAnimations(showAnimations);
        }
    }

    public override CardsState StateById(string id)
    {
        return CardsInView.Find(card => card._factCard != null && card._factCard._id == id)._factCard.state;
    }

    public override void ChangeStateCardAfterListeningForgottenCard()
    {
        // Opens only the first card that belongs to the current theme and is LittleEarned,
        // AlmostEarned or Closed.
        var blockIndex = CardsInView.FindIndex(fact =>
            fact._factCard != null && fact._factCard.tags.Contains(CurrentTheme) &&
            HavePossibilityForgottenTypeOpen(fact._factCard));

        if (blockIndex > -1)
        {
            CardsInView[blockIndex].OpenCardForgottenType();
        }
    }

    public override void ChangeStateFactBySpeech(string speech)
    {
        var i = CardsInView.FindIndex(fact =>
            fact._factCard != null && fact._factCard.speech == speech);

        if (i > -1)
        {
            // The card is redrawn with a fresh FactCard fetched from FactsController, not its own
            // stored copy.
            CardsInView[i].Show(
                FactsController.Instance.GetFactCardById(CardsInView[i]._factCard._id),
                CardsInView[i].ShadowDeck);
        }
    }

    public override void ChangeStateFact(CardsData cardsData, bool afterForgot)
    {
        var i = CardsInView.FindIndex(fact => fact._factCard != null &&
                                              fact._factCard._id == cardsData._id);

        // An id that no visible card carries is ignored.
        if (i <= -1) return;

        // The stored state is updated before Show so the redraw uses it. afterForgot is passed
        // through to the card.
        CardsInView[i]._factCard.UpdateState(cardsData.state);
        CardsInView[i].Show(CardsInView[i]._factCard, CardsInView[i].ShadowDeck, afterForgot);
    }

    public override void SetImageForCurrentViewCards()
    {
        foreach (var card in CardsInView)
        {
            card.SetImage();
        }
    }

    public override bool ExistImageInCurrentView(string imageId)
    {
        // Only cards whose window is showing count as a match.
        return CardsInView.Any(card =>
            card.WindowShowed && card._factCard != null && card._factCard.image == imageId);
    }
}
