/*
 * Extends the lesson management panel with an edit button and a main add button. Whether these
 * buttons can be used comes from a predicate the caller supplies, and the edited position comes
 * from a position function the caller also supplies. SetUpDelegates has to run before
 * SetInteractableButtons or EditLessonElement, because those methods invoke the stored delegates
 * directly. The two buttons swap visibility, so only one of them shows at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditLessonManageGUI : LessonManageGUI
{
    [SerializeField] protected Button editButton;
    [SerializeField] protected Button mainAddButton;
    
    /// <summary>
    /// Both delegates are set only in SetUpDelegates and stay null if no argument is passed for
    /// them there.
    /// </summary>
    private System.Func<bool> InteractEditButtons;
    private System.Func<int>  PositionInLesson;
    
    public override void SetInteractableButtons()
    { 
        // Nothing is refreshed until lesson data is bound; the add, remove and move setters come
        // from the base panel.
        if (lessonManageData == null) return;
        SetInteractableAddButton();
        SetInteractableRemoveButton();
        
        SetInteractableMoveToEnd();
        SetInteractableMoveToTop();
        SetInteractableEdit();
        SetInteractableMainAdd();
    }

    public override void ShowCardsAppSchoolUI(bool show)
    {
        // In this panel the show flag only decides which of the two buttons is visible.
        ShowEditOrBigAddButton(show);
    }

    public override void SetUpDelegates(System.Action afterChangeLesson, System.Func<bool> interactButtons = null, System.Func<int> positionInLesson = null)
    {
        base.SetUpDelegates(afterChangeLesson);
        InteractEditButtons = interactButtons;
        PositionInLesson = positionInLesson;
    }

    protected override void SetInteractableAddButton()
    {
        CardsAppLessonsController.Instance.SetInteractableAddButton(addElementButton, InteractEditButtons());
    }
    
    protected void SetInteractableEdit()
    {
        CardsAppLessonsController.Instance.SetInteractableEdit(editButton, InteractEditButtons());
    }
    
    protected void SetInteractableMainAdd()
    {
        CardsAppLessonsController.Instance.SetInteractableAddButton(mainAddButton, InteractEditButtons());
    }

    public void ShowEditOrBigAddButton(bool show)
    {
        // The edit button and the big add button are always in opposite states.
        editButton.gameObject.SetActive(show);
        mainAddButton.gameObject.SetActive(!show);
    }

    public void EditLessonElement()
    {
        // If the data holder has no ElementData delegate, null is passed as the element data.
        CardsAppLessonsController.Instance.EditLessonElement(PositionInLesson(), lessonManageData.ElementData?.Invoke());
    }
}
