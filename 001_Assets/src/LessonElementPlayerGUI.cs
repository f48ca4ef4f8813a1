/*
 * Drives one lesson element slot in the lesson player. It renders the element's content and sends
 * clicks to the GUI that matches the element type. It also manages the lock, completion and unlock
 * visuals. The lock and completion checks read currentPositionInLesson, which SetPositionElement
 * sets, and ask LessonPlayerController whether elements are complete. Visual changes can be spaced
 * out with UniTask delays so that the mask, the marker and the unlock effect change in sequence.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class LessonElementPlayerGUI : LessonElementGUI
{
    [SerializeField]
    private GameObject completeThisElement;

    [SerializeField]
    private GameObject lockedElement;

    [SerializeField] private Image lockedMarker;
    
    [SerializeField]
    private GameObject lockObj;

    [SerializeField]
    private GameObject completeEffects;

    [SerializeField] private Sprite testMarker;
    [SerializeField] private Sprite testRequestMarker;
    [SerializeField] private Sprite factRequestMarker;

    [SerializeField] private GameObject unLockEffect;

    [SerializeField] private Animator lockAnimator;

    /// <summary>
    /// Hashed once here so SetBool does not hash the parameter name again on every shake.
    /// </summary>
    private static readonly int Shake = Animator.StringToHash("Shake");

    public override void SetData(object data)
    {
        InitElement(data);
        // withAnim is false here, so the lock mask and marker change at once, and any running
        // completion effect is turned off.
        SetVisibleElement(data != null, false);
        HideCompleteEffect();
    }

    protected override void SetContent(LessonElementCardGUI card, CardsAppSchoolTestGUI test, LessonElementFactRequestGUI factRequest, LessonElementTestRequestGUI testRequestGui, LessonElementPupilSlideGUI pupilSlideGUI)
    {
        if (elementData != null)
        {
            // Image extensions are refreshed before the base class renders, so the content GUIs
            // receive the updated image list.
            UpdateImagesExtensions();
        }
        base.SetContent(card, test, factRequest, testRequestGui, pupilSlideGUI);
    }

    protected void UpdateImagesExtensions()
    {
        // Elements without images are left unchanged.
        if (elementData.images == null)
        {
            return;
        }
        elementData.UpdateImages(PictureRepository.UpdateImagesExtensions(elementData.images));
    }

    public override void OnClick()
    {
        // Selection goes through the controller by lesson position, not by element data.
        LessonPlayerController.Instance.SetCurrentLessonElement(currentPositionInLesson);
    }

    public void ClickOnData()
    {
        if (elementData == null)
        {
            return;
        }

        // Unknown types are ignored. For tests, the test is started before its finish callback is
        // registered.
        switch (elementData.type)
        {
            case "Fact":
                cardGui.OnClickFact();
                break;
            case "Test":
                testGui.StartTestFromLessonGui();
                testGui.SetFinishTestCallback();
                break;
            case "FactRequest":
                factRequestGui.OnClick();
                break;
            case "TestRequest":
                testRequestGui.OnClick();
                break;
            case "PupilSlide":
                pupilSlideGUI.OnClick();
                break;
        }
    }

    public void ShowCompleteThisElement(int index)
    {
       // Shown only when index is this slot's position and the controller reports that element
       // complete. The same call hides the marker on every other slot.
       completeThisElement.SetActive(currentPositionInLesson == index && LessonPlayerController.Instance.CompleteLessonElement(index));
    }

    public override void SetPositionElement(int position)
    {
        currentPositionInLesson = position;
    }

    public void SetVisibleElement(bool visible, bool withAnim)
    {
        // The slot is locked when it is visible, the lesson uses "StrictPlayer", it is not the
        // first slot, and the previous element is not complete. For example, slot 3 stays locked
        // until element 2 completes, while slot 0 is never locked.
        var isNeedLocked = visible && LessonPlayerController.PlayingLesson?.PlayerType == "StrictPlayer" && currentPositionInLesson != 0 && !LessonPlayerController.Instance.CompleteLessonElement(currentPositionInLesson - 1);
        
        lockObj.SetActive(isNeedLocked);
        SetActiveBlackMasks(isNeedLocked, withAnim);
    }

    /// <summary>
    /// With withDelay, the mask and marker change after 1000 ms and the unlock effect is hidden 500
    /// ms later, so the effect stays visible for about 1.5 s. Without it, all three change at once.
    /// </summary>
    private async void SetActiveBlackMasks(bool lockedShow, bool withDelay)
    {
        if (withDelay)
        {
            await UniTask.Delay(1000);
        }
        lockedElement.SetActive(lockedShow);
        SetLockedMarkerImage(lockedShow);
        if (withDelay)
        {
            await UniTask.Delay(500);
        }
        HideUnLockEffect();
    }

    private void SetLockedMarkerImage(bool lockedShow)
    {
        GetCurrentElementMarker((sprite) =>
        {
            lockedMarker.sprite = sprite;
            // The marker shows only when the slot is locked and a sprite exists, so element types
            // without a marker show none.
            lockedMarker.gameObject.SetActive(lockedShow && sprite != null);
        });
    }

    /// <summary>
    /// Returns the marker through a callback because a fact's deck marker may not be available yet.
    /// </summary>
    private void GetCurrentElementMarker(System.Action<Sprite> onSpriteGeted)
    {
        if (elementData == null)
        {
            onSpriteGeted(null);
            return;
        }

        switch (elementData.type)
        {
            case "Fact":
                var deckMarker = cardGui.DeckMarker;
                if (deckMarker != null)
                {
                    onSpriteGeted(deckMarker);
                }
                else
                {
                    // Deferred: cardGui keeps the callback and delivers the marker later.
                    cardGui.SetHandleDeckMarkerGeted(onSpriteGeted);
                }

                break;
            case "Test":
                onSpriteGeted(testMarker);
                break;
            case "FactRequest":
                onSpriteGeted(factRequestMarker);
                break;
            case "TestRequest":
                onSpriteGeted(testRequestMarker);
                break;
            // PupilSlide and any unknown type get null, which hides the lock marker.
            default:
                onSpriteGeted(null);
                break;
        }
    }

    public async void ShowCompleteEffect()
    {
        AudioManager.instance.Play("Mission Complete");
        completeEffects.SetActive(true);
        // The effects stay on for one second.
        await UniTask.Delay(1000);
        HideCompleteEffect();
    }

    public void HideCompleteEffect()
    {
        completeEffects.SetActive(false);
    }

    public void ShowUnlockEffect()
    {
        AudioManager.instance.Play("Card lock open");
        unLockEffect.SetActive(true);
    }

    public void HideUnLockEffect()
    {
        unLockEffect.SetActive(false);
    }

    public async void ClickOnLockElement()
    {
        // The locked-element line is skipped while that NPC is already talking, so the speech does
        // not overlap. The sound and the shake always play.
        if (!QuestController.GetNPC("norlalin").IsTalkingNow)
        {
            PupilLessonPlayerController.Instance.SayLockedElement();
        }
        AudioManager.instance.Play("Negative sound");
        // Shake stays true for one second and is then reset, so a later click can trigger it
        // again.
        lockAnimator.SetBool(Shake, true);
        await UniTask.Delay(1000);
        lockAnimator.SetBool(Shake, false);
    }
}
