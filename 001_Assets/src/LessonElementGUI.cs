/*
 * One row of the lesson editor list. It holds a copy of a lesson element and sends it to one of
 * five sub-views chosen by its type string: "Fact", "Test", "FactRequest", "TestRequest" or
 * "PupilSlide". The row also exposes move, delete, add-here, record-from-here, click, sound and
 * drag actions, which act on the lesson through CardsAppLessonsController at
 * currentPositionInLesson. Request and slide sub-views take the position when SetData runs, so a
 * later SetPositionElement does not reach them until the data is bound again. Any other type
 * string clears all sub-views and shows nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UniRx.Async;
using System.Linq;

public class LessonElementGUI : DataBinded, IPointerEnterHandler
{
    [SerializeField] protected LessonElementCardGUI cardGui;
    [SerializeField] protected CardsAppSchoolTestGUI testGui;
    [SerializeField] protected LessonElementFactRequestGUI factRequestGui;
    [SerializeField] protected LessonElementTestRequestGUI testRequestGui;
    [SerializeField] protected LessonElementPupilSlideGUI pupilSlideGUI;
    
    [SerializeField] protected GameObject addElementToPosition;
    [SerializeField] protected GameObject playCustomSound;
    [SerializeField] protected Button moveToTopButton;
    [SerializeField] protected Button moveToEndButton;
    [SerializeField] protected Button deleteButton;

    /// <summary>
    /// Raised on pointer hover with this row as the argument, so listeners know which row the
    /// pointer entered.
    /// </summary>
    [SerializeField] protected UnityEvent<LessonElementGUI> OnPointerEnterEvent = new UnityEvent<LessonElementGUI>();
    
    [SerializeField] protected DragObject dragLessonElement;

    /// <summary>
    /// Holds the hide action for the last drop pointer shown, so the next drag step can hide it
    /// first.
    /// </summary>
    private System.Action hideDragPointer;

    /// <summary>
    /// A copy made by CardsAppLessonsController, not the instance passed to SetData.
    /// </summary>
    public SerializablePicturesData elementData { get; protected set; }
    public int currentPositionInLesson { get; protected set; }
    
    public override void SetData(object data)
    {
        // Content is built first, and then the add button is shown or hidden based on the lesson
        // size.
        InitElement(data);
        ShowAddElementButton();
    }
    
    public override void SetNullData()
    {
        base.SetNullData();
        ResetData();
    }

    protected virtual void InitElement(object data)
    {
        // The copy is made before base binding and before SetContent, because both depend on
        // elementData.
        elementData = data == null
            ? null
            : CardsAppLessonData.CopyHiddenDataAndInstantiate(data as SerializablePicturesData);
        base.SetData(data);
        SetContent(cardGui, testGui, factRequestGui, testRequestGui, pupilSlideGUI);
    }

    public void UpdatePictures()
    {
        // Only the four image-based types are refreshed; PupilSlide and unknown types are left as
        // they are.
        if (elementData == null) return;
        switch (elementData.type)
        {
            case "Fact": cardGui.SetImage(); break;
            case "Test": testGui.SetImages(); break;
            case "FactRequest": factRequestGui.SetFactImage(); break;
            case "TestRequest": testRequestGui.SetImages(); break;
        }
    }

    /// <summary>
    /// Clears the element and all five sub-views; unlike SetContent, this assumes every sub-view is
    /// assigned.
    /// </summary>
    public override void ResetData()
    {
        elementData = null;
        cardGui.SetData(null);
        testGui.SetData(null);
        factRequestGui.SetData(null);
        testRequestGui.SetData(null);
        pupilSlideGUI.SetData(null);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEnterEvent.Invoke(this);
    }

    protected virtual void SetContent(LessonElementCardGUI card, CardsAppSchoolTestGUI test, LessonElementFactRequestGUI factRequest, LessonElementTestRequestGUI testRequestGui, LessonElementPupilSlideGUI pupilSlideGUI)
    {
        // Every sub-view is cleared first, so a reused row never keeps the previous element's
        // content, even when the new element is null.
        card?.SetData(null);
        test?.SetData(null);
        factRequest?.SetData(null);
        testRequestGui?.SetData(null);
        pupilSlideGUI?.SetData(null);

        if (elementData == null) return;
        switch (elementData.type)
        {
            case "Fact":
                SetFactContent(card); break;
            case "Test":
                ShowPlayCustomSound(false);
                TestData data = TestsRepository.Instance.GetTestById(elementData._id);
                // If the repository has no test with this id, a placeholder test for the same id
                // is shown.
                test.SetData(data ?? TestsRepository.Instance.GetUnknownTest(elementData._id));
                break;
            case "FactRequest":
                SetFactRequestContent(factRequest); break;
            case "TestRequest":
                // The sound button appears only when the first sound entry exists and is not
                // empty.
                ShowPlayCustomSound(elementData.sounds != null && elementData.sounds.Any() && !string.IsNullOrEmpty(elementData.sounds[0]));
                testRequestGui.SetData(new LessonElementTestRequestGUI.TestRequestGUIData(elementData as SerializablePicturesData<TestRequestData>, currentPositionInLesson)); break;
            case "PupilSlide":
                ShowPlayCustomSound(elementData.sounds != null && elementData.sounds.Any() && !string.IsNullOrEmpty(elementData.sounds[0]));
                pupilSlideGUI.SetData(new LessonElementPupilSlideGUI.PupilSlideGUIData(elementData as SerializablePicturesData<PupilSlideData>, currentPositionInLesson)); break;
        }
    }

    protected virtual void SetFactContent(LessonElementCardGUI card)
    {
        FactsController controller = FactsController.Instance;
        string id = elementData._id;
        // If the fact id is not known, a placeholder card for that id is shown.
        FactCard factCard = controller.GetFactCardById(id) ?? controller.GetUnknownFact(id);
        ShowPlayCustomSound(false);
        card.SetData(factCard);
    }

    protected virtual void SetFactRequestContent(LessonElementFactRequestGUI factRequest)
    {
        ShowPlayCustomSound(elementData.sounds != null && elementData.sounds.Any() && !string.IsNullOrEmpty(elementData.sounds[0]));
        // The sub-view receives its own copy of the element together with the position held at
        // this moment.
        factRequest.SetData(new LessonElementFactRequestGUI.FactRequestGUIData(elementData, currentPositionInLesson));
    }

    private void ShowAddElementButton()
    {
        // The add-here button is hidden once the lesson has reached its element limit.
        addElementToPosition.SetActive(!CardsAppLessonsController.Instance.ExceededMaxLessonElements);
    }

    protected virtual void ShowPlayCustomSound(bool active)
    {
        if (playCustomSound != null)
        {
            playCustomSound.SetActive(active);
        }
    }

    public void SetInteractableMoveButs(bool show)
    {
        // Example: at position 0, move-to-top is disabled; in a 4-element lesson, position 3 gives
        // 4 > 4, so move-to-end is disabled.
        moveToTopButton.interactable = show && currentPositionInLesson > 0;
        moveToEndButton.interactable =
            show && CardsAppLessonsController.Instance.ObjectsInLessonCount > currentPositionInLesson + 1;
    }

    public void SetInteractableDelete(bool interact)
    {
        deleteButton.interactable = interact;
    }

    public void SetChangingElementInteract(bool interact)
    {
        SetInteractableMoveButs(interact);
        SetInteractableDelete(interact);
    }

    public void EnableDragObject(bool enable)
    {
        dragLessonElement.enabled = enable;
    }

    public virtual void SetPositionElement(int position)
    {
        currentPositionInLesson = position;
    }

    public void RemoveElementFromLesson()
    {
        CardsAppLessonsController.Instance.RemovePositionInLesson(currentPositionInLesson);
    }

    public void ElementMoveToTop()
    {
        CardsAppLessonsController.Instance.MoveElement(currentPositionInLesson, true);
    }

    public void ElementMoveToEnd()
    {
        CardsAppLessonsController.Instance.MoveElement(currentPositionInLesson, false);
    }

    public void StartRecordFromThisPosition()
    {
        // The next recorded element will be placed at this row's position before recording mode
        // starts.
        CardsAppLessonsController.Instance.SetPositionNextElement(currentPositionInLesson);
        CardsAppSchoolController.Instance.HidePreviousWindow();
        CardsAppSchoolController.Instance.BaseStartRecordMode();
    }

    public override void OnClick()
    {
        // The controller is told which position is playing before the click is passed to the
        // matching sub-view.
        CardsAppLessonsController.Instance.SetPlayingElementPosition(currentPositionInLesson);
        OnClickToDataHolder();
    }
    
    public async virtual void PlayCustomSound()
    {
        // Plays the first sound, and when playback ends, clears the click callback. After 300 ms,
        // a click callback is registered that stops the speech, so the next click ends playback.
        SpeechCashe.speechCashe.Play(elementData.sounds[0], null, fullListening => QuestSceneClickController.Instance.NullifyCallbackAfterClick());
        await UniTask.Delay(300);
        QuestSceneClickController.Instance.SetCallbackAfterClick(() => SpeechCashe.speechCashe.Stop());
    }
    
    public void ClickSound()
    {
        AudioManager.ClickSound();
    }
    
    private void OnClickToDataHolder()
    {
        // A type that matches none of the five cases makes the click do nothing beyond setting the
        // playing position.
        switch (elementData.type)
        {
            case "Fact":
                cardGui.OnClick(); break;
            case "Test":
                testGui.OnClick(); break;
            case "FactRequest":
                factRequestGui.OnClick(); break;
            case "TestRequest":
                testRequestGui.OnClick(); break;
            case "PupilSlide":
                pupilSlideGUI.OnClick(); break;
        }
    }

    public void EndDragForced()
    {
        dragLessonElement.EndDragForced();
    }
    
    protected void SetDragAction()
    {
        SetStartDragAction();
        SetOnDragAction();
        SetEndDragAction();
    }
    
    protected virtual void SetStartDragAction()
    {
        dragLessonElement.SetStartDragAction(() =>
        {
            // At drag start, the controller records which position is being dragged.
            CardsAppLessonsController.Instance.SetDraggableElementIndex(currentPositionInLesson);
        });
    }
    
    protected virtual void SetOnDragAction()
    {
        dragLessonElement.SetOnDragAction(eventData =>
        {
            // Any previously shown pointer is hidden on every drag step, so at most one drop
            // pointer is visible.
            hideDragPointer?.Invoke();
            if (eventData.pointerCurrentRaycast.gameObject != null)
            {
                if (eventData.pointerCurrentRaycast.gameObject.TryGetComponent(out PlaceForDropLessonElement placeForDrop))
                {
                    // Example: for the element at position 2, a drop place at 2 shows nothing, and
                    // an insert place at 3 also shows nothing because it is the slot right after
                    // the element; a non-insert place at 3 does show the pointer.
                    if (currentPositionInLesson != placeForDrop.PlacePosition)
                    {
                        if (!placeForDrop.InsertToPosition || currentPositionInLesson + 1 != placeForDrop.PlacePosition)
                        {
                            placeForDrop.ShowPointer();
                            hideDragPointer = () => placeForDrop.HidePointer();
                        }
                    }
                }
            }
        });
    }

    protected virtual void SetEndDragAction()
    {
        dragLessonElement.SetEndDragAction(() =>
        {
            // The dragged index is cleared when the drag ends, whether or not anything was
            // dropped.
            CardsAppLessonsController.Instance.ResetDraggableElementIndex();
        });
    }
}
