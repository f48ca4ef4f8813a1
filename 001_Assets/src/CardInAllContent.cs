/*
 * Card cell that shows one fact card in a content listing and lets the user add it to the current
 * lesson. SetData takes the data as a fact card and fills, in turn, the add-button state,
 * tooltips, picture, truncated text and in-lesson marker. The picture arrives through a repository
 * callback, which is also where content hidden by SetNullData is shown again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardInAllContent : BaseCardGUI
{
    [SerializeField] protected CardToolTipHolder toolTipSpeech;
    [SerializeField] protected CardToolTipHolder toolTipFactName;
    [SerializeField] protected Text contentText;
    [SerializeField] protected Button addToLesson;
    [SerializeField] protected GameObject inLessonMarker;
    /// <summary>
    /// Character limit for the inline speech text; anything longer is cut and the full text is left
    /// to the speech tooltip.
    /// </summary>
    protected const int MAX_SYMBOLS_COUNT = 100;

    public override void SetData(object data)
    {
        base.SetData(data);
        if (data == null)
        {
            return;
        }

        _factCard = data as FactCard;
        SetInteractAddToLesson();
        SetToolTipsTexts();
        SetImage();
        SetFactText();
        ShowInLessonMarker(CardsAppLessonsController.Instance.CurrentLesson.ContainsFactInLesson(_factCard));
    }

    public override void SetNullData()
    {
        base.SetNullData();
        SetInteractAddToLesson();
        EnableContent(false);
        ShowInLessonMarker(false);
    }

    protected virtual void EnableContent(bool enable)
    {
        fact.enabled = enable;
        contentText.enabled = enable;
    }

    protected virtual void ShowInLessonMarker(bool show)
    {
        inLessonMarker.SetActive(show);
    }

    public override void SetImage()
    {
        // Content is enabled only inside the callback, so after SetNullData the picture and text
        // stay hidden until a sprite is available.
        PictureRepository.Instance.TryGetAndPut(_factCard.image, PictureRepository.GetFactPicturePath(_factCard.image),
            cachedPicture =>
            {
                EnableContent(true);
                SetFactSprite(cachedPicture.sprite);
            },
            fact);
    }

    public virtual void SetInteractAddToLesson()
    {
        // The button is disabled once the lesson reports that its element limit is exceeded.
        addToLesson.interactable = !CardsAppLessonsController.Instance.ExceededMaxLessonElements;
    }

    protected virtual void SetToolTipsTexts()
    {
        toolTipSpeech.SetCardNameToToolTip(LanguageControl.languagecontrol.GetbyIndex(_factCard.speech));
        toolTipFactName.SetCardNameToToolTip(_factCard.LabelAfterFilter());
    }

    protected virtual void SetFactText()
    {
        string speech = LanguageControl.languagecontrol.GetbyIndex(_factCard.speech);
        // Example: a 130-character speech shows its first 100 characters plus "..." and enables
        // the speech tooltip; a speech of exactly 100 characters is shown whole with the tooltip
        // off.
        if (speech.Length > MAX_SYMBOLS_COUNT)
        {
            contentText.text = speech.Substring(0, MAX_SYMBOLS_COUNT) + "...";
            toolTipSpeech.enabled = true;
        }
        else
        {
            contentText.text = speech;
            toolTipSpeech.enabled = false;
        }
    }

    public virtual void AddToLesson()
    {
        ShowInLessonMarker(true);
        // Builds a lesson element of type "Fact" from the card id, its first tag and its single
        // image, so the card must have at least one tag.
        var picturesData = new SerializablePicturesData(_factCard._id, "Fact", _factCard.tags[0], new List<string> {_factCard.image}, null, null);
        CardsAppLessonsController.Instance.AddElementToLesson(picturesData);
        // The add buttons are refreshed after the add because the element count behind
        // ExceededMaxLessonElements has just grown.
        AllCardsContentController.Instance.UpdateAddToLessonButs();
    }

    public virtual void PlaySpeech()
    {
        QuestController.ShutUpEveryoneNPC();
        // Any talking NPC is silenced first so the card's speech key is not spoken over another
        // line.
        QuestController.GetNPC("norlalin").Say(_factCard.speech);
    }
}
