/*
 * A Unity controller for the lesson editor screen that switches windows, toolbar toggles, warning
 * dialogs, moderator reject and publish panels and the positions of two NPCs, mostly from the
 * state of CardsAppLessonsController.Instance. Navigation runs through RegisterOpeningWindow,
 * which updates the currentWindow struct, logs In and Out events, pushes onto windowsTree and
 * raises openNextWindow, whose ShowObjects subscriber refreshes button states. BackButtonOnClick
 * reverses this: it hides the top window, pops it and shows the new top. Start waits for scene
 * loading to finish before it links handlers, opens StartWindow and caches the NPC transforms, so
 * methods that move NPCs depend on Start having completed. The confirm buttons of the overwrite,
 * delete, reject and publish dialogs each drop their listeners before a new action is bound, so
 * only the latest action runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Authorization;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Unity.VectorGraphics;
using UnityEngine.Video;
using System.Linq;
using WindowTree;
using Scripts.CL.UI;


public class CardsAppSchoolController : ContentController
{
    [Header("Cards app school GUI")]
    [Header("Backgrounds"), SerializeField]
    private GameObject startWindowBackground;
    [SerializeField]
    private GameObject saveWindowBackground;
    
    [Header("Windows"), SerializeField]
    private GameObject startWindow;
    [SerializeField]
    private GameObject saveWindow;
    [SerializeField]
    private GameObject logoViewWindow;
    [SerializeField]
    private GameObject maxElementsInLessonWarning;
    [SerializeField]
    private GameObject mainWarningWindow;
    [SerializeField]
    private GameObject successSaveWindow;
    [SerializeField]
    private GameObject successCopyWindow;
    [SerializeField]
    private GameObject unSavingLessonBeforeExit;
    [SerializeField]
    private GameObject unSavingLessonBeforeOverWrite;
    [SerializeField]
    private GameObject warningDeleteLesson;
    [SerializeField]
    private Canvas toolBar;

    [SerializeField] 
    private RequestInfoView requestInfoView;
    [SerializeField] 
    private RequestInfoView requestInfoViewExit;
    
    [SerializeField] 
    private WindowsTreeHelpersContainer widowsContainer;

    [Header("Toolbar toggles"), SerializeField]
    private Toggle playerButton;
    [SerializeField]
    private Toggle showCurrentLessonButton;
    [SerializeField]
    private Toggle recordButton;
    [SerializeField]
    private Toggle searchLessonButton;

    [Header("CardsAppSchool Buttons"), SerializeField]
    private Button startPlayerButton;
    [SerializeField]
    private Button maxElementPlayerButton;
    [SerializeField]
    private Button startShowCurrentLessonButton;
    [SerializeField]
    private Button startRecordButton;
    [SerializeField]
    private Button startRecButNotNull;
    [SerializeField]
    private Button searchRecordButton;
    [SerializeField]
    private GameObject showPreviewLessonBut;
    [SerializeField]
    private Button unSaveWarningContinue;
    [SerializeField]
    private Button deleteLesson;
    [SerializeField]
    private GameObject clearCurrentLesson;
    [SerializeField]
    private List<Button> showSaveWindowButs;
    [SerializeField]
    private GameObject optionsButton;
    [SerializeField] 
    private Button[] makeRequests;
    [SerializeField] 
    private ChangeSpritePerClick showEditorTools;
    [SerializeField]
    private GameObject schoolManageButton;
    [SerializeField]
    private GameObject unSavedLessonInHistory;
    [SerializeField] 
    private IncapsulateToolTipHolder buttonTestToolTipHolder;
    [SerializeField]
    private DelegateToolTipHolder toolTipEditorToolBox;
    /// <summary>
    /// Keys passed to the localization lookup (GetbyIndex or GetLocalization), not the text that is
    /// displayed.
    /// </summary>
    public const string COPY_BUTTON_TEXT = "interface_label_587";
    public const string SAVE_BUTTON_TEXT = "interface_label_16";
    public const string MAIN_LABEL_SAVE_WINDOW = "interface_label_394";
    public const string YOU_NO_AUTHOR_SAVE_WINDOW = "interface_label_392";
    public const string MAX_THEMES_ADDED = "interface_label_359";
    public const string LABEL_EMPTY_WARNING = "interface_label_360";
    public const string LABEL_EMPTY_WARNING_2 = "interface_label_367";
    public const string THEMES_EMPTY_WARNING = "interface_label_361";
    public const string SUCCESS_SAVE_LESSON = "interface_label_362";
    public const string LESSON_ELEMENTS_EMPTY = "interface_label_366";
    public const string SUCCESS_DELETE_LESSON = "interface_label_368";
    public const string LESSON = "interface_label_523";
    public const string LESSON_DELETE = "interface_label_524";
    private const string RECORD_IS_PROGRESS = "interface_label_355";
    private const string RECORD_IS_STOPPED = "interface_label_356";
    private const string COPY_TO_CLIPBOARD = "interface_label_400";
    private const string SAVE_NEW_LESSON = "interface_label_505";
    private const string NEW_LESSON_NOT_SAVE = "interface_label_521";
    private const string LESSON_WITH_LABEL_NOT_SAVE = "interface_label_579";
    private const string CHANGES_IN_LESSON = "interface_label_528";
    private const string CHANGES_IN_LESSON_NOT_SAVE = "interface_label_529";
    private const string REQUESTS_LOST = "interface_label_530";
    private const string CARD_REQUEST_CHANGES = "interface_label_531";
    private const string TEST_REQUEST_CHANGES = "interface_label_532";
    private const string SLIDE_REQUEST_CHANGES = "interface_label_938";
        
    private const string MAIN_SAVE_TEXT = "interface_label_394";
    private const string COPY_SAVE_TEXT = "interface_label_574";
        
    private const string SHOW_EDITOR_TOOLBOX = "interface_label_1057";
    private const string HIDE_EDITOR_TOOLBOX = "interface_label_1058";
    private const string BUTTON_TEST_DISABLE_TEXT = "interface_label_985";
    private const string DISABLE_BUTTON_FOR_THEME_WORD = "interface_label_1175";
    private const string BUTTON_TEST_ENABLE_TEXT = "OpenTestMode";
    
    /// <summary>
    /// FillRequestInfoView cuts longer request ids to this many characters plus "..."; a
    /// 30-character id shows its first 25 characters followed by the ellipsis.
    /// </summary>
    private const int MAX_REQUEST_INFO_ID_LENGTH = 25;
        
    [Header("Texts"), SerializeField]
    private Text mainWarningText;
    [SerializeField]
    private InputField successSaveTextId;
    [SerializeField] 
    private InputField successCopyTextId;
    [SerializeField]
    private Text unSavingBeforeExitText;
    [SerializeField]
    private Text unSavingBeforeOverWriteText;
    [SerializeField]
    private Text youLostOverWrite;
    [SerializeField]
    private Text youLostExit;

    [Header("Fields in preview window"), SerializeField]
    private TMP_InputField lessonLabelInPreview;
    [SerializeField]
    private CardToolTipHolder lessonLabelInEditTooltip;
    [SerializeField]
    private Text currentPlayerTypeInPreview;
    [SerializeField]
    private GameObject choosePlayerTypeWindowInPreview;
        
    [Space]
    [Header("StartWindow"), SerializeField]
    private GameObject lessonNameHolder;
    [SerializeField]
    private Text lessonName;
        
    [Space]
    [Header("SaveWindow"), SerializeField]
    private Text lessonId;
    [SerializeField]
    private SVGImage logoImage;
    [SerializeField]
    private InputField lessonLabel;
    [SerializeField]
    private Text currentPlayerType;
    [SerializeField]
    private GameObject choosePlayerTypeWindow;
    [SerializeField]
    private GameObject holderId;
    [SerializeField]
    private GameObject newLessonText;
    [SerializeField]
    private Text mainTextSave;
    [SerializeField] 
    private Toggle privateLesson;
    [SerializeField] 
    private Button saveButton;
    [SerializeField] 
    private Button copyButton;
        
    [Space]
    [Header("Entities"), SerializeField]
    private SearchFactsController searchFacts;
    [SerializeField]
    private AudioHelp audioHelp;

    [SerializeField] 
    private CardToolTipHolder backButtonTooltip;
    
    [Space]
    [Header("Record buttons sprites"), SerializeField]
    private Sprite lessonNullRecord;
    [SerializeField]
    private Sprite lessonNotNullRecord;
    [Header("Record buttons sprites"), SerializeField]
    private List<ToolTipHolder> recordNotNullTooltip;
    [SerializeField]
    private List<ToolTipHolder> recordNullTooltip;
        
    [Header("Moderator objects"), SerializeField]
    private List<GameObject> moderatorButtonsHolders;
    [SerializeField]
    private List<Button> publishLessonButtons;
    [SerializeField]
    private List<Button> rejectLessonButtons;

    [SerializeField] 
    private Button showS3ImagesButton;
        
    [Header("Reject lesson window"), SerializeField]
    private GameObject rejectLessonWindow;
    [SerializeField]
    private Button sendRejectButton;
    [SerializeField]
    private Toggle forbiddenContent;
    [SerializeField]
    private Toggle trashContent;
    [SerializeField]
    private Toggle rejectLanlevanCheckBox;
    [SerializeField]
    private Toggle rejectLogopediaCheckBox;
    [SerializeField]
    private InputField rejectReason;
    [SerializeField]
    private Text checkedTime;
    [SerializeField]
    private Text rejectButText;
    [SerializeField]
    private Text publishButText;
    private const string CHECKED = "interface_label_838";
    /// <summary>
    /// Enable rule for the reject window's send button, set by BuildRejectWindowFields and
    /// evaluated by SetInteractRejectButton, which treats a null rule as disabled.
    /// </summary>
    private Func<bool> sendRejectInteractable;

        
    [Header("Publish lesson window"), SerializeField]
    private GameObject publishLessonWindow;
    [SerializeField]
    private Toggle publishLanlevanCheckBox;
    [SerializeField]
    private Toggle publishLogopediaCheckBox;
    [SerializeField]
    private Button sendPublishButton;

    [Header("Extra MediaPlayers"), SerializeField]
    private UnityEngine.Video.VideoPlayer previewMediaPLayer;

    public UnityEngine.Video.VideoPlayer PreviewMediaPLayer => previewMediaPLayer;

    [SerializeField] 
    private UnityEngine.Video.VideoPlayer dummyPreviewMediaPLayer;
    public UnityEngine.Video.VideoPlayer DummyPreviewMediaPLayer => dummyPreviewMediaPLayer;

    [Header("NPCs")] 
    [SerializeField]
    private Vector3 openedPositionNorlalin;
    [SerializeField]
    private Vector3 hidedPositionNorlalin;
    [SerializeField]
    private Vector3 openedPositionIRA;
    [SerializeField]
    private Vector3 hidedPositionIRA;
    /// <summary>
    /// Filled by SetStartConfigNPC at the end of Start; SwitchNPC dereferences both, so it cannot
    /// work before that point.
    /// </summary>
    private RectTransform ira;
    private RectTransform norlalin;

    /// <summary>
    /// Raised at the end of every RegisterOpeningWindow with the newly registered window; Link
    /// subscribes ShowObjects and OnDisable removes it.
    /// </summary>
    private Action<Windows> openNextWindow;

    /// <summary>
    /// The cast yields null when the shared ContentController.Instance holds a different subclass.
    /// </summary>
    public static CardsAppSchoolController Instance => ContentController.Instance as CardsAppSchoolController;

    public enum Windows
    {
        StartWindow,
        DecksWindow,
        ThemesWindow,
        PlayerWindow,
        CurrentLessonWindow,
        SaveLessonWindow,
        SearchLessonsWindow,
        CurrentCourseWindow,
        ClassesManagerWindow,
        SaveCourseWindow,
        /// <summary>
        /// None marks the state before any window is registered; InitWindowsTree starts with it,
        /// and RegisterOpeningWindow logs no Out event while it is current.
        /// </summary>
        None = 255
    }

    /// <summary>
    /// Undefined values log an error and fall back to Default instead of throwing, so a UI index
    /// that matches no LessonPlayerType member still produces a usable type.
    /// </summary>
    public static LessonPlayerController.LessonPlayerType TypeByInt(int type) {
        if (!Enum.IsDefined(typeof(LessonPlayerController.LessonPlayerType), type)) {
            Debug.LogError($"type not found: {type}");
            return LessonPlayerController.LessonPlayerType.Default;
        }
        return (LessonPlayerController.LessonPlayerType) type;
    }
    
    public bool PrivateToggleIsOn => privateLesson.isOn;
    
    /// <summary>
    /// Whether the makeRequests buttons are visible. Only ActiveRequestEditorToolBox writes it; the
    /// editor toolbox tooltip and OnClickRequestEditorToolBox read it.
    /// </summary>
    private bool IsShowMakeRequest { get; set; }

    /// <summary>
    /// The two symbol sets are the same except that only the first includes the space character.
    /// </summary>
    public static readonly char[] ForbiddenSymbols = {' ', '&', '*', '!', '?', ':', '|', '"', '(', ')', '\'', '\\', '/'};
    public static readonly char[] ForbiddenSymbolsWithoutWhiteSpace = {'&', '*', '!', '?', ':', '|', '"', '(', ')', '\'', '\\', '/'};

    /// <summary>
    /// Writes the field's text back into the field through SetLessonLabelToInputField, then stores
    /// the field's text as the current lesson label.
    /// </summary>
    public void SetLessonLabelByInputField() {
        CorrectLessonLabelField();
        CardsAppLessonsController.Instance.SetLabelCurrentLesson(lessonLabel.text);
    }
    public void CorrectLessonLabelField() {
        SetLessonLabelToInputField(lessonLabel.text);
    }

    /// <summary>
    /// Each copy helper copies the visible id text to the clipboard and shows the same green
    /// confirmation message.
    /// </summary>
    public void CopyIdInSaveWindow() {
        lessonId.text.CopyToClipboard();
        ShowMessageAboutCopyToClipboard();
    }
    public void CopyIdInSuccessSaveWindow() {
        successSaveTextId.text.CopyToClipboard();
        ShowMessageAboutCopyToClipboard();
    }
    public void CopyIdInSuccessCopyWindow() {
        successCopyTextId.text.CopyToClipboard();
        ShowMessageAboutCopyToClipboard();
    }
    
    #region StartVariables

    /// <summary>
    /// Sets the shared Instance so the static Instance property resolves to this object, then
    /// builds the window tree with currentWindow set to None before any window is registered.
    /// </summary>
    protected override void Initialize() {
        ContentController.Instance = this;
        InitWindowsTree();
        GetStartLayerEnergyBar();
    }

    /// <summary>
    /// Looks up both NPCs by name and caches their transforms as RectTransforms, then starts with
    /// norlalin shown and IRA hidden.
    /// </summary>
    private void SetStartConfigNPC()
    {
        ira = QuestController.GetNPC("IRA_THEME_SPEAKER").transform as RectTransform;
        norlalin = QuestController.GetNPC("norlalin").transform as RectTransform;
        SwitchNPC(true);
    }

    /// <summary>
    /// async void: polls every 500 ms until SceneLoadController reports Phase.Done. The true
    /// argument is UniTask.Delay's ignoreTimeScale, so a paused time scale does not stall the wait.
    /// </summary>
    protected override async void Start() {
        while (SceneLoadController.Instance.Phase!=Phase.Done)
        {
            await UniTask.Delay(500, true);
        }
            
        Link();
        // Link has just subscribed ShowObjects, so registering StartWindow here also logs its In
        // event and refreshes every button for the start screen.
        RegisterOpeningWindow(Windows.StartWindow);
        EditLabelOnSelected();
        DependentOnModeratorObjectsShow();
        UnSavedLessonButtonShow();

        // Non-moderators hear the two start helps. Moderators skip them and land on the
        // all-lessons search view with the lesson preview hidden.
        if (!OfflineLicenseController.IsUserModerator) {
            audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanStart, "norlalin");
            audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanEducationalVideos, "norlalin");
        } else {
            SearchLessonsController.Instance.ShowAllLessonView();
            CardsAppLessonsController.Instance.HideLessonPreview();
        }

        // The lambda is evaluated each time the tooltip is needed, so its text follows the current
        // IsShowMakeRequest value.
        toolTipEditorToolBox.LinkToolTip(() => IsShowMakeRequest ? HIDE_EDITOR_TOOLBOX.GetLocalization() : SHOW_EDITOR_TOOLBOX.GetLocalization());
        // Runs last because SwitchNPC needs the NPC transforms that this call caches.
        SetStartConfigNPC();
    }
    #endregion

    /// <summary>
    /// Mirrors Link. Removing a handler that was never added leaves a C# delegate unchanged.
    /// </summary>
    protected override void OnDisable() {
        TestView.Instance.showTestView -= ShowButtons;
        openNextWindow -= ShowObjects;
    }

    protected override void Link() {
        TestView.Instance.showTestView += ShowButtons;
        openNextWindow += ShowObjects;
    }
    
    /// <summary>
    /// testDisableButton covers testButton only while tests are unavailable, and its interactable
    /// follows testsAvailable, so it is always non-interactive while it is visible.
    /// </summary>
    private void SwitchTestButtonStatus(bool testsAvailable)
    {
        testButton.interactable = testsAvailable;
        testDisableButton.gameObject.SetActive(!testsAvailable);
        testDisableButton.interactable = testsAvailable;
    }

    /// <summary>
    /// With no theme selected, the test button is enabled. Otherwise tests are available if any
    /// model in the theme has TestData or the repository has a nested test for the theme.
    /// </summary>
    public override void TestsButtonsControl()
    {
        var selectedTheme = ThemeViewSchoolController.Instance.CurrentTheme;
        if (selectedTheme == "")
        {
            SwitchTestButtonStatus(true);
            return;
        }

        // Any() stops at the first model with TestData; a theme whose cards all lack TestData
        // falls through to the repository check.
        var hasCards = ThemeViewController.Instance.ModelsInTheme.Values.Any(model => model.Any(x => x.TestData != null));
        var testsAvailable = hasCards || TestsRepository.Instance.HaveAnyNestedTestInTheme(selectedTheme);
        SwitchTestButtonStatus(testsAvailable);

        // The disabled tooltip is built only when tests are unavailable for a selected theme,
        // which is also when SetToolTipTextToButtonTest can look the theme up in DeckSounds.
        if (!testsAvailable) SetToolTipTextToButtonTest();
    }

    public override void TestNotification(bool show, bool withBrightEffect) { }

    #region ButtonControl

    public override void ExitTheme()
    {
        ChangeBackground(true);
    }

    /// <summary>
    /// Subscribed to TestView.showTestView. The back-to-themes button shows only when requested, no
    /// test view is open and the current window is neither StartWindow nor SearchLessonsWindow.
    /// </summary>
    public override void ShowButtons(bool show)
    {
        SetActiveBackToThemesBut(show && !TestView.Instance.TestsIsShowed && CurrentWindow != Windows.StartWindow && CurrentWindow!=Windows.SearchLessonsWindow);
    }
    /// <summary>
    /// An empty or null current theme means the decks list is the active view. Otherwise the theme
    /// card window is toggled, with card images refreshed before showing. The energy bar follows in
    /// both cases.
    /// </summary>
    public override void SetActiveDecksAndThemeWindow(bool show) {
        if (!string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme)) {
            if (show) CardsViewBase.Instance.SetImageForCurrentViewCards();
            CardsViewBase.Instance.SetSpeedAnimationsCards(show);
            CardsViewBase.Instance.SetActiveThemeWindow(show);
        }
        else {
            SetActiveDecks(show);
        }
        StateEnergyBarCanvas(show);
    }
    /// <summary>
    /// Hiding drops the energy bar canvas to sorting order 0, and showing restores
    /// startLayerOrderEnergyBar; the options button is checked again against CurrentWindow.
    /// </summary>
    public override void StateEnergyBarCanvas(bool show, int layer = -100) {
        energyBarCanvas.sortingOrder = show ? startLayerOrderEnergyBar : 0;
        OptionsButtonShow(show, CurrentWindow);
    }

    #endregion

    #region StartWindow

    public void ShowStartWindow(bool show)
    {
        startWindow.SetActive(show);
        startWindowBackground.SetActive(show);
    }

    #endregion
    
    public void MaxElementsWarningShow(bool show) => maxElementsInLessonWarning.SetActive(show);
    
    public static void ShowMessageAboutCopyToClipboard()
    {
        ConnectionStatus.Instance.ShowGreenMessage("copy to clipboard");
    }

    /// <summary>
    /// Runs through openNextWindow after each RegisterOpeningWindow, which has already set
    /// currentWindow, so the helpers that read CurrentWindow see the window passed in.
    /// </summary>
    private void ShowObjects(Windows currentWindow)
    {
        ShowLessonViewBut();
        ShowPlayerBut();
        FactsSearchGuiShow(currentWindow);
        ShowButtons(true);
        ShowPreviewLessonBut();
        ShowUpperUI();
        SaveClearButtonsShow(currentWindow);
        OptionsButtonShow(true, currentWindow);
        ShowMakeRequestsBut();

        // Entering decks or themes always closes the request editor toolbox and resets its icon.
        if (currentWindow is Windows.DecksWindow or Windows.ThemesWindow) {
            CloseRequestEditorToolBoxForced();
        }
    }

    /// <summary>
    /// Refreshes only the buttons that depend on the lesson's element count and well-formedness,
    /// using CurrentWindow because no window argument is passed.
    /// </summary>
    public void WhenHasElementsButtonsShow() {
        ShowLessonViewBut();
        ShowPlayerBut();
        ShowPreviewLessonBut();
        ShowMakeRequestsBut();
        SaveClearButtonsShow(CurrentWindow);
    }

    /// <summary>
    /// Both lesson-view buttons need at least one object in the lesson.
    /// </summary>
    private void ShowLessonViewBut()
    {
        showCurrentLessonButton.interactable = CardsAppLessonsController.Instance.ObjectsInLessonCount > 0;
        startShowCurrentLessonButton.interactable = CardsAppLessonsController.Instance.ObjectsInLessonCount > 0;
    }

    /// <summary>
    /// The count check comes first, so CurrentLesson.IsWellFormedLesson is read only when the
    /// lesson has objects. All three player buttons share the result.
    /// </summary>
    private void ShowPlayerBut()
    {
        var state = CardsAppLessonsController.Instance.ObjectsInLessonCount > 0 && CardsAppLessonsController.Instance.CurrentLesson.IsWellFormedLesson;
        playerButton.interactable = state;
        startPlayerButton.interactable = state;
        maxElementPlayerButton.interactable = state;
    }

    /// <summary>
    /// Request buttons become non-interactive once the lesson exceeds its maximum element count;
    /// their visibility is set separately by UpdateGUIRequestEditorToolBox.
    /// </summary>
    private void ShowMakeRequestsBut() {
        var state = !CardsAppLessonsController.Instance.ExceededMaxLessonElements;
        foreach (var button in makeRequests) {
            button.interactable = state;
        }
    }

    public void OnClickRequestEditorToolBox() {
        ActiveRequestEditorToolBox(!IsShowMakeRequest);
    }
    
    /// <summary>
    /// The forced variants also set the toolbox icon, to 1 when opening and to 0 when closing;
    /// OnClickRequestEditorToolBox only flips the state and leaves the icon as it is.
    /// </summary>
    public void ShowRequestEditorToolBoxForced() {
        ActiveRequestEditorToolBox(true);
        showEditorTools.ShowIcon(1);
    }
    public void CloseRequestEditorToolBoxForced() {
        ActiveRequestEditorToolBox(false);
        showEditorTools.ShowIcon(0);
    }

    private void ActiveRequestEditorToolBox(bool active) {
        IsShowMakeRequest = active;
        UpdateGUIRequestEditorToolBox();
    }

    /// <summary>
    /// Visibility of every request button follows IsShowMakeRequest.
    /// </summary>
    private void UpdateGUIRequestEditorToolBox()
    {
        foreach (var button in makeRequests)
        {
            button.gameObject.SetActive(IsShowMakeRequest);
        }
    }

    private void ShowPreviewLessonBut() => showPreviewLessonBut.SetActive(CardsAppLessonsController.Instance.ObjectsInLessonCount > 0);

    /// <summary>
    /// The toolbar is raised on every window except StartWindow and SearchLessonsWindow; the energy
    /// bar and options are shown everywhere except SearchLessonsWindow. On StartWindow the toolbar
    /// therefore sits at order 0 while the buttons are shown.
    /// </summary>
    public void ShowUpperUI() {
        Windows currentWindow = CurrentWindow;
        ShowUpperUI(currentWindow is not (Windows.StartWindow or Windows.SearchLessonsWindow), 
            currentWindow is not Windows.SearchLessonsWindow);
    }

    /// <summary>
    /// True only while the toolbar sits at order 34, which ShowUpperUI sets when showToolBar is
    /// true.
    /// </summary>
    public bool CheckingShowToolBar => toolBar.sortingOrder == TOOLBOX_DEFAULT_ORDER;

    /// <summary>
    /// Sorting orders that ShowUpperUI switches the toolbar canvas between.
    /// </summary>
    private const int TOOLBOX_UNDER_ALL_WINDOW_ORDER = 0;
    private const int TOOLBOX_DEFAULT_ORDER = 34;
        
    public void ShowUpperUI(bool showToolBar, bool showButtons) {
        toolBar.sortingOrder = !showToolBar ? TOOLBOX_UNDER_ALL_WINDOW_ORDER : TOOLBOX_DEFAULT_ORDER;
        StateEnergyBarCanvas(showButtons);
    }

    /// <summary>
    /// The same condition as IsCreateLessonMode, taken for a given window instead of the current
    /// one.
    /// </summary>
    public bool RecordMode(Windows currentWindow) => currentWindow is Windows.DecksWindow or Windows.ThemesWindow;

    /// <summary>
    /// The facts search GUI is visible only in decks and themes windows and is hidden everywhere
    /// else.
    /// </summary>
    private void FactsSearchGuiShow(Windows currentWindow)
    {
        switch (RecordMode(currentWindow))
        {
            case true:
                searchFacts.ShowSearchGUI();
                break;
            default:
                searchFacts.HideSearchGUI();
                break;
        }
    }

    public void FinishSearch()
    {
        searchFacts.FinishSearch();
    } 

    private void SetActiveSaveWindow(bool show) => saveWindow.SetActive(show);

    public void HardStopSearchWaiting() => searchFacts.CancelTokenizeTasks();
    
    /// <summary>
    /// Opens the filter input only when the search controller reports it needs it.
    /// </summary>
    public void SetActiveSearchField()
    {
        if (!searchFacts.NeedOpenFilterField) return;
        searchFacts.ShowInputField();
    }

    #region SaveWindow

    /// <summary>
    /// Only opening is registered in the window tree. Hiding just deactivates objects, so
    /// CurrentWindow stays SaveLessonWindow until another window is registered or the back button
    /// pops it.
    /// </summary>
    public void ShowSaveWindow(bool show)
    {
        if (show) RegisterOpeningWindow(Windows.SaveLessonWindow);
        SetActiveSaveWindow(show);
        saveWindowBackground.SetActive(show);
    }

    /// <summary>
    /// The logo view and the save window are mutually exclusive: showing one hides the other.
    /// Resources.UnloadUnusedAssets is started first and completes asynchronously.
    /// </summary>
    public void ShowLogoViewWindow(bool show)
    {
        Resources.UnloadUnusedAssets();
        SetActiveSaveWindow(!show);
        logoViewWindow.SetActive(show);
    }
        
    #endregion

    #region MainWarningWindow

    /// <summary>
    /// The text is written even when hiding; HideMainWarningWindow passes an empty string.
    /// </summary>
    public void ShowMainWarningWindow(bool show, string text)
    {
        mainWarningWindow.SetActive(show);
        mainWarningText.text = text;
    }

    /// <summary>
    /// With no current lesson the name holder is hidden. With a lesson whose label is empty, the
    /// localized LABEL_EMPTY_WARNING_2 placeholder is shown instead of the label.
    /// </summary>
    private void LessonNameInStartWindow()
    {
        lessonNameHolder.SetActive(CardsAppLessonsController.Instance.CurrentLesson != null);
        if (CardsAppLessonsController.Instance.CurrentLesson != null)
            lessonName.text = string.IsNullOrEmpty(CardsAppLessonsController.Instance.CurrentLesson.Label) ? LanguageControl.languagecontrol.GetbyIndex(LABEL_EMPTY_WARNING_2) : CardsAppLessonsController.Instance.CurrentLesson.Label;
    } 

    #endregion

    #region UnSavingWindow
        
    /// <summary>
    /// Built by SetTextForUnSavingWindows and only copied into the exit and overwrite dialogs when
    /// they open, so it must be built before either dialog is shown.
    /// </summary>
    private string textForUnSavingWindow;
    #region UnSavingWindow init
    /// <summary>
    /// Three outcomes follow. An unsaved lesson (negative Id) or a missing parent gets the "not
    /// saved" text, with the label in «» when it is set. A saved lesson whose requests match the
    /// parent gets the "changes not saved" text. Otherwise the differing requests are listed and
    /// the text warns that they will be lost.
    /// </summary>
    public void SetTextForUnSavingWindows(LessonResponseData parentLesson)
    {
        bool labelNotEmpty = !string.IsNullOrEmpty(CardsAppLessonsController.Instance.CurrentLesson.Label);

        if (CardsAppLessonsController.Instance.CurrentLesson.Id < 0 || parentLesson == null)
        {
            SetActiveRequestsObjs(false);
            textForUnSavingWindow = LanguageControl.languagecontrol.GetbyIndex(LESSON) + " " + (labelNotEmpty ? "«" + CardsAppLessonsController.Instance.CurrentLesson.Label + "» " : "") +
                                    LanguageControl.languagecontrol.GetbyIndex(LESSON_WITH_LABEL_NOT_SAVE);
            return;
        }

        // Fills notModeratedRequests by comparing the current lesson's requests with the parent's
        // content; only the list is used here.
        CardsAppLessonsController.Instance.CurrentLesson.FoundNotEqualsRequests(parentLesson.content, out var notModeratedRequests);
            
        if (notModeratedRequests.Count == 0)
        {
            SetActiveRequestsObjs(false);
            textForUnSavingWindow = LanguageControl.languagecontrol.GetbyIndex(CHANGES_IN_LESSON) + " «" +
                                    CardsAppLessonsController.Instance.CurrentLesson.Label + "» " +
                                    LanguageControl.languagecontrol.GetbyIndex(CHANGES_IN_LESSON_NOT_SAVE);
            return;
        }
        
        // Request lists and "you lost" labels appear only in this third case; both earlier
        // branches hide them.
        SetActiveRequestsObjs(true);
        FillRequestInfoView(notModeratedRequests);

        textForUnSavingWindow = LanguageControl.languagecontrol.GetbyIndex(CHANGES_IN_LESSON) + " «" +
                                    CardsAppLessonsController.Instance.CurrentLesson.Label + "» " +
                                    LanguageControl.languagecontrol.GetbyIndex(REQUESTS_LOST);
        
        Debug.Log("Change in requests. Count requests: " + notModeratedRequests.Count);
    }

    /// <summary>
    /// Toggles the loss labels and both request lists together, so the exit and overwrite dialogs
    /// always show the same request details.
    /// </summary>
    private void SetActiveRequestsObjs(bool show) {
        youLostExit.gameObject.SetActive(show);
        youLostOverWrite.gameObject.SetActive(show);
        requestInfoView.gameObject.SetActive(show);
        requestInfoViewExit.gameObject.SetActive(show);
    }

    /// <summary>
    /// Maps an element type to its localization key; any unknown type falls back to the card text,
    /// the same as FactRequest.
    /// </summary>
    private string GetChangesElementText(string type) {
        switch (type) {
            case "FactRequest":
                return CARD_REQUEST_CHANGES;
            case "TestRequest":
                return TEST_REQUEST_CHANGES;
            case "PupilSlide":
                return SLIDE_REQUEST_CHANGES;
        }

        return CARD_REQUEST_CHANGES;
    }

    /// <summary>
    /// Builds numbered lines such as "2. &lt;localized test text&gt; «first 25 id characters...»"
    /// for a TestRequest with a 30-character id; both request views then receive the same list
    /// instance.
    /// </summary>
    private void FillRequestInfoView(List<SerializablePicturesData> requests)
    {
        List<object> elements = new List<object>();
            
        for (int i = 0; i < requests.Count; i++)
        {
            var requestId = requests[i]._id;
            var changesElementText = GetChangesElementText(requests[i].type);
            // The id may be rewritten through ref before it is measured, so truncation applies to
            // the filtered id.
            LessonElementRequestManager<SerializablePicturesData>.CheckMicroAndFilterRequestId(ref requestId);
                
            // Numbering starts at 1 from the loop index; ids of 25 characters or fewer are shown
            // whole.
            elements.Add(""+(i+1) + ". " + LanguageControl.languagecontrol.GetbyIndex(changesElementText)+ " «" +
                         (requestId.Length <= MAX_REQUEST_INFO_ID_LENGTH ? requestId : requestId.Substring(0, MAX_REQUEST_INFO_ID_LENGTH)+"...")+"»");
        }
        requestInfoView.DataElements = elements;
        requestInfoViewExit.DataElements = elements;
    }

    #endregion

    /// <summary>
    /// Showing copies the prepared text and calls HidePlayerWindow(false); hiding only deactivates
    /// the dialog.
    /// </summary>
    public void ShowUnSavingWindowBeforeExit(bool show)
    {
        unSavingLessonBeforeExit.SetActive(show);
        if (show)
        {
            unSavingBeforeExitText.text = textForUnSavingWindow;
            LessonPlayerController.Instance.HidePlayerWindow(false);
        }
    }

    public void ShowWarningBeforeOverWriteLesson(Action onClick) {
        ShowUnSavingWindowBeforeOverWrite(true, onClick);
    }

    public void HideWarningBeforeOverWriteLesson() {
        ShowUnSavingWindowBeforeOverWrite(false, null);
    }
    
    /// <summary>
    /// Showing pauses and rebinds Continue, and every hide path unpauses, including a hide without
    /// a prior show.
    /// </summary>
    public void ShowUnSavingWindowBeforeOverWrite(bool show, Action onClick) {
        unSavingLessonBeforeOverWrite.SetActive(show);
        if (show) {
            PauseController.instance.Pause();
            unSaveWarningContinue.onClick.RemoveAllListeners();
            // Continue hides the dialog first, which unpauses, and only then runs onClick, so the
            // action runs unpaused.
            unSaveWarningContinue.onClick.AddListener(() =>
            {
                HideWarningBeforeOverWriteLesson();
                onClick?.Invoke();
            });
            unSavingBeforeOverWriteText.text = textForUnSavingWindow;
            return;
        }
        // Reached only on hide, because the show branch returns before it.
        PauseController.instance.UnPause();
    }

    /// <summary>
    /// Only show rebinds the delete button; hiding leaves the last listener attached until the next
    /// show clears it. A click plays the sound, hides the dialog, then runs onClick.
    /// </summary>
    public void ShowWarningDeleteLesson(bool show, Action onClick) {
        if (show) {
            deleteLesson.onClick.RemoveAllListeners();
            deleteLesson.onClick.AddListener(() =>
            {
                ClickSound();
                HideWarningDeleteLesson();
                onClick?.Invoke();
            });
        }
        warningDeleteLesson.SetActive(show);

    }
    
    public void HideWarningDeleteLesson() {
        ShowWarningDeleteLesson(false, null);
    }

    /// <summary>
    /// The one-shot callback runs after the window is already hidden.
    /// </summary>
    public void HideMainWarningWindow()
    {
        ShowMainWarningWindow(false, "");
        mainWarningCallback?.Invoke();
    }

    /// <summary>
    /// The wrapper clears itself after running, so a callback fires at most once per
    /// SetMainWarningCallback. Setting a new one replaces any callback that has not fired yet.
    /// </summary>
    private Action mainWarningCallback;
    public void SetMainWarningCallback(Action callback)
    {
        mainWarningCallback = () =>
        {
            callback?.Invoke();
            mainWarningCallback = null;
        };
    }
    
    /// <summary>
    /// The id goes into an input field so CopyIdInSuccessSaveWindow can copy it; hiding clears it
    /// to an empty string.
    /// </summary>
    public void ShowSuccessSaveWindow(bool show, string id) {
        successSaveWindow.SetActive(show);
        successSaveTextId.text = id;
    }
    public void ShowSuccessCopyWindow(bool show, string id) {
        successCopyWindow.SetActive(show);
        successCopyTextId.text = id;
    }
    public void HideSuccessSaveWindow() {
        ShowSuccessSaveWindow(false, "");
    }
    public void HideSuccessCopyWindow() {
        ShowSuccessCopyWindow(false, "");
    }
    
    /// <summary>
    /// StopCoroutine by name cancels the pending click catcher from an earlier open.
    /// ShowPreviewPlayerType uses the same coroutine name, so toggling either chooser cancels the
    /// other's pending callback.
    /// </summary>
    public void ShowChooseTypeWindow(bool show)
    {
        choosePlayerTypeWindow.SetActive(show);
        StopCoroutine("HideTypeWindowClickCallback");
        if (show) StartCoroutine("HideTypeWindowClickCallback");
    }

    /// <summary>
    /// Registers the close callback only after 0.3 s of unscaled time, so scene clicks within that
    /// delay do not trigger it.
    /// </summary>
    private IEnumerator HideTypeWindowClickCallback()
    {
        yield return new WaitForSecondsRealtime(0.3f);
        // The callback closes both the save-window chooser and the preview chooser, whichever one
        // is open.
        QuestSceneClickController.Instance.SetCallbackAfterClick(
            () =>
            {
                ShowChooseTypeWindow(false);
                ShowPreviewPlayerType(false);
            }
            );
    }

    public void OnClickChoosePlayerType()
    {
        ShowChooseTypeWindow(!choosePlayerTypeWindow.activeSelf);
    }

    #endregion

    #region PreviewWindow

    public void ShowPreviewPlayerType(bool show)
    {
        choosePlayerTypeWindowInPreview.SetActive(show);
        StopCoroutine("HideTypeWindowClickCallback");
        if (show) StartCoroutine("HideTypeWindowClickCallback");
    }
        
    public void OnClickChoosePlayerInPreview()
    {
        ShowPreviewPlayerType(!choosePlayerTypeWindowInPreview.activeSelf);
    }
        
    #endregion

    #region BottomToolBar

    /// <summary>
    /// Clear shows whenever the lesson creation GUI is accessible outside the save and search
    /// windows. Save additionally requires a non-moderator and at least one object in the lesson.
    /// </summary>
    public void SaveClearButtonsShow(Windows currentWindow)
    {
        var state = CardsAppLessonsController.Instance.AccessibilityLessonsCreationGui &&
                    currentWindow != Windows.SaveLessonWindow && currentWindow != Windows.SearchLessonsWindow;
        ClearLessonButtonsShow(state);
        SaveButtonShow(!OfflineLicenseController.IsUserModerator && state && CardsAppLessonsController.Instance.ObjectsInLessonCount > 0);
        // A null lesson counts as not well formed, so visible save buttons stay non-interactive
        // until the lesson is well formed.
        UnblockSaveButton(CardsAppLessonsController.Instance.CurrentLesson?.IsWellFormedLesson ?? false);
    }
    public void ClearLessonButtonsShow(bool show) => clearCurrentLesson.SetActive(show);

    public void SaveButtonShow(bool show) => showSaveWindowButs.ForEach(but => but.gameObject.SetActive(show));
    
    private void UnblockSaveButton(bool unblock) => showSaveWindowButs.ForEach(but => but.interactable = unblock);

    /// <summary>
    /// Moderators get the moderator button holders and no school-manage button; other users get the
    /// reverse.
    /// </summary>
    private void DependentOnModeratorObjectsShow()
    {
        if (OfflineLicenseController.IsUserModerator)
        {
            SchoolManageButtonShow(false);
            ShowModeratorsObjects(true);
        }
        else
        {
            SchoolManageButtonShow(true);
            ShowModeratorsObjects(false);
        }
    }

    private void SchoolManageButtonShow(bool show) => schoolManageButton.SetActive(show);

    /// <summary>
    /// The S3 images button follows the opposite of the moderator holders.
    /// </summary>
    private void ShowModeratorsObjects(bool show) {
        moderatorButtonsHolders.ForEach(obj => obj.SetActive(show));
        showS3ImagesButton.gameObject.SetActive(!show);
    }

    /// <summary>
    /// A lesson with a negative Id hides both button sets. Otherwise reject is always shown, and
    /// publish depends on the rule below.
    /// </summary>
    public void BuildStatesModeratorsButtons()
    {
        if (CardsAppLessonsController.Instance.CurrentLesson.Id < 0) {
            publishLessonButtons.ForEach(but => but.gameObject.SetActive(false));
            rejectLessonButtons.ForEach(but => but.gameObject.SetActive(false));
            return;
        }
        
        // && binds tighter than ||, so a personal lesson alone shows publish. Otherwise it must
        // have been checked after the control date and updated after that check: checked at T and
        // updated a day later shows publish, while updated before T hides it.
        bool showPublishLesson = CardsAppLessonsController.Instance.CurrentLessonResponseData.personal || 
                                 CardsAppLessonsController.Instance.CurrentLessonResponseData.checkedTime > TimeChecker.customDateTimeForControl &&
                                 LessonGUI.ParseUpdatedTime(CardsAppLessonsController.Instance.CurrentLessonResponseData.updated) >
                                 CardsAppLessonsController.Instance.CurrentLessonResponseData.checkedTime;
        publishLessonButtons.ForEach(but => but.gameObject.SetActive(showPublishLesson));
        rejectLessonButtons.ForEach(but => but.gameObject.SetActive(true));
    }
    
    public void UnSavedLessonButtonShow() => unSavedLessonInHistory.SetActive(CardsAppLessonsController.Instance.CheckUnSavedLessonInHistory);
    
    public void OptionsButtonShow(bool show, Windows currentWindow) {
        optionsButton.SetActive(show && currentWindow != Windows.SaveLessonWindow && currentWindow != Windows.SearchLessonsWindow);
    }

    
    #endregion

    
    #region SaveButtons states
    /// <summary>
    /// Both the save and copy buttons need CheckUnSaveLesson() to return true and a well-formed
    /// lesson.
    /// </summary>
    public void UpdateSaveButtons() {
        bool goodState = CardsAppLessonsController.Instance.CheckUnSaveLesson() && CardsAppLessonsController.Instance.CurrentLesson.IsWellFormedLesson;
        saveButton.interactable = goodState;
        copyButton.interactable = goodState;
    }
    #endregion
    
    #region RecordButtons
    /// <summary>
    /// Exactly one of the two start-record buttons and one of the two tooltip lists is active for
    /// each state; the search-record button swaps its sprite to match.
    /// </summary>
    public void SetRecordButtonsSprite(bool lessonNull)
    {
        if (lessonNull)
        {
            startRecordButton.gameObject.SetActive(true);
            startRecButNotNull.gameObject.SetActive(false);
            searchRecordButton.image.sprite = lessonNullRecord;
            recordNotNullTooltip.ForEach(tooltip => tooltip.enabled = false);
            recordNullTooltip.ForEach(tooltip => tooltip.enabled = true);
        }
        else
        {
            startRecordButton.gameObject.SetActive(false);
            startRecButNotNull.gameObject.SetActive(true);
            searchRecordButton.image.sprite = lessonNotNullRecord;
            recordNotNullTooltip.ForEach(tooltip => tooltip.enabled = true);
            recordNullTooltip.ForEach(tooltip => tooltip.enabled = false);
        }
    }
    #endregion

    #region RejectLesson lesson

    public void ShowRejectLessonWindow() {
        rejectLessonWindow.SetActive(true);
    } 
        
    public void HideRejectLessonWindow() {
        rejectLessonWindow.SetActive(false);
    }

    /// <summary>
    /// Each checked box adds its product string; with none checked the set is empty.
    /// </summary>
    public HashSet<string> GetProductsFromRejectWindow() {
        HashSet<string> products = new HashSet<string>();
        if (rejectLanlevanCheckBox.isOn) products.Add(StatisticsProduct.cards_app_school.ToStringEnum());
        if (rejectLogopediaCheckBox.isOn) products.Add(StatisticsProduct.logopedia.ToStringEnum());
        return products;
    }

    /// <summary>
    /// The reason text and the forbidden and trash flags come straight from the window's current
    /// field values.
    /// </summary>
    public void SendRejectForLesson(LessonResponseData lessonResponseData) {
        CardsAppLessonsController.Instance.RejectLesson(lessonResponseData, new RejectReason(rejectReason.text, forbiddenContent.isOn, trashContent.isOn), GetProductsFromRejectWindow());
    }
    
    public void SendRejectForLesson() {
        SendRejectForLesson(CardsAppLessonsController.Instance.CurrentLessonResponseData);
    }
    
    /// <summary>
    /// Re-evaluates the rule stored by BuildRejectWindowFields; before any build the rule is null
    /// and the button stays disabled.
    /// </summary>
    public void SetInteractRejectButton() {
        sendRejectButton.interactable = sendRejectInteractable?.Invoke() ?? false;
    }

    /// <summary>
    /// Builds the window in reject mode and binds send to the parameterless overload, which reads
    /// CurrentLessonResponseData at click time, not at build time.
    /// </summary>
    public void BuildRejectWindowForCurrentLesson()
    {
        BuildRejectWindowFields(CardsAppLessonsController.Instance.CurrentLessonResponseData, false);
        SetRejectButtonOnClick(SendRejectForLesson);
    }
    
    /// <summary>
    /// Pre-fills the toggles, product boxes and reason from the lesson's existing review.
    /// </summary>
    public void BuildRejectWindowFields(LessonResponseData lessonResponseData, bool invertInteractable) {
        forbiddenContent.isOn = lessonResponseData.content.Review.forbidden;
        trashContent.isOn = lessonResponseData.content.Review.trash;
        rejectLanlevanCheckBox.isOn = lessonResponseData.content.ContainsLanlevanProduct();
        rejectLogopediaCheckBox.isOn = lessonResponseData.content.ContainsLogopediaProduct();
        rejectReason.text = lessonResponseData.content.Review.review;
        // A checkedTime before the control date is treated as never checked and hidden; otherwise
        // it is shown with the ru-RU short date pattern, dd.MM.yyyy.
        if (lessonResponseData.checkedTime < TimeChecker.customDateTimeForControl) {
            checkedTime.gameObject.SetActive(false);
        }
        else {
            checkedTime.gameObject.SetActive(true);
            checkedTime.text = LanguageControl.languagecontrol.GetbyIndex(CHECKED) + ": " +
                               lessonResponseData.checkedTime.ToString("d", CultureInfo.GetCultureInfo("ru-RU"));
        }

        // Inverted mode enables send only with neither forbidden nor trash set, while reject mode
        // needs at least one of them; both modes need a product box. With forbidden and logopedia
        // on, reject mode is enabled and inverted mode is not.
        if (invertInteractable) {
            rejectButText.gameObject.SetActive(false);
            publishButText.gameObject.SetActive(true);
            sendRejectInteractable = () => !forbiddenContent.isOn &&
                                           !trashContent.isOn &&
                                           (rejectLanlevanCheckBox.isOn || rejectLogopediaCheckBox.isOn);
        }
        else {
            rejectButText.gameObject.SetActive(true);
            publishButText.gameObject.SetActive(false);
            sendRejectInteractable = () => (forbiddenContent.isOn ||
                                            trashContent.isOn) &&
                                           (rejectLanlevanCheckBox.isOn || rejectLogopediaCheckBox.isOn);
        }

        // Evaluated once here; later toggle changes take effect only when SetInteractRejectButton
        // is called again.
        SetInteractRejectButton();
    }

    /// <summary>
    /// A click runs the action, then hides the window and plays the sound. onClick is invoked
    /// without a null check, so it must not be null.
    /// </summary>
    public void SetRejectButtonOnClick(Action onClick) {
        sendRejectButton.onClick.RemoveAllListeners();
        sendRejectButton.onClick.AddListener(() => {
            onClick.Invoke();
            HideRejectLessonWindow();
            ClickSound();
        });
    }
    
    #endregion
    
    #region PublishLesson

    
    public void ShowPublishLessonWindow() => publishLessonWindow.SetActive(true);
    
    public void HidePublishLessonWindow() => publishLessonWindow.SetActive(false);

    /// <summary>
    /// Same product mapping as the reject window, read from the publish window's own boxes.
    /// </summary>
    public HashSet<string> GetProductsFromPublishWindow() {
        HashSet<string> products = new HashSet<string>();
        if (publishLanlevanCheckBox.isOn) products.Add(StatisticsProduct.cards_app_school.ToStringEnum());
        if (publishLogopediaCheckBox.isOn) products.Add(StatisticsProduct.logopedia.ToStringEnum());
        return products;
    }
    
    /// <summary>
    /// Pre-fills the product boxes from the lesson, then sets the send button, which needs at least
    /// one product.
    /// </summary>
    public void BuildPublishWindowFields(LessonResponseData lessonResponseData) {
        publishLanlevanCheckBox.isOn = lessonResponseData.content.ContainsLanlevanProduct();
        publishLogopediaCheckBox.isOn = lessonResponseData.content.ContainsLogopediaProduct();
        SetInteractPublishButton();
    }
    
    public void SetInteractPublishButton() {
        sendPublishButton.interactable = publishLanlevanCheckBox.isOn || publishLogopediaCheckBox.isOn;
    }

    /// <summary>
    /// Same order as the reject binding: action, hide, sound. onClick must not be null.
    /// </summary>
    public void SetPublishButtonOnClick(Action onClick) {
        sendPublishButton.onClick.RemoveAllListeners();
        sendPublishButton.onClick.AddListener(() =>
        {
            onClick.Invoke();
            HidePublishLessonWindow();
            ClickSound();
        });
    }
    #endregion
    
    #region Universal methods
    
    private void SetTextInputField(InputField field, string text) {
        field.text = text;
    }
    
    #endregion
    
    #region EditLessonWindow

    /// <summary>
    /// Besides filling the preview fields, the player type is also written back to the lesson
    /// controller through SetPlayerType.
    /// </summary>
    public void SetUpEditLessonWindow(CardsAppLessonData currentLesson)
    {
        SetLabelToEditField(currentLesson.Label);
        SetCurrentPlayerTypePreview(currentLesson.PlayerType);
    }
    
    public void CorrectEditLessonLabelField() {
        lessonLabelInEditTooltip.SetCardNameToToolTip(CardsAppLessonsController.Instance.CurrentLesson.Label);
    }
    public void SetLabelToEditField(string label) {
        lessonLabelInPreview.text = label;
    }
    /// <summary>
    /// Stores the full text first. Longer than 15 characters, the field shows the first 15 plus
    /// "..." and the tooltip holding the stored label is enabled. Selecting the field again
    /// restores the full label through EditLabelOnSelected.
    /// </summary>
    public void SetLabelByEditField() {
        CardsAppLessonsController.Instance.SetLabelCurrentLesson(lessonLabelInPreview.text);
        lessonLabelInEditTooltip.SetCardNameToToolTip(CardsAppLessonsController.Instance.CurrentLesson.Label);
        // For a 20-character label the field keeps its first 15 characters and "..." is appended.
        if (lessonLabelInPreview.text.Length > MAX_COUNT_LABEL_IN_EDIT_LESSON) {
            SetLabelToEditField(lessonLabelInPreview.text.Substring(0, MAX_COUNT_LABEL_IN_EDIT_LESSON) + "...");
            lessonLabelInEditTooltip.enabled = true;
        }
        else {
            lessonLabelInEditTooltip.enabled = false;
        }
    }
    
    /// <summary>
    /// Adds a listener on each call; Start calls it once.
    /// </summary>
    private void EditLabelOnSelected() {
        lessonLabelInPreview.onSelect.AddListener(_ => SetLabelToEditField(CardsAppLessonsController.Instance.CurrentLesson.Label));
    }
    private void SetCurrentPlayerTypePreview(string type)
    {
        SetPreviewCurrentPlayerText(CardsAppLessonData.TranslatePlayerType(type));
        CardsAppLessonsController.Instance.SetPlayerType(type);
    }

    public void SetPreviewCurrentPlayerText(string type)
    {
        currentPlayerTypeInPreview.text = type;
    }
    
    /// <summary>
    /// The UI passes an int that TypeByInt turns into a type, falling back to Default. Player, save
    /// and clear buttons are refreshed afterwards because they read IsWellFormedLesson.
    /// </summary>
    public void OnClickPlayerTypeInPreview(int type)
    {
        var currentType = TypeByInt(type);
        SetPreviewCurrentPlayerText(CardsAppLessonData.TranslatePlayerType(currentType));
        CardsAppLessonsController.Instance.SetPlayerType(CardsAppLessonData.GetPlayerType(currentType));

        ShowPreviewPlayerType(false);
        ShowPlayerBut();
        SaveClearButtonsShow(CurrentWindow);
    }
    #endregion

    #region SaveWindow

    public void SetUpSaveWindowInputFields(CardsAppLessonData currentLesson)
    {
        SetLessonIdToInputField(currentLesson.Id);
        SetLessonLabelToInputField(currentLesson.Label);

        SetUpCurrentPlayerType(currentLesson.PlayerType);
    }

    /// <summary>
    /// A negative id, which is used for lessons that have never been saved, leaves the field blank;
    /// otherwise invariant formatting prints 1234 as "1234" with no group separators.
    /// </summary>
    public void SetLessonIdToInputField(long id)
    {
        lessonId.text = id < 0 ? "" : id.ToString(CultureInfo.InvariantCulture);
    }

    public void SetLessonLabelToInputField(string label)
    {
        SetTextInputField(lessonLabel, label);

    }

    private void SetUpCurrentPlayerType(string type)
    {
        SetCurrentPlayerText(CardsAppLessonData.TranslatePlayerType(type));
        CardsAppLessonsController.Instance.SetPlayerType(type);
    }

    /// <summary>
    /// Any non-empty error shows brokenVideo instead of the sprite. Clearing
    /// ProcessExtractFirstFrame ends the extraction state that SetUpCustomLogo set.
    /// </summary>
    public void SetLogoImage(Sprite sprite, string error)
    {
        ProcessExtractFirstFrame = false;
        logoImage.sprite = string.IsNullOrEmpty(error)?sprite : brokenVideo;
    }

    /// <summary>
    /// async void: a video logo waits for the player to be free, then extracts a first frame
    /// asynchronously into SetLogoImage. Any other file goes through PictureRepository, and its
    /// callback passes an empty error.
    /// </summary>
    public async void SetUpCustomLogo(string imageLogo)
    {
        if (FileExplorerManager.IsVideoFile(imageLogo))
        {
            // ProcessExtractFirstFrame is set only after the wait, right before extraction starts,
            // and SetLogoImage clears it.
            await WaitUnBlockedPlayer();
            ProcessExtractFirstFrame = true;
            VideoPlayerUtility.CreateVideoPreview(videoPlayer, PictureRepository.Instance.FullPathToCustomFile(PictureRepository.FilterPictureFilename(imageLogo)), SetLogoImage);
        }
        else
        {
            // logoImage is passed to the repository together with the callback that sets the
            // sprite.
            PictureRepository.Instance.TryGetAndPut(imageLogo,
                PictureRepository.GetFactPicturePath(imageLogo), 
                cachedPicture => { SetLogoImage(cachedPicture.sprite, string.Empty); }, logoImage);
        }
    }

    public void SetCurrentPlayerText(string type) => currentPlayerType.text = type;

    /// <summary>
    /// The toggle only displays LessonPrivate here; it is made non-interactive before its value is
    /// set.
    /// </summary>
    public void SetUpPrivateToggle() {
        privateLesson.interactable = false;
        SetPrivateToggleIsOn(CardsAppLessonsController.Instance.LessonPrivate);
    }
    
    private void SetPrivateToggleIsOn(bool isOn) => privateLesson.isOn = isOn;

    /// <summary>
    /// The save window's counterpart of OnClickPlayerTypeInPreview: it updates the type text,
    /// stores the type, closes the chooser and refreshes dependent buttons.
    /// </summary>
    public void OnClickNewPlayerType(int type)
    {
        var currentType = TypeByInt(type);
        SetCurrentPlayerText(CardsAppLessonData.TranslatePlayerType(currentType));
        CardsAppLessonsController.Instance.SetPlayerType(CardsAppLessonData.GetPlayerType(currentType));
            
        ShowChooseTypeWindow(false);
        ShowPlayerBut();
        SaveClearButtonsShow(CurrentWindow);
    }
    #endregion

    /// <summary>
    /// New or personal lessons get Save, and all others get Copy. The id holder is hidden only for
    /// new lessons.
    /// </summary>
    public void SetUpSavesLabels()
    {
        bool state = CardsAppLessonsController.Instance.CurrentLessonNew|| CardsAppLessonsController.Instance.PersonalLesson;
        saveButton.gameObject.SetActive(state);
        copyButton.gameObject.SetActive(!state);

        holderId.SetActive(!CardsAppLessonsController.Instance.CurrentLessonNew);
        newLessonText.SetActive(CardsAppLessonsController.Instance.CurrentLessonNew);

        // The main text depends only on PersonalLesson, so a new lesson that is not personal shows
        // the Save button with COPY_SAVE_TEXT.
        mainTextSave.text = LanguageControl.languagecontrol.GetbyIndex(CardsAppLessonsController.Instance.PersonalLesson ? MAIN_SAVE_TEXT : COPY_SAVE_TEXT);
    }

    #region StackWindows

    public Windows CurrentWindow => currentWindow.Type;

    /// <summary>
    /// The same condition as RecordMode(CurrentWindow).
    /// </summary>
    public bool IsCreateLessonMode => CurrentWindow is Windows.DecksWindow or Windows.ThemesWindow;

    /// <summary>
    /// A mutable struct held in a field: Set on currentWindow changes the field in place. Nested
    /// marks a window whose opening logs no Out for the one beneath it and whose closing logs no In
    /// for the one revealed.
    /// </summary>
    private struct WindowStruct
    {
        public Windows Type;
        public object Data;
        public bool Nested;

        public void Set(Windows type, object data = null, bool nested = false) {
            Type = type;
            Data = data;
            Nested = nested;
        }
    }

    private WindowsTree windowsTree;
    /// <summary>
    /// Mirrors the top of windowsTree after each register and close; CurrentWindow reads its Type.
    /// </summary>
    private WindowStruct currentWindow;

    private void InitWindowsTree() {
        windowsTree = new(widowsContainer);
        currentWindow = new WindowStruct{Type = Windows.None};
    }

    /// <summary>
    /// For a new window it logs Out for the previous one (skipped when nested or when there was
    /// none), refreshes the back tooltip while the previous window is still the tree's top, records
    /// the window and logs In. Starting from an empty tree, Start followed by Decks logs In Start,
    /// Out Start and In Decks, leaving the tree as Start then Decks.
    /// </summary>
    public void RegisterOpeningWindow(Windows newWindow, bool nestedWindow = false, object data = null) {
        if (currentWindow.Type != newWindow) {
            if (!nestedWindow && currentWindow.Type != Windows.None) {
                EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, currentWindow.Type.ToString());
            }
            SetTooltipBackButton();
            currentWindow.Set(newWindow, data, nestedWindow);
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, currentWindow.Type.ToString());
        } else {
            // Re-registering the current window pops its tree entry, so the push below replaces it
            // instead of stacking it twice. No events are logged and the tooltip is unchanged.
            windowsTree.PopWindowWay();
        }

        // Runs in both branches, so openNextWindow always fires, even on re-registration.
        windowsTree.PushWindowWay(newWindow, data);
        openNextWindow?.Invoke(newWindow);
    }

    /// <summary>
    /// Logs Out for the closing window, pops it and reads the new top.
    /// </summary>
    private void RegisterClosingWindow()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, currentWindow.Type.ToString());
        windowsTree.PopWindowWay();
        var window = windowsTree.PeekWindowWay();
        // Nested is read from the window being closed, so closing a nested window logs no In for
        // the window revealed.
        if (!currentWindow.Nested) {
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, window.ToString());
        }
        // The restored window always gets null data and Nested false, whatever it was registered
        // with.
        currentWindow.Set((Windows)window);
        SetTooltipBackButton();
    }

    private void SetTooltipBackButton() {
        var tooltipText = windowsTree.GetBackButtonToolTipText();
        backButtonTooltip.SetCardNameToToolTip(tooltipText);
        SearchLessonsController.Instance.SetTooltipBackButton(tooltipText);
    }

    /// <summary>
    /// Hiding must run while the closing window is still the tree's top; popping before hiding
    /// would hide the window being returned to.
    /// </summary>
    public void BackButtonOnClick()
    {
        HidePreviousWindow();
        RegisterClosingWindow();
        ShowNextWindow();
    }

    /// <summary>
    /// Hides the tree's top window and the lesson preview without popping; mode switches register
    /// their new window afterwards.
    /// </summary>
    public void HidePreviousWindow()
    {
        windowsTree.PeekWindowWay().CallHideAction();
        CardsAppLessonsController.Instance.HideLessonPreview();
    }

    private void ShowNextWindow()
    {
        windowsTree.PeekWindowWay().CallShowAction();
    }
    #endregion

    #region Button controller

    /// <summary>
    /// Ignored when the toggle is already on or not interactable, so clicking the active mode again
    /// does nothing. Unlike StartRecordMode, there is no max-elements check here.
    /// </summary>
    public void RecordModeOn()
    {
        if (recordButton.isOn || !recordButton.interactable) return;
        HidePreviousWindow();
        BaseStartRecordMode();
    }
    
    public void LessonViewModeOn()
    {
        if (showCurrentLessonButton.isOn || !showCurrentLessonButton.interactable) return;
        HidePreviousWindow();
        CardsAppLessonsController.Instance.ShowCurrentLessonView();
    }

    public void PlayerModeOn()
    {
        if (playerButton.isOn || !playerButton.interactable) return;
        HidePreviousWindow();
        LessonPlayerController.Instance.StartLessonWithLessonInfo();
    }

    public void SearchLessonModeOn()
    {
        if (searchLessonButton.isOn || !searchLessonButton.interactable) return;
        HidePreviousWindow();
        SearchLessonsController.Instance.ShowAllLessonView();
    }

    /// <summary>
    /// Has no toggle guard; the window is registered before the classes manager is entered.
    /// </summary>
    public void ClassesManagerModeOn() {
        HidePreviousWindow();
        RegisterOpeningWindow(Windows.ClassesManagerWindow);
        ClassesManager.Instance.EntranceToClassesManager();
    }

    #endregion

    #region Audio help
        
    private List<AudioHelpPlaces> recordAdvancedHelps = new List<AudioHelpPlaces> {AudioHelpPlaces.LanlevanRecord};

    /// <summary>
    /// Rebuilds the list on every read. It first trims back to the LanlevanRecord entry at index 0,
    /// then adds one help for each element type the lesson still lacks, then always adds
    /// LanlevanFindCard. Last, it drops every help that was already listened to in full, which can
    /// leave the list empty. For example, a lesson with tests and own facts but no own tests or
    /// pupil slides yields LanlevanRecord, LanlevanAddOwnTest, LanlevanAddPupilSlide and LanlevanFindCard,
    /// before the listened filter runs.
    /// </summary>
    private List<AudioHelpPlaces> RecordAdvancedHelps
    {
        get
        {
            // Index 0 is always LanlevanRecord from the initializer.
            if (recordAdvancedHelps.Count > 1) recordAdvancedHelps.RemoveRange(1, recordAdvancedHelps.Count - 1);
            if (CardsAppLessonsController.Instance.GetCountObjectsInMyLesson("Test") < 1)
                recordAdvancedHelps.Add(AudioHelpPlaces.LanlevanAddTest);
            if (CardsAppLessonsController.Instance.GetCountObjectsInMyLesson("FactRequest") < 1)
                recordAdvancedHelps.Add(AudioHelpPlaces.LanlevanAddOwnFact);
            if (CardsAppLessonsController.Instance.GetCountObjectsInMyLesson("TestRequest") < 1)
                recordAdvancedHelps.Add(AudioHelpPlaces.LanlevanAddOwnTest);
            if (CardsAppLessonsController.Instance.GetCountObjectsInMyLesson("PupilSlide") < 1)
                recordAdvancedHelps.Add(AudioHelpPlaces.LanlevanAddPupilSlide);
            
            recordAdvancedHelps.Add(AudioHelpPlaces.LanlevanFindCard);

            recordAdvancedHelps = recordAdvancedHelps.Where(help => !audioHelp.audioHelpSpeeches[help.ToString()].FullListened)
                .ToList();

            return recordAdvancedHelps;
        }
    }

    /// <summary>
    /// Fewer than 3 facts, or an empty list after filtering, gives plain LanlevanRecord; otherwise
    /// a random entry is drawn. With fewer than 3 facts, || skips the getter entirely.
    /// </summary>
    private AudioHelpPlaces recordModeHelp
    {
        get
        {
            // Reading RecordAdvancedHelps here is what rebuilds recordAdvancedHelps, and
            // GetRandomElement then draws from that same field.
            if (CardsAppLessonsController.Instance.GetCountObjectsInMyLesson("Fact") < 3 || RecordAdvancedHelps.Count == 0)
                return AudioHelpPlaces.LanlevanRecord;
            return recordAdvancedHelps.GetRandomElement();
        }
    }

    /// <summary>
    /// Also clears any pending scene-click callback, such as the one that closes the player type
    /// choosers.
    /// </summary>
    public void HardStopAudioHelp() {
        audioHelp.StopAudioHelp();
        QuestSceneClickController.Instance.NullifyCallbackAfterClick();
    }

    /// <summary>
    /// No help plays on ThemesWindow, but the record toggle is switched on in every case.
    /// </summary>
    public void IsOnRecordModeToggle() {
        if (CurrentWindow != Windows.ThemesWindow) {
            var helpPlace = recordModeHelp;
            // Helps about own facts, own tests or pupil slides force the request toolbox open and
            // set its icon.
            if (helpPlace is AudioHelpPlaces.LanlevanAddPupilSlide or AudioHelpPlaces.LanlevanAddOwnTest
                or AudioHelpPlaces.LanlevanAddOwnFact) {
                ShowRequestEditorToolBoxForced();
            }
            audioHelp.ShowAudioHelp(helpPlace, "norlalin");
        }

        recordButton.isOn = true;
    }

    public void IsOnPlayerModeToggle()
    {
        audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanPleer, "norlalin");
        playerButton.isOn = true;
    }

    public void IsOnLessonViewModeToggle()
    {
        audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanView, "norlalin");
        showCurrentLessonButton.isOn = true;
    }
        
    public void IsOnSearchLessonModeToggle()
    {
        audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanSearch, "norlalin");
        searchLessonButton.isOn = true;
    }

    public void RecordCourseModeOn() {
        HidePreviousWindow();
        CardsAppCoursesController.Instance.CreateCurrentCourse();
        CardsAppCoursesController.Instance.ShowCurrentCourseView();
    }
    #endregion

    /// <summary>
    /// hide false restores the view. Windows without a case only get the audio cleanup when hiding.
    /// </summary>
    public override void HideCurrentAnyPicturesView(bool hide = true)
    {
        switch (CurrentWindow) {
            case Windows.DecksWindow:
                SetActiveDecks(!hide);
                break;
            case Windows.ThemesWindow:
                if (!hide)
                    CardsViewBase.Instance.SetImageForCurrentViewCards();
                CardsViewBase.Instance.SetActiveThemeWindow(!hide);
                break;
            // An empty lesson switches to record mode instead, whether hiding or showing;
            // RecordModeOn returns early if the record toggle is already on.
            case Windows.CurrentLessonWindow:
                if (CardsAppLessonsController.Instance.ObjectsInLessonCount < 1)
                {
                    RecordModeOn();
                    break;
                }
                CardsAppLessonsController.Instance.SetVisibleCurrentLessonView(!hide);
                break;
            case Windows.PlayerWindow:
                LessonPlayerController.Instance.HidePlayerUI(hide);
                break;
        }
            
        // Hiding also stops audio help, pending click callbacks and cached speech playback.
        if (hide)
        {
            HardStopAudioHelp();
            SpeechCashe.speechCashe.Stop();
        }
    }

    public void PlayAudioHelp(AudioHelpPlaces place, string npcName = "IRA_TEST_SPEAKER")
    {
        audioHelp.ShowAudioHelp(place, npcName);
    }
        
    /// <summary>
    /// Coroutine: waits in real time, so a zero time scale does not delay the help.
    /// </summary>
    public IEnumerator PlayAudioHelpWithDelay(AudioHelpPlaces place, string npcName, float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        PlayAudioHelp(place, npcName);
    }
    
    public const string START_BACK_TOOLTIP = "interface_label_509";
    
    /// <summary>
    /// The highlighted text is localized once now and captured by the lambda. The disabled text
    /// inserts the theme's quoted, localized name after the localized marker word. The current
    /// theme must be a DeckSounds key.
    /// </summary>
    private void SetToolTipTextToButtonTest()
    {
        string translatedEnableText = "OpenTestMode".GetLocalization();
        buttonTestToolTipHolder.SetHighlightedText(() => translatedEnableText);

        // A null template becomes empty before the insertion.
        var templateDisableText = BUTTON_TEST_DISABLE_TEXT.GetLocalization() ?? "";
        string cardsAppName = TagRepository.Instance.DeckSounds[ThemeViewSchoolController.Instance.CurrentTheme];
        string cardsAppNameText = $"«{cardsAppName.GetLocalization()}»";
        var translatedDisableText = templateDisableText.InsertWordInTextAfterWord(
            targetWord: cardsAppNameText,
            afterWord: DISABLE_BUTTON_FOR_THEME_WORD.GetLocalization()
        );
        buttonTestToolTipHolder.SetDisableText(() => translatedDisableText);
    }

    private const int MAX_COUNT_LABEL_IN_EDIT_LESSON = 15;
    
    /// <summary>
    /// Over the limit, it shows the warning, closes an open fact view or otherwise an open test
    /// view (never both) and returns true; under the limit it changes nothing and returns false.
    /// </summary>
    public bool CheckAndShowWarningMaxCountElements()
    {
        if (CardsAppLessonsController.Instance.ExceededMaxLessonElements) {
            MaxElementsWarningShow(true);
            if (FactGUI.Instance.FactShowed) {
                FactGUI.Instance.OnClickHide();
            }
            else if (TestView.Instance.TestsIsShowed) {
                TestView.Instance.ShowTestView(false);
            }

            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Checks the element limit first; BaseStartRecordMode and RecordModeOn skip that check.
    /// </summary>
    public void StartRecordMode()
    {
        if (CheckAndShowWarningMaxCountElements()) return;
        
        BaseStartRecordMode();
    }

    /// <summary>
    /// The order matters. The record toggle and its help are set first, then the start window is
    /// hidden and the decks are shown.
    /// </summary>
    public void BaseStartRecordMode()
    {
        IsOnRecordModeToggle();
        ShowStartWindow(false);
        SetActiveDecks(true);
        // Clearing the theme makes SetActiveDecksAndThemeWindow and TestsButtonsControl treat the
        // decks as the active view and enable the test button.
        ThemeViewSchoolController.Instance.SetCurrentTheme("");
        CardsAppLessonsController.Instance.CreateCurrentLesson(CardsAppLessonsController.Instance.CurrentLessonResponseData);
        RegisterOpeningWindow(Windows.DecksWindow);
        // Runs after CreateCurrentLesson, because it reads the current lesson's Id and response
        // data.
        BuildStatesModeratorsButtons();
        TestsButtonsControl();
        SwitchNPC(true);
    }

    /// <summary>
    /// Silences all NPCs first, then swaps which NPC is in view before the chosen one speaks.
    /// </summary>
    public void SayTheme(string theme)
    {
        QuestController.ShutUpEveryoneNPC();
            
        var isLogopediaTheme = IsLogopediaTheme(theme);
        // Only one NPC is in view at a time: IRA for logopedia themes, norlalin for all others.
        SwitchNPC(!isLogopediaTheme);
        NPC npc = QuestController.GetNPC(isLogopediaTheme ? "IRA_THEME_SPEAKER" : "norlalin");
            
        string tag = TagRepository.Instance.DeckSounds[theme];
        // The double-click help follows only when the theme sound was listened to in full.
        npc.Say(tag, fullListening =>
        {
            if (fullListening) PlayAudioHelp(AudioHelpPlaces.LanlevanDoubleClickFact, "norlalin");
        });
    }

    public void ShowThemeIRA()
    {
        if (!IsLogopediaTheme(ThemeViewSchoolController.Instance.CurrentTheme)) return;
        QuestController.GetNPC("IRA_THEME_SPEAKER").Appear();
    }

    /// <summary>
    /// A blank theme returns false before the DeckSounds lookup; otherwise the theme's sound tag
    /// must resolve to the "IRA" character.
    /// </summary>
    public bool IsLogopediaTheme(string theme)
    {
        if (string.IsNullOrWhiteSpace(theme)) return false;
        
        string tag = TagRepository.Instance.DeckSounds[theme];
        string character = SoundResourceLoader.Instance.SoundDescriptors.GetCharacter(tag);
        
        return character=="IRA";

    }

    /// <summary>
    /// Moves the NPCs by anchored position instead of activating or deactivating them; true shows
    /// norlalin and hides IRA.
    /// </summary>
    private void SwitchNPC(bool activeNorlalin)
    {
        if (activeNorlalin)
        {
            ira.anchoredPosition = hidedPositionIRA;
            norlalin.anchoredPosition = openedPositionNorlalin;
        }  
        else
        {
            ira.anchoredPosition = openedPositionIRA;
            norlalin.anchoredPosition = hidedPositionNorlalin;
        }
    }

    /// <summary>
    /// StartWindow is registered first, so ShowObjects sees it (toolbar lowered, back button
    /// hidden) before the start window itself is shown.
    /// </summary>
    public void GoToStartWindow()
    {
        RegisterOpeningWindow(Windows.StartWindow);
        CardsAppLessonsController.Instance.SaveWindowHide();
        ShowStartWindow(true);
        LessonNameInStartWindow();
        audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanStart, "norlalin");
        audioHelp.ShowAudioHelp(AudioHelpPlaces.LanlevanEducationalVideos, "norlalin");
        UnSavedLessonButtonShow();
        SwitchNPC(true);
    }

    public void GoToPlayerWindow()
    {
        RegisterOpeningWindow(Windows.PlayerWindow);
        IsOnPlayerModeToggle();
        LessonPlayerController.Instance.StartLessonWithLessonInfo();
    }

    /// <summary>
    /// When CheckUnSaveLesson returns true, the reset is left to the callback passed in, which
    /// opens the overwrite warning whose Continue runs ResetCurrentLesson; on false the reset
    /// happens at once.
    /// </summary>
    public void ClearCurrentLesson()
    {
        if (CardsAppLessonsController.Instance.CheckUnSaveLesson(() => ShowWarningBeforeOverWriteLesson(ResetCurrentLesson))) return;

        ResetCurrentLesson();
    }

    public void GoToHistory()
    {
        SearchLessonsController.Instance.ShowAllLessonView();
        SearchLessonsController.Instance.HistoryToggleIsOn(true);
        SearchLessonsController.Instance.SetHistoryMode();
        CardsAppLessonsController.Instance.HideLessonPreview();
        SearchLessonsController.Instance.GoToFirstUnSaveLesson();
    }

    public void DownloadNewVersionApp()
    {
        UpdateNotificationControl.Instance.DownLoad();
    }

    /// <summary>
    /// Navigates back to the start window only when it is not already current, then clears the
    /// lesson and the tag field, refreshes the start name (its holder hides once the lesson is
    /// null) and deletes temp images and the current language's temp audio.
    /// </summary>
    private void ResetCurrentLesson()
    {
        // The Id is logged before ClearCurrentLesson runs, while the lesson is still available.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonClosed, CardsAppLessonsController.Instance.CurrentLesson.Id.ToString());
        if(CurrentWindow!=Windows.StartWindow)
        {
            HidePreviousWindow();
            GoToStartWindow();
        }
            
        CardsAppLessonsController.Instance.ClearCurrentLesson();
        CardsAppSchoolTagsEditor.Instance.ClearTagField();
        LessonNameInStartWindow();
        PictureRepository.Instance.DeleteAllTempImages();
        SoundResourceLoader.Instance.DeleteAllTempAudio(LanguageControl.languagecontrol.Language.ToString());

    }
}
