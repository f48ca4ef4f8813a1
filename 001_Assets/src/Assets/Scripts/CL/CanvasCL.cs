/*
 * Runs the main canvas as a single live instance that owns one CellField, built in Awake, and the
 * static canvas Mode. It routes the loading, previewing, saving, clearing and resetting of studies
 * through that field. Loading runs LoadStudy, then ShowStudy, which sets the mode and puts the
 * study on the field; ShowStudyWithPredefinedResolution then clears the field, rescales it to the
 * study's recorded width and passes it to StudyRebuilder according to Mode. Steps that could lose
 * edits first open a confirmation window, whose callbacks reload or reset the canvas. The
 * CurrentStudy tuple is shared state that most members read, and the AutoScroller's scroll and
 * add-row callbacks are forwarded to subscribers and to the field.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using CL;
using CL.Preferences;
using CL.UI;
using CL.UI.CanvasContent;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL {
public class CanvasCL : MonoBehaviour, IAutoScrollable {
    /// <summary>
    /// Set in Awake. The first instance keeps it, unless PreloaderContent.outOfAccount is true;
    /// then a later instance takes it over instead of being destroyed.
    /// </summary>
    public static CanvasCL Instance { get; private set; }
    public static IAutoScrollable AutoScrollableCanvas { get; private set; }
    /// <summary>
    /// Starts as an empty lambda, so InvokeAutoScrolled can raise it with no subscribers and no
    /// null check.
    /// </summary>
    private event Action<Vector2, float> AutoScrolled = (a, b) => { };
    /// <summary>
    /// Raised by ClearCanvas after the field is emptied; the empty default means raising it needs
    /// no null check.
    /// </summary>
    public event Action OnCanvasCleared = () => { };

    [SerializeField] private Transform blocksRoot;
    [SerializeField] private RectTransform rect;
    [SerializeField] private RectTransform scrollingContent;
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private CanvasScaler mainCanvasScaler;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private RectTransform middleGroupRect;
    [SerializeField] private AutoScroller autoScroller;
    [SerializeField] private MainWindowVisibilityController visibilityController;
    [SerializeField] private ActiveStudyNameController activeStudyNameController;

    public CellField CurrentCellField { get; private set; }

    /// <summary>
    /// The border offset widens the usable span by 0.001 on each side. For example, with width 1000
    /// and padding 20, RightBorder is 980.001 and LeftBorder is 19.999.
    /// </summary>
    public float RightBorder => rect.rect.width - CellField.CurrentPadding + CUSTOM_BORDER_OFFSET;
    public float LeftBorder => CellField.CurrentPadding - CUSTOM_BORDER_OFFSET;
    public float CanvasHeight => rect.rect.height;
    /// <summary>
    /// Dereferences CurrentStudy.Item2 without a check, and Item2 is null after ResetCurrentStudy,
    /// so callers need IsStudyAvailable to be true first.
    /// </summary>
    public long CurrentStudyID => CurrentStudy.Item2.GetID();
    /// <summary>
    /// Short-circuits on the flag, so the null Item2 left by a reset is never touched.
    /// </summary>
    public bool IsStudyAvailable => CurrentStudy.Item1 && CurrentStudy.Item2.HasStudy();
    public float CanvasScale => mainCanvas.transform.localScale.x;
    /// <summary>
    /// Screen.width is an int, but the reference width is a float, so the division is in floats:
    /// 960 over 1920 gives 0.5.
    /// </summary>
    public float CurrentScaleRatio => Screen.width / mainCanvasScaler.referenceResolution.x;

    /// <summary>
    /// Stores a zero-based value and reads it back with startPageNumber added. Setting 0 reads back
    /// as 1, and setting 3 reads back as 4; every set raises OnPageChanged.
    /// </summary>
    public int CurrentPageNumber {
        get => currentPageNumber + startPageNumber;
        set {
            currentPageNumber = value;
            OnPageChanged();
        }
    }

    /// <summary>
    /// Static, so it outlives any one instance; the first Awake starts it as NotOnCanvasMode.
    /// </summary>
    public static CanvasMode Mode { get; private set; }

    private const string SUCCESS_LABEL = "authorization_label_19";
    private const string CAN_NOT_SAVE_PROGRESS_LABEL = "newcl_label_1444";

    private float defaultRatio = 0.19074073f;

    private const string CANT_PREVIEW_EMPTY_STUDY = "newcl_label_1568";

    private const string EVENT_LOCATION = "CanvasCL";

    /// <summary>
    /// Logs the events before assigning Mode. Any mode whose enum is not Disabled sends an In event
    /// and then a SetMode event; Disabled sends only an Out event.
    /// </summary>
    private static void SetMode(CanvasMode mode) {
        Debug.Log($"Setting mode: {mode}");
        if (mode.GetEnum() != CanvasModes.Disabled) {
            SendEvent(UserEventType.EventType.In, "Get on canvas");
            SendEvent(UserEventType.EventType.SetMode, $"Set mode {mode}");
        } else {
            SendEvent(UserEventType.EventType.Out, $"Out of canvas with {mode}");
        }

        Mode = mode;
    }

    private static void SendEvent(UserEventType.EventType eventType, string details) {
        EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
    }

    /// <summary>
    /// A surviving instance runs Init once here; a destroyed duplicate returns before Init and
    /// AutoScrollableCanvas are touched.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
            Mode = new NotOnCanvasMode();
        } else {
            Debug.LogError("Second instance of GraphPanel!");
            if (PreloaderContent.outOfAccount)
                Instance = this;
            else {
                Destroy(gameObject);
                return;
            }
        }

        AutoScrollableCanvas = this;
        Init();
    }

    private void Start() {
        // Horizontal scrolling stays off until OnWindowResized reports a grid wider than zero.
        scrollRect.horizontal = false;
        // Paired with the unsubscribe in OnDestroy, so a destroyed canvas is not called on resize.
        WindowFrameController.Instance.WindowResized += OnWindowResized;
    }

    private void OnDestroy() {
        WindowFrameController.Instance.WindowResized -= OnWindowResized;
    }

    /// <summary>
    /// Preview needs at least one widget. When a saved study exists, both the update action and the
    /// plain callback of the confirmation lead to AfterSaveStudyWindowClosed. When it does not, the
    /// second action gathers the unsaved field state instead.
    /// </summary>
    public void GoToPreview() {
        if (CurrentCellField.WidgetsCount > 0)
            InvokeSaverWindowWithCallback(AfterSaveStudyWindowClosed,
                async () => await AfterSaveStudyWindowClosedWithCurrentStudySetting());
        else
            LoadingProgress.instance.RedProgramMessageShow(CANT_PREVIEW_EMPTY_STUDY);
    }

    /// <summary>
    /// ClearCanvas empties only the field, so CurrentStudy can still be read afterwards. A study
    /// with ID 5 that the main repository holds is loaded from there, with draft priority off. An
    /// ID of -1, or an ID the repository does not hold, loads the study held on the field.
    /// </summary>
    private void AfterSaveStudyWindowClosed() {
        ClearCanvas();

        //если есть сохранённая версия, загружать из основного репо. Если в нем нет - загружать текущее состояние
        var sourceStudy = CurrentStudy.Item2.GetStudy();
        var studyToLoad = (sourceStudy.ID > -1) && (MainStudyRepository.Instance.ContainsStudy(sourceStudy.ID))
            ? MainStudyRepository.Instance.StudyById(sourceStudy.ID).GetStudyWithDraftPriority(false)
            : sourceStudy;
        LoadStudyAsPreview(studyToLoad);
    }

    private async Task AfterSaveStudyWindowClosedWithCurrentStudySetting() {
        // Gathering has to happen before ClearCanvas, because the blocks are collected from the
        // field that clearing empties. If gathering throws, the canvas is never cleared.
        var studyToLoad = await GetStudyToSave();
        ClearCanvas();
        LoadStudyAsPreview(studyToLoad);
    }

    private void SetModeToPreview() {
        PlayMode previewMode = new PlayMode(ResolveIntentionForPreview());
        SetCanvasMode(previewMode);
    }

    private void LoadStudyAsPreview(Study study) {
        PlayMode previewMode = new PlayMode(ResolveIntentionForPreview());
        LoadStudy(study, previewMode);
    }

    /// <summary>
    /// Maps each edit intention to its preview counterpart. Any other intention, including every
    /// play intention, throws, so this works only from edit mode.
    /// </summary>
    private ModeIntention ResolveIntentionForPreview() {
        switch (Mode.GetIntention()) {
            case ModeIntention.Edit_ContentCreation:
                return ModeIntention.Play_PreviewAsAuthor;
            case ModeIntention.Edit_ReviewAndEdit:
                return ModeIntention.Play_PreviewAsEditor;
            case ModeIntention.Edit_DraftModeration:
                return ModeIntention.Play_PreviewDraftAsModerator;
            case ModeIntention.Edit_ContentModeration:
                return ModeIntention.Play_PreviewContentAsModerator;
            default:
                throw new Exception("We don't know how to resolve the intention");
        }
    }

    //Перезагружает исследование, сброшенное при переходе в режим preview, в режим редактирования
    public void LoadCurrentStudyFromPlayToEditMode() {
        // Read before clearing. ClearCanvas leaves CurrentStudy set, so the study dropped from the
        // field on entering preview is still reachable here.
        var studyToLoad = CurrentStudy.Item2.GetStudy();
        ClearCanvas();
        ReloadStudyFromPlayToEditMode(studyToLoad);
    }

    private void ReloadStudyFromPlayToEditMode(Study study) {
        EditMode editModeToSet = new EditMode(ResolveIntentionForEditModeAfterPreview());
        LoadStudy(study, editModeToSet);
    }

    /// <summary>
    /// Inverse of ResolveIntentionForPreview, except that Play_PlayAuthored also returns to
    /// Edit_ContentCreation; any other intention throws.
    /// </summary>
    private ModeIntention ResolveIntentionForEditModeAfterPreview() {
        switch (Mode.GetIntention()) {
            case ModeIntention.Play_PlayAuthored:
            case ModeIntention.Play_PreviewAsAuthor:
                return ModeIntention.Edit_ContentCreation;
            case ModeIntention.Play_PreviewAsEditor:
                return ModeIntention.Edit_ReviewAndEdit;
            case ModeIntention.Play_PreviewDraftAsModerator:
                return ModeIntention.Edit_DraftModeration;
            case ModeIntention.Play_PreviewContentAsModerator:
                return ModeIntention.Edit_ContentModeration;
            default:
                throw new Exception("We don't know how to resolve the intention");
        }
    }

    public void OnLeaveCanvas() {
        CheckAndResetCanvas(() => {
            EnterWindowTabsManager.Instance.OpenEnterWindow();
        });
    }

    public void CheckAndResetCanvas(Action callback) {
        // Only edit mode with at least one added block asks to save. Both window outcomes reset
        // the canvas as leaving and then run callback, which may be null.
        if (Mode.ResolveBool(ModeCheckBool.EditAnd, CurrentCellField.AnyBlockAdded)) {
            Action innerCallback = () => {
                ResetCanvas(true);
                callback?.Invoke();
            };

            InvokeSaverWindowWithCallback(innerCallback, innerCallback);
        } else {
            ResetCanvas(true);
            callback?.Invoke();
        }
    }

    /// <summary>
    /// Fill callback functions with the expected behavior after saving
    /// </summary>
    private void InvokeSaverWindowWithCallback(Action studyExistsCallback, Action noStudyExistsCallback) {
        // An ID of -1 marks a study that was never saved, so only a study that is available and
        // has a real ID gets the update prompt. Otherwise the save prompt is shown.
        if (IsStudyAvailable && CurrentStudy.Item2.GetID() != -1) {
            WindowConfirmation.Instance.InvokeWindowConfirmation(
                () => SaveStudyController.Instance.UpdateStudyFromPopUp(studyExistsCallback),
                studyExistsCallback,
                LanguageControl.languagecontrol.GetbyIndex(UPDATE_STUDY_CONFIRMATION_LABEL));
        } else {
            WindowConfirmation.Instance.InvokeWindowConfirmation(
                () => SaveStudyController.Instance.SaveStudyFromPopUp(studyExistsCallback),
                noStudyExistsCallback,
                LanguageControl.languagecontrol.GetbyIndex(SAVE_STUDY_CONFIRMATION_LABEL));
        }
    }

    public void StartNewCellFieldInDemoMode() {
        DemoMode demoModeToSet = new DemoMode();
        StartNewCellFieldAndResetBlockId(demoModeToSet);
    }

    public void StartNewCellFieldInEditMode() {
        EditMode editModeToSet = new EditMode(ModeIntention.Edit_ContentCreation);
        StartNewCellFieldAndResetBlockId(editModeToSet);
    }

    private void SetCanvasMode(CanvasMode modeToSet) {
        // Mode is assigned first, so every later Resolve call in this method and in the field sees
        // the new mode.
        SetMode(modeToSet);
        ResetChosenBlock(modeToSet.Resolve(ModeCheck.IsEdit));
        CurrentCellField.SetWidgetsEditMode();
        visibilityController.OnModeSet(modeToSet.GetEnum());
        if (Mode.Resolve(ModeCheck.IsEdit))
            global::CL.UI.TemplatesTabController.Instance.UpdateTemplatesView();

        // Demo mode pins the view at the top and disables scrolling; ResetCanvas is what unpins
        // it.
        if (Mode.Resolve(ModeCheck.IsDemo))
            BlockScrollbarAtTopPosition();

        EnterWindowTabsManager.Instance.CloseEnterWindow();
        ResetScrollbar();
    }

    private void ResetChosenBlock(bool editMode) {
        BlockClickManager.Instance.TryUnsetBlock(editMode);
    }

    public bool ShouldAskForProgressSave() {
        return Mode.ResolveBool(ModeCheckBool.PlayAnd, IsStudyAvailable && CurrentCellField.AnyBlockAdded);
    }

    public bool ShouldAskForStudySave() {
        return Mode.ResolveBool(ModeCheckBool.EditAnd,
            CurrentStudy.Item1 && CurrentCellField.AnyBlockAdded && !CurrentStudy.Item2.HasStudy());
    }

    public bool ShouldAskForStudyUpdate() {
        return Mode.ResolveBool(ModeCheckBool.EditAnd,
            IsStudyAvailable && CurrentCellField.AnyBlockAdded);
    }

    private void Init() {
        CurrentCellField = new CellField(rect, scrollingContent, autoScroller, blocksRoot);
        CurrentCellField.Init();
        autoScroller.Init(InvokeAutoScrolled, AddRow);
    }

    private const float CUSTOM_BORDER_OFFSET = 0.001f;
    private const int INVERTED_CANVAS_SCALE = 100;

    private void OnWindowResized() {
        Debug.LogError($"OnWindowResized: {Screen.width} {Screen.height}");
        // A positive gridWidth means the grid is wider than the view. Content then stops
        // stretching, because anchorMax.x is 0, and takes its width from sizeDelta, for example
        // 1400, with horizontal scrolling on. Otherwise it stretches again with a zero width
        // delta.
        CurrentCellField.TryResizeGridAndGetWidth(out var gridWidth);
        if (gridWidth > 0) {
            scrollRect.horizontal = true;
            scrollingContent.anchorMax = new Vector2(0, scrollingContent.anchorMax.y);
            scrollingContent.sizeDelta = new Vector2(gridWidth, scrollingContent.sizeDelta.y);
        } else {
            scrollRect.horizontal = false;
            scrollingContent.anchorMax = new Vector2(1, scrollingContent.anchorMax.y);
            scrollingContent.sizeDelta = new Vector2(0, scrollingContent.sizeDelta.y);
        }
    }

    private const string CLEAR_CANVAS_CONFIRMATION_LABEL = "interface_label_1185";
    private const string UPDATE_STUDY_CONFIRMATION_LABEL = "interface_label_1206";
    private const string SAVE_STUDY_CONFIRMATION_LABEL = "newcl_label_1286";
    private const float SCROLL_START_VERTICAL_POSITION_VALUE = 1f;
    private const float SCROLL_START_HORIZONTAL_POSITION_VALUE = 0f;

    public void CreateBlockByButton(Block block, string templateLabel) {
        SendEvent(UserEventType.EventType.AddBlock, $"Add block {block} with label {templateLabel}");
        // The block is set up under blocksRoot before scrolling, because ScrollToBlock reads its
        // RectTransform position.
        block.InitOnCreation(blocksRoot, templateLabel);
        ScrollToBlockAndHighlightIt(block);
    }

    public void ScrollToBlockAndHighlightIt(Block block) {
        ScrollToBlock(block);
        block.Highlight();
    }

    private void ScrollToBlock(Block block) {
        var widgetRectTransform = block.GetRectTransform();
        // Forces a layout pass, so both positions read below reflect any just-added block.
        Canvas.ForceUpdateCanvases();
        // Converts the content position and the block position into the scroll rect's space and
        // subtracts them. With content at y 0 and the block at -500, the content's
        // anchoredPosition.y becomes 500, which lifts the block to the content's top edge; x is
        // kept.
        var yPosition = scrollRect.transform.InverseTransformPoint(scrollRect.content.transform.position).y -
                        scrollRect.transform.InverseTransformPoint(widgetRectTransform.position).y;
        var anchoredPosition = scrollRect.content.anchoredPosition;
        scrollRect.content.anchoredPosition = new Vector2(anchoredPosition.x, yPosition);
    }

    public async Task CreateAndConfigureBlock(Block block, BlockData blockData, string templateLabel, long studyID) {
        SendEvent(UserEventType.EventType.AddBlock, $"Add and configure block {block} with label {templateLabel}");
        await block.InitOnLoad(blocksRoot, templateLabel, blockData, studyID);
    }

    public async Task<Study> GetStudyToSave() {
        var name = activeStudyNameController.NameOfCurrentStudy;
        Debug.Log("gonna save canvas with name: " + name);
        // Builds the field on demand, so saving still works if Awake has not yet run Init.
        if (CurrentCellField == null) Init();

        //попробовать сохранить исследование - сбор данных виджетов
        try {
            var studyToSave = await CurrentCellField.GetStudyToSave();
            studyToSave.SetLabel(name);
            return studyToSave;
        } catch (BlockLoadException ex) {
            //сбой сохранения - сообщаем юзеру, не показываем подтверждающее окно
            Debug.LogError("Error while gathering study to save, aborting. " + ex);
            LoadingProgress.instance.RedProgramMessageShow("interface_label_566");
            // Shows the error message and then rethrows, so callers such as the preview path stop
            // before they clear or load anything.
            throw;
        } catch (Exception ex) {
            //сбой сохранения - сообщаем юзеру, не показываем подтверждающее окно
            Debug.LogError("Error while gathering study to save, aborting. " + ex);
            LoadingProgress.instance.RedProgramMessageShow("interface_label_566");
            throw;
        }
    }

    private const string STUDY_LOAD_FAILED_LABEL = "interface_label_1193";

    public async Task LoadStudyWithMediaCheck(Study study, bool isDraft, string dlc, CanvasMode mode) {
        try {
            LoadingProgress.isOn = true;
            // ConfigureAwait(true) resumes on Unity's context, so LoadStudy touches scene objects
            // from the main thread.
            if (!await study.CheckStudyMedia(study.ID, dlc).ConfigureAwait(true)) {
                // When media is missing, the study is downloaded and loaded in the callback, and
                // the downloaded copy is given the original ID. LoadingProgress.isOn is cleared
                // only once that load finishes.
                TemporaryStudyRepository.Instance.DownloadStudyWithMedia(study.ID, isDraft, null,
                    loadedStudy => {
                        loadedStudy.SetID(study.ID);
                        LoadStudy(loadedStudy, mode);
                        LoadingProgress.isOn = false;
                    });
            } else {
                LoadingProgress.isOn = false;
                LoadStudy(study, mode);
            }
        } catch (Exception e) {
            Debug.LogError($"LoadStudyWithContentCheck got exception: {e}");
            LoadingProgress.isOn = false;
            UnhandledExceptionDisplayer.ShowExceptionToUser(e);
            throw;
        }
    }

    public void LoadStudy(Study study, CanvasMode modeToSet) {
        ShowStudy(study, "", modeToSet);
        // A vertical value of 1 is the top and a horizontal value of 0 is the left edge.
        SetScrollToStartPosition();
    }

    public void LoadReport(Study report, string studentName) {
        LoadReport(report, CanvasScalerManager.GetCurrentResolution().x, studentName);
    }

    public void LoadReport(Study report, int currentScreenWidth, string studentName) {
        var modeToSet = new ReportMode();
        // Reports set the mode directly and skip SetStudyOnField, so CurrentStudy keeps whatever
        // was set before.
        SetCanvasMode(modeToSet);
        ShowStudyWithPredefinedResolution(report, currentScreenWidth, studentName);
        SetScrollToStartPosition();
    }

    private void ShowStudyWithPredefinedResolution(Study study, int currentScreenWidth, string studentName) {
        ClearCanvas();
        try {
            // Rescales only when the study records a width that differs from the current one. For
            // example, 1920 recorded against 960 now gives a multiplier of 0.5, and InitCellRows
            // rebuilds the rows at that size. Otherwise the static multiplier from any earlier
            // load stays in place.
            if (study.TryGetOriginalResolutionWidth(out var originalWidth)) {
                if (originalWidth != currentScreenWidth) {
                    var multiplier = currentScreenWidth / (float) originalWidth;
                    CellField.SetSizeMultiplier(multiplier);
                    CurrentCellField.InitCellRows();
                }
            }

            TryGetOriginalPreferencesForStudy(study);
            // Modes not listed here, such as not-on-canvas, load no blocks but still take the
            // study's name.
            switch (Mode.GetEnum()) {
                case CanvasModes.Demo:
                    StudyRebuilder.Instance.LoadMaquette(study, CurrentCellField, blocksRoot);
                    break;
                case CanvasModes.Edit:
                case CanvasModes.Play:
                    StudyRebuilder.Instance.LoadStudy(study, CurrentCellField, blocksRoot);
                    break;
                case CanvasModes.Report:
                    StudyRebuilder.Instance.LoadReport(study, CurrentCellField, blocksRoot, studentName);
                    break;
            }

            activeStudyNameController.SetNewName(study.Label);
        } catch (BlockLoadException e) {
            // A failed block load clears the field and drops CurrentStudy without refreshing the
            // save buttons. The name falls back to its default.
            Debug.LogError("failed to load block. " + e.Message + ". Aborting study load");
            ClearCanvas();
            ResetCurrentStudy(false);
            activeStudyNameController.SetDefaultName();
            LoadingProgress.instance.RedProgramMessageShow(STUDY_LOAD_FAILED_LABEL);
        }
    }

    /// <summary>
    /// Each of the three preference sets is loaded and entered only if the study carries JSON for
    /// it; missing sets are left untouched.
    /// </summary>
    private void TryGetOriginalPreferencesForStudy(Study study) {
        if (study.TryGetOriginalSensorDigitizationPreferences(out var json)) {
            LockedDigitizationPreferencesOnPages.Instance.TryLoadDigitizationPreferencesData(json);
            LockedDigitizationPreferencesOnPages.Instance.OnEnterStudy();
        }

        if (study.TryGetOriginalOscillographPreferences(out var oscillographJson)) {
            LockedOscillographPreferencesOnPages.Instance.TryLoadOscillographPreferencesData(oscillographJson);
            LockedOscillographPreferencesOnPages.Instance.OnEnterStudy();
        }
        
        if (study.TryGetOriginalSoundPreferences(out var soundJson)) {
            LockedSoundPreferencesOnPages.Instance.TryLoadSoundPreferencesData(soundJson);
            LockedSoundPreferencesOnPages.Instance.OnEnterStudy();
        }
    }

    private void ShowStudy(Study study, string studentName, CanvasMode modeToSet) {
        SetCanvasMode(modeToSet);
        SetStudyOnField(study);
        // In edit mode, block numbering continues after the study's highest ID, so new blocks do
        // not reuse existing IDs: a maximum of 12 makes the next ID 13.
        if (Mode.Resolve(ModeCheck.IsEdit))
            Block.SetNextID(study.GetMaxBlockID() + 1);
        // SetStudyOnField must run after SetCanvasMode, because it reads the play flag from Mode.
        ShowStudyWithPredefinedResolution(study, CanvasScalerManager.GetCurrentResolution().x, studentName);
    }

    private void SetScrollToStartPosition() {
        scrollRect.verticalNormalizedPosition = SCROLL_START_VERTICAL_POSITION_VALUE;
        scrollRect.horizontalNormalizedPosition = SCROLL_START_HORIZONTAL_POSITION_VALUE;
    }

    public void ResetCanvasAndStudy() {
        // Does nothing outside edit mode. The confirmed reset passes false, so Mode stays as it is
        // and the user stays on the canvas.
        if (!Mode.Resolve(ModeCheck.IsEdit)) return;

        WindowConfirmation.Instance.InvokeWindowConfirmation(() => {
            SendEvent(UserEventType.EventType.ResetCanvasAndStudy, "Reset canvas and study by button");
            ResetCanvas(false);
        }, LanguageControl.languagecontrol.GetbyIndex(CLEAR_CANVAS_CONFIRMATION_LABEL));
    }

    private void ResetCanvas(bool leavingCanvas) {
        ClearCanvas();
        activeStudyNameController.SetDefaultName();
        // True refreshes the save buttons, unlike the reset after a failed load.
        ResetCurrentStudy(true);
        UnblockScrollbarFromTopPosition();
        LinkManager.Instance.OnLeaveCanvas();
        CanvasContentController.Instance.TurnOffContentView();
        TableFormulaManager.Instance.OnLeaveCanvas();
        LockedDigitizationPreferencesOnPages.Instance.OnLeaveCanvas();
        // Sets the stored value to 0, which reads back as page 1 and raises OnPageChanged.
        ResetCurrentPageNumber();
        // Only leaving the canvas switches Mode to NotOnCanvasMode; an in-place reset keeps the
        // current mode.
        if (leavingCanvas)
            SetMode(new NotOnCanvasMode());
    }

    private void ResetCurrentPageNumber() {
        CurrentPageNumber = 0;
    }

    /// <summary>
    /// Empties only the field. CurrentStudy, the name and the mode stay, so callers reset them as
    /// needed.
    /// </summary>
    private void ClearCanvas() {
        CurrentCellField.ClearCellField();
        OnCanvasCleared();
    }

    public async Task<(Study study, FilesForReport files)> GetDataForReport() {
        var gatheredDataForReport = await CurrentCellField.GetDataForReport();
        // Pairs the gathered blocks with the current study's data in a new Study, which needs
        // CurrentStudy to be set.
        return (new Study(CurrentStudy.Item2.GetStudy(), gatheredDataForReport.Blocks), gatheredDataForReport.Files);
    }

    public async Task SaveProgress() {
        try {
            var progress = await CurrentCellField.GetBlocksProgress();
            StudyProgressRepository.Instance.AddProgress(progress);
            LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_LABEL);
        } catch (NoBlockIDException ex) {
            Debug.LogError(ex.Message);
            LoadingProgress.instance.RedProgramMessageShow(CAN_NOT_SAVE_PROGRESS_LABEL);
        }
    }

    public void SaveProgressByButton() {
        SaveProgress();
    }

    public async Task LoadProgress(StudyProgress progress) {
        await CurrentCellField.LoadProgress(progress);
    }
    
    /// <summary>
    /// Item1 says whether a StudyOnCellField is set, and Item2 holds it. A reset makes it (false,
    /// null).
    /// </summary>
    public (bool, StudyOnCellField) CurrentStudy;

    public void ResetCurrentStudy(bool updateSaveButtons) {
        CurrentStudy = (false, null);
        if (updateSaveButtons) SaveStudyController.Instance.SetupUpdateButton();
    }
    
    public List<StudyTagData> GetCurrentStudyTags() {
        return CurrentStudy.Item2.GetTags();
    }
    
    private void SetCurrentStudy(StudyOnCellField study) {
        Debug.Log("Setting current study");
        CurrentStudy = (true, study);
    }

    public Transform GetBlocksRoot() {
        return blocksRoot;
    }

    public void ResetScrollbar() {
        // The scrollbar value 1 is the top position.
        scrollRect.verticalScrollbar.value = 1;
    }

    private void BlockScrollbarAtTopPosition() {
        scrollRect.verticalScrollbar.value = 1;
        scrollRect.verticalScrollbar.interactable = false;
        // Disabling the ScrollRect also stops scrolling by drag and wheel, not just through the
        // scrollbar.
        scrollRect.enabled = false;
    }

    private void UnblockScrollbarFromTopPosition() {
        scrollRect.enabled = true;
        scrollRect.verticalScrollbar.interactable = true;
    }

    public void StartAutoScrolling(Action<Vector2, float> onAutoScrolled) {
        // Attaches the handler before enabling the scroller; StopAutoScrolling disables the
        // scroller before detaching.
        AutoScrolled += onAutoScrolled;
        autoScroller.enabled = true;
    }

    public void StopAutoScrolling(Action<Vector2, float> onAutoScrolled) {
        autoScroller.enabled = false;
        AutoScrolled -= onAutoScrolled;
    }

    private void InvokeAutoScrolled(Vector2 position, float deltaY) {
        // Given to the AutoScroller in Init; fans its position and deltaY out to every handler
        // added through StartAutoScrolling.
        AutoScrolled(position, deltaY);
    }

    /// <summary>
    /// Also given to the AutoScroller in Init, so that autoscrolling can grow the field by one
    /// widget row.
    /// </summary>
    private void AddRow() {
        CurrentCellField.AddWidgetCellRow();
    }

    public void SetStudyOnField(Study study) {
        Debug.Log("Set Study on cell field");
        // Taken from the current Mode, so the mode must already be set when this runs.
        var blocksInPlayMode = Mode.Resolve(ModeCheck.IsPlay);
        var studyOnCellField = CurrentCellField.StartNewCellField(study, blocksInPlayMode);
        SetCurrentStudy(studyOnCellField);
    }

    public void UpdateStudyOnField(Study study) {
        Debug.Log("Updating current study");
        CurrentCellField.UpdateStudyOnField(study);
    }

    private void StartNewCellFieldAndResetBlockId(CanvasMode modeToSet) {
        StartNewCellField(modeToSet);
        // Numbering restarts after the new empty field is in place, since it holds no blocks.
        Block.ResetNextID();
    }

    private void StartNewCellField(CanvasMode modeToSet) {
        Debug.Log("Start new cell field");
        // The empty field comes first, then the mode, and then the returned study becomes
        // CurrentStudy.
        var study = CurrentCellField.StartEmptyCellField();
        SetCanvasMode(modeToSet);
        SetCurrentStudy(study);
    }

    public Block AddBlockByData(BlockData blockData) {
        // Uses -1 as the study ID when no study is set or loaded.
        var studyID = (CurrentStudy.Item1 && CurrentStudy.Item2.HasStudy()) ? (CurrentStudy.Item2.GetID()) : -1;
        return StudyRebuilder.Instance.LoadBlock(blockData, studyID, CurrentCellField, blocksRoot, new List<int>(), 0)
            .GetBlock();
    }

    /// <summary>
    /// Starts empty, so the CurrentPageNumber setter can raise it with no subscribers.
    /// </summary>
    public event Action OnPageChanged = () => { };
    /// <summary>
    /// Offset added when reading CurrentPageNumber; a stored 0 shows as page 1.
    /// </summary>
    private int startPageNumber = 1;
    private int currentPageNumber;
}
}
