/*
 * Shows a card in the lesson-building school view. SetData unpacks a CardGUIData and shows its
 * card face up whatever its state, without locks, grey effects or frames, and sets a tooltip with
 * the card's label. Clicking plays the fact with the school UI visible and records it as fully
 * listened or only seen. The quick-add interface either appends the card to the lesson or plays
 * it.
 */
using System.Collections.Generic;
using Assets.Scripts.Quests;
using UnityEngine;

public class AppCardsSchoolGUI : CardGUI, IQuickAddToLesson
{
    [SerializeField]
    private CardToolTipHolder toolTip; 

    public override void SetData(object data)
    {
        // Data that is not a CardGUIData, or is null, hides the data window and shows nothing.
        var generateFor = data as CardGUIData;
        ShowDataWindow(generateFor != null);
        if (generateFor == null) return;
        PositionInDataElements = generateFor.ViewDataElementsPosition;
        Show(generateFor.Card, generateFor.SpriteShadowDeck);
    }

    public override void Show(FactCard factCard, Sprite shadowDeck = null, bool afterForgot = false)
    {
        // A null card is ignored, and the tooltip is set only after BaseShow.
        if (factCard == null) return;
        BaseShow(factCard, shadowDeck, afterForgot);
        SetToolTipText();
    }

    protected override void InstallStateForCard(CardsState state, Sprite shadowDeck, bool afterForgot = false)
    {
        // The state is ignored: every card is revealed.
        InstallSprites(shadowDeck);
        ShowTheCard();
    }

    protected override void InstallSprites(Sprite shadowDeck)
    {
        SetImage();
    }

    public override void OnClickFact()
    {
        factEventDetails = new FactEventDetails(_factCard._id);
        LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(true);
        // Hides the school UI when the fact ends, then logs a full listen if it finished on its
        // own and a view otherwise.
        _callbackAfterFact += delegate(bool autoHide)
        {
            LessonManageGUIController.Instance.GUIByType("Fact").ShowCardsAppSchoolUI(false);
            if (autoHide)
            {
                factEventDetails.FullListenFact();
            }
            else
            {
                factEventDetails.SeenFact();
            }
        };

        StartPlayFactInQuestGui();
    }

    public void AddToLesson()
    {
        AddCardToLesson();
    }

    public void NotAddToLesson()
    {
        OnClickFact();
    }

    private void AddCardToLesson()
    {
        // Returns without adding when the lesson is full; the element uses the first tag and the
        // card's single image.
        if (CardsAppLessonsController.Instance.ExceededMaxLessonElements) return;
        CardsAppLessonsController.Instance.AddElementToLesson(new SerializablePicturesData(_factCard._id, "Fact", _factCard.tags[0], new List<string>
        {
            _factCard.image
        }));
    }

    protected override void ShowTheCard(System.Action callback = null)
    {
        fact.gameObject.SetActive(true);
        callback?.Invoke();
    }

    /// <summary>
    /// Empty overrides, so these steps do nothing for this card.
    /// </summary>
    protected override void StateGreyEffectsForFact(bool state, bool afterForgot)
    {
    }

    protected override void DisableFrames()
    {
    }

    protected override void ClosedStateFact(int lockIndex)
    {
    }

    public override void NoInternetMarkerDisable(bool disable)
    {
    }

    protected void SetToolTipText()
    {
        // The tooltip holder is optional; without it no label is set.
        if(toolTip!=null)
            toolTip.SetCardNameToToolTip(_factCard.LabelAfterFilter());
    }
}
