/*
 * Drives a lesson element's control panel: the add, remove, move-to-end and move-to-top buttons,
 * their enabled state, and the tooltips explaining why a move is disabled. On Awake the panel
 * turns its enum type into a string key, wires the tooltip texts and registers with
 * LessonManageGUIController under that key. LinkLessonElement supplies two callbacks: one returns
 * the element's data and one tells whether the linked window is open. Every button action and
 * state check reads the element through these callbacks and hands it to CardsAppLessonsController.
 * SetUpDelegates supplies the callback that runs after an element is removed or moved.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class LessonManageGUI : MonoBehaviour
{
    /// <summary>
    /// Holds the two callbacks a panel uses to reach its element; NullifyLinks drops both so the
    /// holder no longer references them.
    /// </summary>
    public class LessonManageData
    {
        Func<SerializablePicturesData> elementData;

        Func<bool> linkedWindowActiveSelf;

        public Func<SerializablePicturesData> ElementData => elementData;

        public Func<bool> LinkedWindowActiveSelf => linkedWindowActiveSelf;

        public LessonManageData(Func<SerializablePicturesData> elementData, Func<bool> linkedWindowActiveSelf)
        {
            this.elementData = elementData;
            this.linkedWindowActiveSelf = linkedWindowActiveSelf;
        }

        public void NullifyLinks()
        {
            elementData = null;
            linkedWindowActiveSelf = null;
        }
    }

    public enum GUIType
    {
        Fact,
        Test,
        FactRequest,
        TestRequest,
        PupilSlide
    }

    /// <summary>
    /// Same text as the enum member name; it is the key the controller stores this panel under.
    /// </summary>
    public string ThisGUIType { get; private set; }

    public Vector3 ControlPanelPosition => controlPanel.transform.position;

    public bool GuiActiveSelf => controlPanel.activeSelf;

    [SerializeField]
    protected GUIType guiType;

    [SerializeField]
    protected GameObject controlPanel = null;

    [SerializeField]
    protected Button addElementButton = null;

    [SerializeField]
    protected Button removeElementButton = null;

    [SerializeField]
    protected Button moveToEndElementButton = null;

    [SerializeField]
    protected Button moveToTopElementButton = null;

    [SerializeField]
    protected IncapsulateToolTipHolder moveToEndToolTip = null;

    [SerializeField]
    protected IncapsulateToolTipHolder moveToTopToolTip = null;

    /// <summary>
    /// Run after remove and after both moves, not after add.
    /// </summary>
    protected Action AfterChangeLesson;

    protected LessonManageData lessonManageData;

    /// <summary>
    /// Localization keys passed to LanguageControl for the disabled-move tooltips.
    /// </summary>
    const string FIRST_ELEMENT_DISABLE_TEXT = "interface_label_463";

    const string LAST_ELEMENT_DISABLE_TEXT = "interface_label_462";

    const string NOT_CONTAINS_DISABLE_TEXT = "interface_label_461";

    protected void Awake()
    {
        // Must run before registration, because AddLessonGUI keys its dictionary by ThisGUIType.
        SetGUIType();

        SetTextToolTipsButtons();

        StartCoroutine(AddThisGUIToController());
    }

    protected void OnDestroy() => lessonManageData?.NullifyLinks();

    protected void SetGUIType()
    {
        switch (guiType)
        {
            case GUIType.Fact:
                ThisGUIType = "Fact";
                break;

            case GUIType.Test:
                ThisGUIType = "Test";
                break;

            case GUIType.FactRequest:
                ThisGUIType = "FactRequest";
                break;

            case GUIType.TestRequest:
                ThisGUIType = "TestRequest";
                break;

            case GUIType.PupilSlide:
                ThisGUIType = "PupilSlide";
                break;
        }
    }

    protected IEnumerator AddThisGUIToController()
    {
        // Registration waits on a CustomWaitForBoolean over whether the controller Instance is
        // null before it calls AddLessonGUI.
        yield return
            new CustomWaitForBoolean(() => LessonManageGUIController.Instance == null);

        LessonManageGUIController.Instance.AddLessonGUI(this);
    }

    public void LinkLessonElement(
        Func<SerializablePicturesData> dataFunc, Func<bool> linkedWindow) =>
        lessonManageData = new LessonManageData(dataFunc, linkedWindow);

    /// <summary>
    /// The base version stores only the change callback; overrides also receive the interactivity
    /// and position callbacks.
    /// </summary>
    public virtual void SetUpDelegates(
        Action afterChangeLesson , 
        Func<bool> interactButtons = null,
        Func<int> positionInLesson = null) => 
        AfterChangeLesson = afterChangeLesson;

    public virtual void ShowCardsAppSchoolUI(bool show) => controlPanel.SetActive(show);



    public virtual void SetInteractableButtons()
    {
        // Skips the update when no element is linked, or when the linked-window callback returns
        // false or is missing, since a null result is not equal to true.
        if (lessonManageData == null || lessonManageData.LinkedWindowActiveSelf?.Invoke() != true)
            return;

        SetInteractableAddButton();
        SetInteractableRemoveButton();
        SetInteractableMoveToEnd();
        SetInteractableMoveToTop();
    }

    protected virtual void SetInteractableAddButton() =>
        CardsAppLessonsController.Instance
            .SetInteractableAddButton(addElementButton, true);

    protected void SetInteractableRemoveButton() =>
        CardsAppLessonsController.Instance
            .SetInteractableRemoveButton(removeElementButton, lessonManageData.ElementData?.Invoke(), true);

    protected void SetInteractableMoveToEnd() =>
        CardsAppLessonsController.Instance
            .SetInteractableMoveToEnd(moveToEndElementButton, lessonManageData.ElementData?.Invoke(), true);

    protected void SetInteractableMoveToTop() =>
        CardsAppLessonsController.Instance
            .SetInteractableMoveToTop(moveToTopElementButton, lessonManageData.ElementData?.Invoke(), true);



    /// <summary>
    /// Uses the same guard as SetInteractableButtons; every button is then switched off with no
    /// element data.
    /// </summary>
    public virtual void DisableCorrectedButtons()
    {
        if (lessonManageData == null || lessonManageData.LinkedWindowActiveSelf?.Invoke() != true)
            return;

        DisableAddButton();
        DisableRemoveButton();
        DisableMoveToEnd();
        DisableMoveToTop();
    }

    public void DisableAddButton() =>
        CardsAppLessonsController.Instance
            .SetInteractableAddButton(addElementButton, false);

    public void DisableRemoveButton() =>
        CardsAppLessonsController.Instance
            .SetInteractableRemoveButton(removeElementButton, null, false);

    public void DisableMoveToEnd() =>
        CardsAppLessonsController.Instance
            .SetInteractableMoveToTop(moveToEndElementButton, null, false);

    public void DisableMoveToTop() =>
        CardsAppLessonsController.Instance
            .SetInteractableMoveToTop(moveToTopElementButton, null, false);



    /// <summary>
    /// LinkLessonElement must have run first, because lessonManageData is dereferenced without a
    /// check; a missing element callback passes null on.
    /// </summary>
    public virtual void AddElementToLesson() =>
        CardsAppLessonsController.Instance.AddElementToLesson(lessonManageData.ElementData?.Invoke());

    public virtual void RemoveElementFromLesson()
    {

        CardsAppLessonsController.Instance.RemoveElementFromLesson(lessonManageData.ElementData?.Invoke());

        AfterChangeLesson?.Invoke();
    }

    public virtual void MoveElementToEnd()
    {
        CardsAppLessonsController.Instance.MoveElementToEnd(lessonManageData.ElementData?.Invoke());

        AfterChangeLesson?.Invoke();
    }

    public virtual void MoveElementToTop()
    {
        CardsAppLessonsController.Instance.MoveElementToTop(lessonManageData.ElementData?.Invoke());

        AfterChangeLesson?.Invoke();
    }

    /// <summary>
    /// Chooses the key by membership. An element already in the current lesson cannot move up
    /// because it is first; otherwise it cannot move because it is not in the lesson.
    /// </summary>
    protected virtual string MoveToTopDisableText => LanguageControl.languagecontrol.GetbyIndex(
            CardsAppLessonsController.Instance.CurrentLesson.ContainsLessonElement(lessonManageData.ElementData?.Invoke()) ?
            FIRST_ELEMENT_DISABLE_TEXT : 
            NOT_CONTAINS_DISABLE_TEXT);

    protected virtual string MoveToEndDisableText => LanguageControl.languagecontrol.GetbyIndex(
        CardsAppLessonsController.Instance.CurrentLesson.ContainsLessonElement(lessonManageData.ElementData?.Invoke()) ?
        LAST_ELEMENT_DISABLE_TEXT : 
        NOT_CONTAINS_DISABLE_TEXT);

    protected virtual void SetTextToolTipsButtons()
    {
        // Texts are passed as lambdas, so each is worked out from the lesson's state when the
        // tooltip asks for it, not at Awake.
        moveToEndToolTip.SetDisableText(() => MoveToEndDisableText);
        moveToTopToolTip.SetDisableText(() => MoveToTopDisableText);
    }
}
