/*
 * Drives the on-screen test window. It shows picture answers in a pool of TestButton slots and
 * lights them green or red after a check. It also plays the star and lock result animations, runs
 * the horizontal and vertical drag-to-order sequence layouts, and shows the speech-recognition
 * subtitles. TestController calls in here through the static Instance, and this view calls back
 * into TestController when ShowTestView or ShowTransparentTestView closes the window. The ids list
 * maps each shown image id to its slot and must be cleared before a new test fills slots from
 * zero. Delayed result effects share one CancellationTokenSource that closing the window cancels
 * and replaces, and sequence methods work on whichever arrays SetUpHorizontalSequenceGUI or
 * SetUpVerticalSequenceGUI last selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Scripts.Quests;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.VectorGraphics;

/// <summary>
/// Held as a scene singleton through Instance; most members are protected or virtual, so a subclass
/// can change the result effects and the window behaviour.
/// </summary>
public class TestView : MonoBehaviour
{
    /// <summary>
    /// Pool of answer buttons filled in order: slot n holds the n-th image shown, so the list must
    /// be at least as long as the largest image count of any test.
    /// </summary>
    [SerializeField]
    protected List<TestButton> images;
    /// <summary>
    /// Root of the main test window; its active state is what TestsIsShowed reports, and
    /// ResizeMainWindowScale scales and moves its RectTransform.
    /// </summary>
    [SerializeField]
    protected GameObject model;
    [SerializeField]
    protected GameObject blockedWindow; // блокирующее окно, когда открыто основное окно тестов
    [SerializeField]
    protected Text quest; // вопрос
    /// <summary>
    /// Only the first grid's spacing and constraint count feed TestGridScale, but the resulting
    /// cell size is applied to every grid in the array.
    /// </summary>
    [SerializeField]
    protected UnityEngine.UI.GridLayoutGroup[] testGrid;
    [SerializeField]
    protected GameObject gridWindow;
    [SerializeField]
    protected GravityFloat iraBodyManager;
    [SerializeField]
    protected GameObject hint;
    [SerializeField]
    protected Canvas testViewCanvas;
    [SerializeField]
    protected SwipeDetector swipeDetector;
    [SerializeField]
    protected FillAmountImageBar sayQuestDelayBar;
    [SerializeField]
    protected SVGImage bigImage;
    [SerializeField]
    protected GameObject bigImageWindow;
    [SerializeField]
    protected Text checkAnswerButtonText;
    
    [Header("ButtonsEffects")]
    [SerializeField]
    protected GameObject checkAnswerEffect;

    [Header("Stars")] [SerializeField] 
    protected GameObject starsHolder;
    [SerializeField]
    protected List<GameObject> stars;
    
    [Header("Buttons")]
    [SerializeField]
    protected UnityEngine.UI.Button checkAnswerButton;
    [SerializeField]
    protected UnityEngine.UI.Button nextButton, prevButton;
    [SerializeField]
    protected UnityEngine.UI.Button[] basePlayQuestButtons;
    [SerializeField]
    protected UnityEngine.UI.Button[] sequencePlayQuestButtons;
    [SerializeField]
    protected UnityEngine.UI.Button purchaseButton;
    [SerializeField]
    protected UnityEngine.UI.Button showMapButton;
    [SerializeField]
    protected UnityEngine.UI.Button trueButton;
    [SerializeField]
    protected UnityEngine.UI.Button falseButton;
    
    [Header("Clock")]
    [SerializeField]
    protected DateTimeDeclension dateTimeDeclension;
    [SerializeField]
    protected GameObject clock;
    [SerializeField]
    protected Text beforeOpenTime;
    [SerializeField]
    protected Slider sandClock;
    [SerializeField]
    protected GameObject noInternetMessage;
    
    [Header("PurchasingWindow")]
    [SerializeField]
    protected GameObject noPurchasingTest;
    [SerializeField]
    protected ResourceImage purchaseKitImage;

    [Header("QuestCompleteWindow")] 
    [SerializeField] 
    private GameObject questCompleteWindow;
    [SerializeField]
    private GameObject dailyQuestLabel;
    [SerializeField]
    private Text questText;
    [SerializeField]
    private Slider baloonBar;
    [SerializeField]
    private GameObject questCompleteEffect;
    
    [Header("SequenceTestGUI")]
    [SerializeField]
    protected GameObject goToSequenceButton;
    [SerializeField]
    protected GameObject sequenceWindow;
    [SerializeField] 
    protected Text sequenceQuest;
    [SerializeField] 
    protected GameObject[] imagesToChooseHolder;
    [SerializeField]
    protected GameObject sequenceGridHolder, verticalSequenceGridHolder;
    [SerializeField]
    protected GameObject checkMisplacedTestAnswer;
    [SerializeField]
    protected UnityEngine.UI.GridLayoutGroup[] sequencesGrids; // сетки для горизонтальных последовательных тестов
    [SerializeField]
    protected UnityEngine.UI.GridLayoutGroup[] verticalSequencesGrids; // сетки для вертикальных последовательных тестов
    [SerializeField]
    protected SequenseTestButton[] sequenceImages; // картинки для выбора последовательности(горизонтальный тест)
    [SerializeField]
    protected PlaceForDropTestButton[] sequencePlacesForDrops; // места перетаскивания (горизонтальный тест)
    [SerializeField]
    protected SequenseTestButton[] verticalSequenceImages; // картинки для выбора последовательности (вертикальный тест)
    [SerializeField]
    protected PlaceForDropTestButton[] verticalSequencePlacesForDrops; // места перетаскивания (вертикальный тест)
    
    [Header("STTMicrophone")]
    [SerializeField]
    protected GameObject notHasMicroPermission;
    [SerializeField] 
    protected GameObject notHasMicroPermissionSequence;
    [SerializeField] 
    protected GameObject sttError;
    [SerializeField] 
    protected GameObject sttSequenceError;
    
    [SerializeField] 
    protected GameObject microIndicatorOff;
    [SerializeField] 
    protected GameObject microIndicatorOn;
    [SerializeField] 
    protected GameObject sequenceMicroIndicatorOff;
    [SerializeField] 
    protected GameObject sequenceMicroIndicatorOn;
    
    [SerializeField] 
    protected GameObject subtitlesObj;
    [SerializeField] 
    protected GameObject redSubtitlesObj;
    [SerializeField] 
    protected GameObject[] greenSubtitlesObj;
    [SerializeField]
    protected GameObject sequenceSubtitlesObj;
    [SerializeField]
    protected Text[] subtitles;
    [SerializeField]
    protected Text[] greenSubtitlesText;

    protected const int DELAY_BEFORE_STAR_EFFECT = 1000;
    
    
    
    /// <summary>
    /// Pairs of (image id, slot index) in the order the images were shown. Item2 equals the list
    /// length at the moment of adding, so a lookup by id gives the slot in images or in the current
    /// sequence buttons.
    /// </summary>
    protected List<(string, int)> ids;
    /// <summary>
    /// Shared by every awaited delay in this class; CancelTokenizeTasks cancels and replaces it, so
    /// delays started before a close skip their follow-up work.
    /// </summary>
    protected CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// One-shot callback stored by ShowQuestCompleteWindow and consumed by QuestCompleteAction.
    /// </summary>
    protected Action questCompleteAction;

    protected const string BEFORE_OPEN = "interface_label_347";
    public Action<bool> showTestView;
    protected string beforeOpenConvertString;
    /// <summary>
    /// Canvas sorting order captured in Start, so HideMainCanvas can restore it after dropping the
    /// canvas to HIDE_LAYER.
    /// </summary>
    protected int startLayerTestViewCanvas;

    protected const int HIDE_LAYER = 0;
    protected const float HALF = 0.5f;

    private const float DELAY_BEFORE_COMPLETE_EFFECT = 2f;
    
    public bool TestsIsShowed => model.activeSelf;
    
    public bool TestResultMarkerIsShowed => starsHolder.activeSelf;

    public bool SequenceGUIShowed => sequenceWindow.activeSelf;

    protected SequenseTestButton[] currentSequenceTestButtons; // switch on current test GUI view
    protected PlaceForDropTestButton[] currentPlaceForDropSequence; // switch on current test GUI view
    public int DraggableSequenceElement { get; private set; } = RESET_DRAGGABLE_SEQUENCE_ELEMENT; // draggable element index in sequence test
    public const int RESET_DRAGGABLE_SEQUENCE_ELEMENT = -1;
    protected const int MULTIPLIER_SPACING_TEST_GRID = 3;

    protected const float UI_SCALE_COEFFICIENT = 0.75f;
    protected RectTransform mainWindowRect;
    protected Vector2 startPositionMainWindow;
    
    private const int MAX_WORD_SHOW_IN_STT_SUBTITLES = 3;
    private const float DELAY_CLEAR_RECEIVED_TEXT = 2f;

    public static readonly System.TimeSpan minusOneSecond = new System.TimeSpan(0, 0, 0, -1);

    public static TestView Instance { get; protected set; }
    
    /// <summary>
    /// Semi-transparent white (alpha 170 of 255) used for the check-answer label while that button
    /// is not interactable.
    /// </summary>
    protected static readonly Color DisableColor = new Color32(255, 255, 255, 170);

    /// <summary>
    /// Each time the object is enabled, all answer slots start hidden, so pictures from an earlier
    /// test do not show before SetUp and ShowImage fill the slots again.
    /// </summary>
    private void OnEnable() => DisableAllTestButtons();

    /// <summary>
    /// Keeps the first TestView as Instance. A later one destroys itself unless
    /// PreloaderContent.outOfAccount is set, in which case it replaces the stored Instance.
    /// </summary>
    protected virtual void Awake()
    {
        if (Instance == null)
        { 
            Instance = this;
            return;
        } 
        
        if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    protected virtual void Start()
    {
        InitEntities();
        // The localized label plus a trailing space becomes the prefix that ClockJob puts before
        // the remaining-time phrase.
        beforeOpenConvertString = LanguageControl.languagecontrol.GetbyIndex(BEFORE_OPEN)+" ";
        // EnableInternetMessage now runs on every TimeChecker.UpdatedTime event; OnDisable removes
        // it.
        TimeChecker.UpdatedTime += EnableInternetMessage;
        // Position and sorting order are read once here; ResizeMainWindowScale and HideMainCanvas
        // restore from these saved values, so they rely on Start having run.
        GetMainWindowRect();
        GetStartLayerMainCanvas();
        SetSwipesActions();
    }

    protected virtual void OnDisable() => 
        TimeChecker.UpdatedTime -= EnableInternetMessage;

    /// <summary>
    /// Both objects are created here rather than in field initialisers, so ids and the token source
    /// are usable only after Start.
    /// </summary>
    protected void InitEntities()
    {
        cancellationTokenSource = new CancellationTokenSource();
        ids = new List<(string, int)>();
    }

    /// <summary>
    /// Opens or closes the blocking test window. Steps shared by both directions come first: the
    /// blocking window, the deck windows set to the opposite state, showTestView invoked with the
    /// inverse of show, NPC placement, and any pending quest-complete callback run once. On close
    /// it cancels pending delays and reloads card states. It then reports a failed TestResult to
    /// the lesson callback before clearing that callback and finishing all running tests, so a
    /// lesson waiting on the test still gets a result.
    /// </summary>
    public virtual void ShowTestView(bool show)
    {
        if (!show)
        {
            // Logging and the Out event happen before anything is torn down, while ActiveTest is
            // still set.
            TestController.LogCurrentTest();
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "TestView");
        }
        AudioManager.ClickSound();
        blockedWindow.SetActive(show);
        ShowMainTestWindow(show);
        ContentController.Instance.SetActiveDecksAndThemeWindow(!show); 
        ShowBackButHint(LessonPlayerController.PlayingLesson == null);
        showTestView?.Invoke(!show);
        TestViewNPCManage(show);
        QuestCompleteAction();

        if (show)
        {
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "TestView");
            ContentController.Instance.TestNotification(false, false);
            SetActiveMapButton();
            return;
        }
        
        CancelTokenizeTasks();
        CardsViewBase.Instance.ReloadStateCards(0,0);
        HideQuestComplete();
        HideBigImage();
        TestController.Instance.ShutUpNpc();
        
        // The result is built from ActiveTest before FinishAndResetAllRunningTests runs; the
        // null-conditional gives a null id when no test is active.
        TestController.Instance.FromLessonCallbackExecute(new TestResult(false, 0, 0, TestController.Instance.ActiveTest?.TestData._id,TestResult.Status.Failed));
        TestController.Instance.SetFromLessonCallback(null);
        TestController.Instance.FinishAndResetAllRunningTests();
        
        // Unloads assets left unreferenced after the close; ResetGUI runs after it.
        Resources.UnloadUnusedAssets();
        TestController.Instance.TestGuiView.ResetGUI();        
    }
    
    public void ShowMainTestWindow(bool show) => 
        model.SetActive(show);

    protected void GetStartLayerMainCanvas() => 
        startLayerTestViewCanvas = testViewCanvas.sortingOrder;

    /// <summary>
    /// Setting sortingOrder to HIDE_LAYER (0) places this canvas under canvases with a higher order
    /// instead of disabling it, so the test state stays intact. Unhiding restores the order saved
    /// in Start.
    /// </summary>
    public virtual void HideMainCanvas(bool hide)
    {
        if (hide)
        {
            testViewCanvas.sortingOrder = HIDE_LAYER;
            iraBodyManager.LeavesToSide();
            return;
        }
        
        testViewCanvas.sortingOrder = startLayerTestViewCanvas;
        iraBodyManager.LeavesOnSide();
    }

    /// <summary>
    /// Swipes mirror the browsing buttons: each direction acts only while its button is both
    /// visible and interactable, so a swipe cannot change tests while BaseSetStateUI or
    /// ShowTransparentTestView has those buttons disabled or hidden.
    /// </summary>
    protected void SetSwipesActions() => SwipeDetector.SetRightLeftSwipe(
        swipeDetector,
        () =>
        {
            if (prevButton.gameObject.activeSelf && prevButton.interactable)
                TestController.Instance.PreviousTest();
        },
        () =>
        {
            if (nextButton.gameObject.activeSelf && nextButton.interactable)
                    TestController.Instance.NextTestOnClick();
        }
    );

    public void IraShowingManage(bool show)
    {
        if (show)
        {
            iraBodyManager.LeavesOnSide();
            return;
        }
        
        iraBodyManager.LeavesToSide();
    }

    protected void TestViewNPCManage(bool showNPC)
    {
        if (showNPC)
        {
            IraShowingManage(showNPC);
            return;
        }

        IraShowingManage(showNPC);
    }

    private void ShowBackButHint(bool show) => 
        hint.SetActive(show);

    /// <summary>
    /// Must run before a new set of images is shown, because ShowImage and ShowSequenceImage take
    /// the next slot from ids.Count.
    /// </summary>
    public void ClearIds() => ids.Clear();
    /// <summary>
    /// Prepares the standard layout for one test. The true/false buttons appear only for the
    /// TrueOrFalse and FalseOrTrue types, and the microphone indicator and subtitles only for
    /// SpeechTest; the permission and error notices are hidden. It does not clear ids, and the
    /// check-answer button is shown only when multischoice is true.
    /// </summary>
    public void SetUp(BaseTest test, bool multischoice = false)
    {
        ShowTrueOrFalseButs(test.TestData.TestType == TestData.TestTypes.TrueOrFalse
            || test.TestData.TestType == TestData.TestTypes.FalseOrTrue);
        SetUpSTT(test.TestData.TestType == TestData.TestTypes.SpeechTest);
        ShowNoHasMicroPermission(false);
        ShowErrorSTT(false);
        quest.text = test.Quest;
        SetActiveCheckAnswerButton(multischoice);
    }
    /// <summary>
    /// Sequence variant: it hides every sequence button and drop place of both orientations, turns
    /// off the true/false and speech widgets, clears ids, and writes the question into both the
    /// main and the sequence label. The pictures are filled afterwards by ShowSequenceImage, once a
    /// layout has been selected.
    /// </summary>
    public void SetUpSequenceTest(BaseTest test)
    {
        DisableAllSequenceButtons();
        DisableAllSequencePlacesForDrop();
        HideCheckMisplacedAnswerButton();
        ShowTrueOrFalseButs(false);
        ShowImagesToChooseHolder(true);
        SetUpSTT(false);
        ShowNoHasMicroPermission(false);
        ShowNoHasMicroPermissionSequence(false);
        ShowErrorSTT(false);
        ShowErrorSequenceSTT(false);
        SetUpSequenceSTT(false);
        
        ClearIds();
        quest.text = test.Quest;
        sequenceQuest.text = test.Quest;
        SetActiveCheckAnswerButton(false);
    }

    protected void ShowTrueOrFalseButs(bool show)
    {
        trueButton.gameObject.SetActive(show);
        falseButton.gameObject.SetActive(show);
    }

    /// <summary>
    /// Square cell side = (window width − 3 × grid spacing) / dividend. The dividend is imageCount
    /// when the first grid's constraint count fits them all in one row, otherwise half the count.
    /// Example: with width 900, spacing 10 and constraint 3, two images give (900 − 30) / 2 = 435,
    /// and six images give a dividend of 3 and a side of 290.
    /// </summary>
    public void TestGridScale(int imageCount)
    {
        var gridSize = ((RectTransform)gridWindow.transform).sizeDelta;
        var spacing = testGrid[0].spacing * MULTIPLIER_SPACING_TEST_GRID;
        var dividend = testGrid[0].constraintCount >= imageCount ? imageCount : imageCount * HALF;
        var part = (gridSize.x - spacing.x) / dividend;
        foreach (var grid in testGrid)
            grid.cellSize = new Vector2(part, part);
    }

    /// <summary>
    /// Fits imageCount squares side by side with imageCount + 1 gaps, capped by the grid height
    /// minus one gap. Example: a 1000 × 300 rect with spacing 20 and 4 images gives (1000 − 100) /
    /// 4 = 225, which is below 300 − 20 = 280, so cells are 225.
    /// </summary>
    public void HorizontalSequencesGridsScale(int imageCount)
    {
        var gridSize = ((RectTransform)sequencesGrids[0].transform).rect.size;
        var spacing = sequencesGrids[0].spacing;
        var part = Mathf.Min(gridSize.y - spacing.y, (gridSize.x - (imageCount+1) * spacing.x) / imageCount);
        foreach (var grid in sequencesGrids)
            grid.cellSize = new Vector2(part, part);
    }

    /// <summary>
    /// Vertical counterpart using height only: 800 tall, spacing 10 and 3 images give (800 − 40) /
    /// 3 ≈ 253.3 per side; the width plays no part.
    /// </summary>
    public void VerticalSequencesGridsScale(int imageCount)
    {
        var gridSize = ((RectTransform)verticalSequencesGrids[0].transform).rect.size;
        var spacing = verticalSequencesGrids[0].spacing;
        var part = (gridSize.y - (imageCount+1) * spacing.y) / imageCount;
        foreach (var grid in verticalSequencesGrids)
            grid.cellSize = new Vector2(part, part);
    }
    
    /// <summary>
    /// Fills the next free slot, images[ids.Count], and records its id. The activity check is taken
    /// before ShowTestButton, so OnStartTest plays only when the slot was hidden before this call,
    /// and reusing a visible slot skips the start animation.
    /// </summary>
    public void ShowImage(string id, int imagesCount = 1)
    {
        var gameObjectState = !images[ids.Count].gameObject.activeSelf;
        images[ids.Count].ShowTestButton(true);
        if (gameObjectState) images[ids.Count].OnStartTest();
        images[ids.Count].SetUp(id, ids.Count, imagesCount);
        ids.Add((id, ids.Count));
    }
    
    /// <summary>
    /// Same slot filling and recording as ShowImage, without the start animation.
    /// </summary>
    public void ShowImageNoAnimation(string id, int imagesCount = 1)
    {
        images[ids.Count].ShowTestButton(true);
        images[ids.Count].SetUp(id, ids.Count, imagesCount);
        ids.Add((id, ids.Count));
    }

    /// <summary>
    /// Reads the current sequence arrays, so a layout must have been selected first;
    /// positionFromData becomes the button's position, which DraggableSequenceElement is later
    /// compared against.
    /// </summary>
    public void ShowSequenceImage(int positionFromData, string id, string aliasImage)
    {
        currentSequenceTestButtons[ids.Count].ShowTestButton(true);
        currentSequenceTestButtons[ids.Count].SetUp(id, aliasImage, positionFromData);
        ids.Add((id, ids.Count));
    }

    /// <summary>
    /// Toggles the pick. Tapping the already highlighted button clears the pick back to −1. Tapping
    /// another button unhighlights all visible buttons, stores its data position as the draggable
    /// element and highlights it. The slot comes from ids, the position from the caller.
    /// </summary>
    public void OnClickSequenceTestButton(string imageId, int positionFromData)
    {
        var index = ids.Find(items => items.Item1==imageId).Item2;
        if (currentSequenceTestButtons[index].GreenMarkerShowed)
        {
            SetDraggableElementIndex(RESET_DRAGGABLE_SEQUENCE_ELEMENT);
            currentSequenceTestButtons[index].HideLights();
            return;
        }

        HideLightAllSequenceImages();
        
        SetDraggableElementIndex(positionFromData);
        currentSequenceTestButtons[index].Highlight(true);
    }

    public virtual void ShowWrong() => 
        ShowRedLightOnSelected();

    /// <summary>
    /// For each slot whose id the player selected, the slot turns red only when that id's index in
    /// TestData.Images is missing from CorrectImages; right picks and unselected slots stay unlit.
    /// Example: with Images [a, b, c], CorrectImages {0} and Selected [a, c], c has index 2, which
    /// is not in the set, so only c turns red.
    /// </summary>
    protected void ShowRedLightOnSelected()
    {
        foreach (var imageButton in images)
        {
            var resultSelectedImage =
                TestController.Instance.ActiveTest.Selected.Find(image => image == imageButton.id);
            if (string.IsNullOrEmpty(resultSelectedImage))
                continue;
            
            var resultButton = images[ids.Find(items => items.Item1 == resultSelectedImage).Item2];
            if (!TestController.Instance.ActiveTest.TestData.CorrectImages.Contains(
                TestController.Instance.ActiveTest.TestData.Images.FindIndex(image => image == imageButton.id)))
                resultButton.RedLight();
        }
    }
    
    public virtual void ShowRedLightOnAllImages()
    {
        BaseShowAllRedLights();
    }

    /// <summary>
    /// Only slots active in the hierarchy blink, unlike BaseShowAllRedLights, which lights every
    /// slot in the list.
    /// </summary>
    public void ShowAllRedLightOneBlink()
    {
        foreach (var image in images.Where(image => image.gameObject.activeInHierarchy))
            image.OneBlinkRedLight();
    }

    /// <summary>
    /// Red blink light on all images
    /// </summary>
    protected void BaseShowAllRedLights()
    {
        foreach (var image in images)
            image.RedLight();
    }

    /// <summary>
    /// Each slot gets its own coroutine started on this MonoBehaviour, so a later StopAllCoroutines
    /// in SetStateUI or AllBlockImage cancels any pending hide.
    /// </summary>
    public virtual void DelayHideAllLights(float showTime)
    {
        foreach (var im in images)
            StartCoroutine(im.HideLightsIEnumerator(showTime));
    }
    
    /// <summary>
    /// Covers both current arrays, so a sequence layout must have been selected before this is
    /// called.
    /// </summary>
    public virtual void DelaySequenceHideAllLights(float showTime)
    {
        Array.ForEach(currentSequenceTestButtons, sequenceImage => StartCoroutine(sequenceImage.HideLightsIEnumerator(showTime)));
        Array.ForEach(currentPlaceForDropSequence, sequenceImage => StartCoroutine(sequenceImage.HideLightsIEnumerator(showTime)));
    }

    public virtual void ShowRight() => ShowGreenLightOnSelected();
    
    /// <summary>
    /// Selected ids that are not among the shown images (FindIndex returns −1) are skipped.
    /// </summary>
    protected void ShowGreenLightOnSelected()
    {
        foreach (var id in TestController.Instance.ActiveTest.Selected)
        {
            var indexTestButton = ids.FindIndex(items => items.Item1 == id);
            if (indexTestButton >= 0)
            {
                images[ids[indexTestButton].Item2].GreenLight();
            }
        }
    }
    
    /// <summary>
    /// Stopping the coroutine by name first restarts the one-second timer on repeated calls, so the
    /// highlight lasts one second after the latest call. The stop by name works because the
    /// coroutine is also started by name.
    /// </summary>
    public void ShowRightOnFirstImageForOneSecond()
    {
        StopCoroutine(nameof(HideRightOnFirstImage));
        images.First().Highlight(true);
        StartCoroutine(nameof(HideRightOnFirstImage));
    }

    private IEnumerator HideRightOnFirstImage()
    {
        yield return new WaitForSecondsRealtime(1f);
        images.First().HideLights();
    }

    /// <summary>
    /// Calls Highlight(true) when the id is in the active test's selection and Highlight(false)
    /// otherwise.
    /// </summary>
    public void ShowRightTargetImage(string id) => images[ids
        .Find(items => items.Item1 == id).Item2]
        .Highlight(TestController.Instance.ActiveTest.ContainsInSelected(id));

    public void HideLightAllImages()
    {
        foreach (var image in images.Where(image => image.gameObject.activeSelf))
            image.HideLights();
    }
    
    /// <summary>
    /// Empties the question and hides all slots, then runs SetStateUI as inactive with no data.
    /// This leaves the browsing buttons non-interactable and hides the play-quest and
    /// go-to-sequence buttons.
    /// </summary>
    public virtual void DisableTestView()
    {
        quest.text = "";
        DisableAllTestButtons();
        SetStateUI(false, null);
        ShowTrueOrFalseButs(false);
        ShowSTTMicroIndicator(false);
    }
    
    /// <summary>
    /// While the purchase block is shown, the first answer grid is hidden; passing no data sets an
    /// empty path on the kit image.
    /// </summary>
    public virtual void ShowPurchasingBlockWindow(bool state, PurchaseData data = null)
    {
        noPurchasingTest.SetActive(state);
        testGrid[0].gameObject.SetActive(!state);
        purchaseKitImage.SetImage(data != null ? PurchaseGUI.GetPathDescriptionImage(data.contentDlcData.image) : "");
    }

    public void DisableAllTestButtons()
    {
        foreach (var image in images)
            image.ShowTestButton(false);
    }

    /// <summary>
    /// With one picture or fewer, the lights are only cleared; otherwise each slot plays
    /// BlockedTest first. With no ActiveTest the lifted comparison is false, so the blocked branch
    /// runs.
    /// </summary>
    public void AllImagesBlockedAnimation()
    {
        if (TestController.Instance.ActiveTest?.TestData.Images.Count <= 1)
        {
            foreach (var image in images)
                image.HideLights();
            return;
        }

        foreach (var image in images)
        {
            image.BlockedTest();
            image.HideLights();
        }
    }

    public void DisableAllSequenceButtons()
    {
        Array.ForEach(sequenceImages, image => image.gameObject.SetActive(false));
        Array.ForEach(verticalSequenceImages, image => image.gameObject.SetActive(false));
    }

    public void DisableAllSequencePlacesForDrop()
    {
        Array.ForEach(sequencePlacesForDrops, image => image.ShowMainObject(false));
        Array.ForEach(verticalSequencePlacesForDrops, image => image.ShowMainObject(false));
    }

    public void HideLightsOnAllTestButtons()
    {
        images.ForEach(image => image.HideLights());
        Array.ForEach(sequenceImages, image => image.HideLights());
        Array.ForEach(sequencePlacesForDrops, image => image.HideAllLights());
        Array.ForEach(verticalSequenceImages, image => image.HideLights());
        Array.ForEach(verticalSequencePlacesForDrops, image => image.HideAllLights());
    }
    
    /// <summary>
    /// The check-answer state is refreshed only while that button is visible. Browsing is allowed
    /// only when active is true and the GUI view holds more than one element. Play-quest buttons
    /// become non-interactable and are shown only when the test has question text; the
    /// go-to-sequence button appears only for sequence tests. Lights are cleared on all slots and
    /// on both sequence layouts.
    /// </summary>
    protected void BaseSetStateUI(bool active, TestData testData)
    {
        if(checkAnswerButton.gameObject.activeSelf) CheckAnswerButtonState(active);
        InteractBrowsingButtons(active && TestController.Instance.TestGuiView.DataElements != null 
                                       && TestController.Instance.TestGuiView.DataElements.Count>1);
        SetInteractablePlayQuest(false);
        SetInteractablePlayQuestSequence(false);
        var showPlayQuest = !string.IsNullOrEmpty(testData?.Quest);
        ActivePlayQuestButtons(showPlayQuest);
        ShowGoToSequenceTest(testData!=null && testData.IsSequenceTest);
        HideLightsOnAllTestButtons();
    }

    protected void ActivePlayQuestButtons(bool showPlayQuest)
    {
        Array.ForEach(basePlayQuestButtons, but => but.gameObject.SetActive(showPlayQuest));
        Array.ForEach(sequencePlayQuestButtons, but => but.gameObject.SetActive(showPlayQuest));
    }

    protected void InteractBrowsingButtons(bool interactable)
    {
        nextButton.interactable = interactable;
        prevButton.interactable = interactable;
    }

    protected void ShowBrowsingButtons(bool show)
    {
        nextButton.gameObject.SetActive(show);
        prevButton.gameObject.SetActive(show);
    }

    /// <summary>
    /// Leaves the clock shown only for a blocked test, with the remaining-time text and the
    /// internet message hidden. StopAllCoroutines also stops light and effect coroutines that this
    /// view started earlier.
    /// </summary>
    public virtual void SetStateUI(bool active, TestData testData, bool blockedTest = false)
    {
        BaseSetStateUI(active, testData);
        purchaseButton.gameObject.SetActive(false);
        HideBigImage();
        HideQuestComplete();
        StopAllCoroutines();
        TimeActivate(false);
        ClockActivate(blockedTest);
        ShowInternetMessage(false);
    }

    /// <summary>
    /// The purchase button stays visible but is clickable only while the active test's DLC is not
    /// among the owned ones.
    /// </summary>
    public void DisableUIWhenTestUnPurchased()
    {
        SetInteractablePlayQuest(false);
        SetActiveCheckAnswerButton(false);
        purchaseButton.gameObject.SetActive(true);
        purchaseButton.interactable = !DLCsRepository.Instance.MyDLCs.Contains(TestController.Instance.ActiveTest.TestData.dlc);
    }

    public void SetInteractablePlayQuest(bool interact) =>
        Array.ForEach(basePlayQuestButtons, but => but.interactable = interact);

    public void SetInteractablePlayQuestSequence(bool interact) =>
        Array.ForEach(sequencePlayQuestButtons, but => but.interactable = interact);

    /// <summary>
    /// The button, its glow effect and its white label are enabled together, and only when the
    /// caller allows it and the active test has at least one selection.
    /// </summary>
    public void CheckAnswerButtonState(bool state)
    {
        state = state && TestController.Instance.ActiveTest.Selected.Count > 0;
        checkAnswerButton.interactable = state;
        checkAnswerEffect.SetActive(state);
        checkAnswerButtonText.color = state ? Color.white : DisableColor;
    }

    public void SetActiveCheckAnswerButton(bool buttonActive) => checkAnswerButton.gameObject.SetActive(buttonActive);

    public void SetActiveMapButton() => 
        showMapButton.gameObject.SetActive(LessonPlayerController.PlayingLesson == null);

    /// <summary>
    /// Feeds the sand-clock slider and its text; the text is the localized prefix built in Start
    /// followed by the phrase for the remaining TimeSpan.
    /// </summary>
    public void ClockJob(float sliderMaxValue, float sliderCurrentValue, TimeSpan timeBeforeUnBlock)
    {
        sandClock.maxValue = sliderMaxValue;
        sandClock.value = sliderCurrentValue;
        beforeOpenTime.text = beforeOpenConvertString + dateTimeDeclension.GetPhraseByTimeSpan(timeBeforeUnBlock);
    }
    public void ClockActivate(bool show) => clock.SetActive(show);
    public void TimeActivate(bool show) => beforeOpenTime.gameObject.SetActive(show);

    /// <summary>
    /// The clock and the internet message are exclusive: one is shown when the other is hidden.
    /// </summary>
    public void ShowStateByInternetConnect(bool show)
    {
        ClockActivate(!show);
        ShowInternetMessage(show);
    }

    /// <summary>
    /// The message shows only when requested, no lesson is playing and QuestController reports no
    /// high-priority quest for that key.
    /// </summary>
    private void SetActiveInternetMessage(bool active) => 
        noInternetMessage.SetActive(active 
                                    && LessonPlayerController.PlayingLesson == null 
                                    && !QuestController.Instance.TryGetHighPriorityQuest("BigOpenTheme").Item1);

    public void ShowInternetMessage(bool show) => SetActiveInternetMessage(show);
    /// <summary>
    /// Handler for TimeChecker.UpdatedTime. It acts only while the test window is open on a test
    /// missing from AvailableTests, and shows the message when TimeChecker reports the current time
    /// as incorrect.
    /// </summary>
    public void EnableInternetMessage()
    {
        if(TestsIsShowed && TestController.Instance.ActiveTest != null 
                         && !TestsRepository.Instance.AvailableTests.ContainsKey(TestController.Instance.ActiveTest.TestData._id))
            SetActiveInternetMessage(!TimeChecker.CurrentTimeCorrect);
    }
    
    public void ShowMiniMarket()
    {
        AudioManager.ClickSound();
        CardsAppPurchaseController.Instance.Show();
    }

    public virtual void ShowSayQuestDelayBar(float barSize)
    {
        sayQuestDelayBar.SetMaxValueBar(barSize);
        sayQuestDelayBar.EnableBar();
    }

    public virtual void HideSayQuestDelayBar() => sayQuestDelayBar.DisableBar();

    public void ShowBigImage(Sprite sprite)
    {
        bigImageWindow.SetActive(true);
        bigImage.sprite = sprite;
    }

    public void HideBigImage()
    {
        bigImageWindow.SetActive(false);
        bigImage.sprite = null;
    }
    
    /// <summary>
    /// When the stars marker is up, it first waits 2 × DELAY_BEFORE_STAR_EFFECT = 2000 ms and
    /// returns early if that delay returns false. The window then appears only if the test window
    /// is open, the stored callback runs once, and the effect follows after
    /// DELAY_BEFORE_COMPLETE_EFFECT seconds.
    /// </summary>
    public virtual async void ShowQuestCompleteWindow(int energyQuantity, Action callback)
    {
        // Stored before the await, so closing the test window during the wait still runs the
        // callback through ShowTestView.
        questCompleteAction = callback;
        
        if (TestResultMarkerIsShowed 
            && !await UniTaskExtension.DelayOrCancelling(2*DELAY_BEFORE_STAR_EFFECT, cancellationTokenSource))
            return;
                    
        questText.text = QuestGUI.Instance.QuestLabel;
        baloonBar.value = energyQuantity;
        ShowQuestCompleteWindow(TestsIsShowed);
        QuestCompleteAction();
        StartCoroutine(nameof(ShowCompleteEffect));
    }

    private IEnumerator ShowCompleteEffect()
    {
        yield return new CustomWaitForSecondsRealtime(DELAY_BEFORE_COMPLETE_EFFECT);
        questCompleteEffect.SetActive(true);
    }

    public void HideQuestComplete() => ShowQuestCompleteWindow(false);

    protected void ShowQuestCompleteWindow(bool show)
    {
        questCompleteWindow.SetActive(show);

        if (!show)
            questCompleteEffect.SetActive(false);
    }

    /// <summary>
    /// Invokes and then clears, so each stored callback runs at most once, whichever path reaches
    /// it first.
    /// </summary>
    private void QuestCompleteAction()
    {
        questCompleteAction?.Invoke();
        questCompleteAction = null;
    }

    /// <summary>
    /// Fails the quest only when the highest-priority quest is an AnswerQuest.
    /// </summary>
    public void FailAnswerQuest()
    {
        if (QuestController.Instance.GetHighPriorityQuest() is AnswerQuest aq)
            aq.Fail();
    }
    
    /// <summary>
    /// A single-picture test gets no start animation; null testData animates all slots, because the
    /// lifted comparison is then false.
    /// </summary>
    public void AnimationOnStart(TestData testData)
    {
        if (testData?.Images.Count == 1)
            return;

        foreach (var image in images )
            image.OnStartTest();
    }
    
    public void ScaleImage(string id) => images
        .Find(image => image.id == id)
        .ScaleImage();

    public void FailImage(string id) => images
        .Find(image => image.id == id)
        .FailedAnswer();

    public void AllFailImage()
    {
        if (TestController.Instance.ActiveTest.TestData.Images.Count == 1)
            return;
        foreach (var image in images)
            image.FailedAnswer();
    }

    /// <summary>
    /// Plays the lock animation and, with showStars, the result stars. All stars are hidden first.
    /// A pass then shows the saved star count for 4000 ms, while a fail shows the holder for 2000
    /// ms only if that test's GUI entry already has stars; the holder is hidden afterwards. Without
    /// stars it waits 2000 ms and shakes the lock only when the delay returns true.
    /// </summary>
    public virtual async void AllBlockImage(TestResult.Status status, TestData data, bool showStars)
    {
        StopAllCoroutines();
        AllImagesBlockedAnimation();
        
        if (showStars)
        {
            SetStateStars(false, data._id);
            switch (status)
            {
                case TestResult.Status.Passed:
                    starsHolder.SetActive(true);
                    SetStateStars(true, data._id);
                    await UniTaskExtension.DelayOrCancelling(4000, cancellationTokenSource);
                    break;
                case TestResult.Status.Failed:
                    if (TestController.Instance.TestGuiView.GuiByTestData(data._id).starsShowed)
                        starsHolder.SetActive(true);
                    await UniTaskExtension.DelayOrCancelling(2000, cancellationTokenSource);
                    break;
            }
            starsHolder.SetActive(false);
        }

        else if(await UniTaskExtension.DelayOrCancelling(2000, cancellationTokenSource))
            TestController.Instance.TestGuiView.GuiByTestData(data._id).ShakeLock();
    }

    /// <summary>
    /// Cancels, then replaces: delays already waiting keep the cancelled token, and anything
    /// started later gets the new, uncancelled source.
    /// </summary>
    protected virtual void CancelTokenizeTasks()
    {
        cancellationTokenSource?.Cancel();
        cancellationTokenSource = new CancellationTokenSource();
    }
    
    /// <summary>
    /// Hiding covers every star (count = stars.Count). Showing uses the saved completion quantity,
    /// or 1 when there is no saved data, clamped to the list length. With three stars, a saved
    /// quantity of 5 shows all three; a quantity of 2 shows stars 0 and 1, and each schedules its
    /// sound. The same count is passed on to the test's GUI entry.
    /// </summary>
    private void SetStateStars(bool show, string idTest)
    { 
        var quantityStars = stars.Count;
        if (show)
            quantityStars = SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(idTest)?.quantity ?? 1;
        
        for (var i = 0; i < quantityStars && i < stars.Count; i++)
        {
            stars[i].SetActive(show);
            if (show)
                StarReceivedSoundManage(i);
        }
        
        TestController.Instance.TestGuiView.GuiByTestData(idTest).SetStateStars(show, quantityStars);
    }

    /// <summary>
    /// Star i sounds after (i + 1) × 1000 ms, so three stars chime at 1, 2 and 3 seconds; each
    /// plays only if its delay returns true.
    /// </summary>
    private async void StarReceivedSoundManage(int starNum)
    {
        if (await UniTaskExtension.DelayOrCancelling((starNum+1) * DELAY_BEFORE_STAR_EFFECT, cancellationTokenSource))
            AudioManager.instance.Play("Artifact Indoor");
    }

    /// <summary>
    /// Lights are cleared before the success animation plays.
    /// </summary>
    public void SuccessImage(string id)
    {
        var testButton = images.Find(image => image.id == id);
        testButton.HideLights();
        testButton.SuccessAnswer();
    }

    public void OnStartImage(string id) => images
        .Find(image => image.id == id)
        .OnStartTest();

    public PlaceForDropTestButton[] GetSequencePlacesForDrop => currentPlaceForDropSequence;

    /// <summary>
    /// Returns null when no button's positionInTest equals DraggableSequenceElement, which includes
    /// the reset value −1.
    /// </summary>
    public SequenseTestButton GetDraggableSequenceTestButton => currentSequenceTestButtons
        .FirstOrDefault(image => image.positionInTest == DraggableSequenceElement);
        
    /// <summary>
    /// Matches drop places by PlacePosition against the same index and returns null when none
    /// matches.
    /// </summary>
    public PlaceForDropTestButton GetDraggableSequencePlaceForDrop => currentPlaceForDropSequence
        .FirstOrDefault(image => image.PlacePosition == DraggableSequenceElement);

    /// <summary>
    /// The vertical sequence test works on the current arrays too: the button dragged and the
    /// button picked by a click are both the one at DraggableSequenceElement.
    /// </summary>
    public SequenseTestButton GetDraggableVerticalSequenceTestButton => GetDraggableSequenceTestButton;

    public SequenseTestButton GetActiveVerticalSequenceTestButton => GetDraggableSequenceTestButton;

    public void OnClickVerticalSequenceTestButton(string imageId, int positionFromData) =>
        OnClickSequenceTestButton(imageId, positionFromData);

    /// <summary>
    /// Feedback for a placement the vertical test has already recorded: a right answer settles the
    /// picture in its place and hides the button; a wrong one blinks both red.
    /// </summary>
    public void CheckCorrectSequenceAnswer(SequenseTestButton button, PlaceForDropTestButton place, bool correct)
    {
        // A null button means nothing is picked, so no feedback is shown.
        if (button == null)
            return;
        if (correct)
        {
            place.BlinkGreenLight();
            place.ShowCorrectImage(true, button.id, button.AliasImage);
            button.HideLights();
            button.ShowTestButton(false);
        }
        else
        {
            place.BlinkRedLight();
            button.RedLight();
            // The button's red light clears after 3 s; the place lights clear after 3 s on both
            // branches.
            StartCoroutine(button.HideLightsIEnumerator(3f));
        }
        StartCoroutine(place.HideLightsIEnumerator(3f));
    }

    /// <summary>
    /// Two-tap selection over drop places. Tapping the picked place again unpicks it, and tapping
    /// with nothing picked picks the place and lights it. Tapping a different place while one is
    /// picked turns off the picked light and asks the tapped place to check the answer;
    /// DraggableSequenceElement is not changed in that branch.
    /// </summary>
    public void PickMisplacedElement(int index)
    {
        if (DraggableSequenceElement == index)
        {
            currentPlaceForDropSequence[DraggableSequenceElement].GreenLight(false);
            DraggableSequenceElement = RESET_DRAGGABLE_SEQUENCE_ELEMENT;
            return;
        }

        if (DraggableSequenceElement == RESET_DRAGGABLE_SEQUENCE_ELEMENT)
        {
            DraggableSequenceElement = index;
            currentPlaceForDropSequence[DraggableSequenceElement].GreenLight();
            return;
        }
        
        currentPlaceForDropSequence[DraggableSequenceElement].GreenLight(false);
        currentPlaceForDropSequence[index].CheckCorrectMisplacedSequenceAnswer();
    }

    /// <summary>
    /// Returns at once when nothing is picked; otherwise it turns off the picked light and resets
    /// the index to −1.
    /// </summary>
    public void ResetPickedMisplacedElement()
    {
        if (DraggableSequenceElement == RESET_DRAGGABLE_SEQUENCE_ELEMENT)
            return;
        
        currentPlaceForDropSequence[DraggableSequenceElement].GreenLight(false);
        DraggableSequenceElement = RESET_DRAGGABLE_SEQUENCE_ELEMENT;
    }

    public void SetDraggableElementIndex(int index) =>
        DraggableSequenceElement = index;
    
    /// <summary>
    /// Resets the buttons and places of both orientations before opening, whichever layout is
    /// current.
    /// </summary>
    public virtual void ShowSequenceGUI()
    {
        Array.ForEach(verticalSequenceImages, sequenceImage => sequenceImage.ResetButtonState());
        Array.ForEach(sequenceImages, sequenceImage => sequenceImage.ResetButtonState());
        Array.ForEach(sequencePlacesForDrops, sequencePlace => sequencePlace.ResetButtonState());
        Array.ForEach(verticalSequencePlacesForDrops, sequencePlace => sequencePlace.ResetButtonState());
        sequenceWindow.SetActive(true);
    }

    /// <summary>
    /// Selects the horizontal arrays as current. Every later sequence method reads
    /// currentSequenceTestButtons and currentPlaceForDropSequence, so this call or
    /// SetUpVerticalSequenceGUI must run before pictures are placed.
    /// </summary>
    public void SetUpHorizontalSequenceGUI(TestData testData)
    {
        currentSequenceTestButtons = sequenceImages;
        currentPlaceForDropSequence = sequencePlacesForDrops;
        sequenceGridHolder.SetActive(true);
        verticalSequenceGridHolder.SetActive(false);
        HorizontalSequencesGridsScale(testData.Images.Count);
    }

    /// <summary>
    /// Vertical counterpart: selects the vertical arrays and holder, and sizes the cells from grid
    /// height only.
    /// </summary>
    public void SetUpVerticalSequenceGUI(TestData testData)
    {
        currentSequenceTestButtons = verticalSequenceImages;
        currentPlaceForDropSequence = verticalSequencePlacesForDrops;
        sequenceGridHolder.SetActive(false);
        verticalSequenceGridHolder.SetActive(true);
        VerticalSequencesGridsScale(testData.Images.Count);
    }

    public virtual void HideSequenceGUI() => sequenceWindow.SetActive(false);

    public void ShowGoToSequenceTest(bool show) => goToSequenceButton.SetActive(show);

    public void ShowCheckMisplacedAnswerButton() => checkMisplacedTestAnswer.SetActive(true);
    
    public void HideCheckMisplacedAnswerButton() => checkMisplacedTestAnswer.SetActive(false);

    private void HideLightAllSequenceImages()
    {
        foreach (var image in currentSequenceTestButtons.Where(image => image.gameObject.activeSelf))
            image.HideLights();
    }

    public void ShowImagesToChooseHolder(bool show) => 
        Array.ForEach(imagesToChooseHolder, obj => obj.SetActive(show));

    /// <summary>
    /// Stores the window's RectTransform and its anchored position, which ResizeMainWindowScale
    /// restores.
    /// </summary>
    protected void GetMainWindowRect()
    {
        mainWindowRect = (RectTransform)model.transform;
        startPositionMainWindow = mainWindowRect.anchoredPosition;
    }

    /// <summary>
    /// Shrinking sets the scale to 0.75 and moves the window left by width × 0.75 × 0.75 and down
    /// by 40; for a 1000-wide rect, x becomes −562.5. The scale check makes a second shrink do
    /// nothing, so the offset is not applied twice. Growing restores scale 1 and the saved start
    /// position.
    /// </summary>
    protected virtual void ResizeMainWindowScale(bool downSize)
    {
        if (downSize)
        {
            if (mainWindowRect.transform.localScale.x < 0.99f)
                return;
            
            var xCompareWithNegativeOffset = -mainWindowRect.rect.width * UI_SCALE_COEFFICIENT * UI_SCALE_COEFFICIENT;
            mainWindowRect.transform.localScale = new Vector3(UI_SCALE_COEFFICIENT, UI_SCALE_COEFFICIENT, 1);
            mainWindowRect.anchoredPosition = new Vector2(xCompareWithNegativeOffset, mainWindowRect.anchoredPosition.y-40);
            return;
        }
        
        mainWindowRect.transform.localScale = new Vector3(1, 1, 1);
        mainWindowRect.anchoredPosition = startPositionMainWindow;
    }
    
    /// <summary>
    /// Overlay mode without the blocking window: while the test shows, the GUI view and browsing
    /// buttons are hidden and the window is scaled down. Closing follows ShowTestView's close path:
    /// pending delays are cancelled, the window size is restored, a failed result goes to the
    /// lesson callback and running tests are finished.
    /// </summary>
    public virtual void ShowTransparentTestView(bool show)
    {
        EventProcessor.Instance.AddEvent(show ? UserEventType.EventType.In : UserEventType.EventType.Out, "TestView");
        if(!show) 
            TestController.LogCurrentTest();
        AudioManager.ClickSound();
        ShowMainTestWindow(show);
        TestController.Instance.TestGuiView.ShowTestGUIView(!show);
        ShowBrowsingButtons(!show);
        TestViewNPCManage(show);

        if (show)
        {
            ResizeMainWindowScale(true);
            return;
        }
        
        CancelTokenizeTasks();
        HideBigImage();
        ResizeMainWindowScale(false);
        TestController.Instance.ShutUpNpc();
        
        TestController.Instance.FromLessonCallbackExecute(new TestResult(false, 0, 0, TestController.Instance.ActiveTest?.TestData._id,TestResult.Status.Failed));
        TestController.Instance.SetFromLessonCallback(null);
        TestController.Instance.FinishAndResetAllRunningTests();
    }

    public void ShowNoHasMicroPermission(bool show) => notHasMicroPermission.SetActive(show);

    public void ShowNoHasMicroPermissionSequence(bool show) => notHasMicroPermissionSequence.SetActive(show);

    public void ShowErrorSTT(bool show) => sttError.SetActive(show);
    public void ShowErrorSequenceSTT(bool show) => sttSequenceError.SetActive(show);

    /// <summary>
    /// Shows the idle microphone indicator and both subtitle blocks only for speech tests, and
    /// clears the subtitle text through ReceiveRecognizedText.
    /// </summary>
    public void SetUpSTT(bool show)
    {
        ShowSTTMicroIndicator(show);
        ShowAllRecognizeSubtitles(show);
        
        var text = ""; // Clear text in subtitles
        ReceiveRecognizedText(ref text);
    }
    /// <summary>
    /// Touches only the sequence microphone indicator and the subtitle text; subtitle visibility is
    /// left as it is.
    /// </summary>
    public virtual void SetUpSequenceSTT(bool show)
    {
        ShowSequenceSTTMicroIndicator(show);

        var text = ""; // Clear text in subtitles
        ReceiveRecognizedText(ref text);
    }

    private void ShowSTTMicroIndicator(bool show) => microIndicatorOff.SetActive(show);
    /// <summary>
    /// Toggles the listening indicator in both layouts at once, whichever one is visible.
    /// </summary>
    public virtual void StartSTT(bool show)
    {
        microIndicatorOn.SetActive(show);
        sequenceMicroIndicatorOn.SetActive(show);
    }

    public void ShowAllRecognizeSubtitles(bool show)
    {
        ShowSequenceRecognizeSubtitles(show);
        ShowMainRecognizeSubtitles(show);
    }
    
    private void ShowSequenceSTTMicroIndicator(bool show) => sequenceMicroIndicatorOff.SetActive(show);
    /// <summary>
    /// The red and green states exclude each other: each hides the other's objects before passing
    /// the text on.
    /// </summary>
    public void ShowRedSubtitles(bool show, string text)
    {
        Debug.Log("ShowRedSubtitles: "+show);
        subtitlesObj.SetActive(show);
        redSubtitlesObj.SetActive(show);
        Array.ForEach(greenSubtitlesObj, obj => obj.SetActive(false));
        ReceiveRecognizedText(ref text);
    }
    /// <summary>
    /// The green texts get the full text, while the shared subtitles get at most the last three
    /// words through ReceiveRecognizedText.
    /// </summary>
    public void ShowGreenSubtitles(bool show, string text)
    {
        subtitlesObj.SetActive(show);
        Array.ForEach(greenSubtitlesObj, obj => obj.SetActive(show));
        Array.ForEach(greenSubtitlesText, txt => txt.text = text);
        redSubtitlesObj.SetActive(false);
        ReceiveRecognizedText(ref text);
    }

    private void ShowMainRecognizeSubtitles(bool show)
    {
        subtitlesObj.SetActive(show);
        redSubtitlesObj.SetActive(false);
        Array.ForEach(greenSubtitlesObj, obj => obj.SetActive(false));
    }
    
    private void ShowSequenceRecognizeSubtitles(bool show) => sequenceSubtitlesObj.SetActive(show);


    /// <summary>
    /// Keeps only the last MAX_WORD_SHOW_IN_STT_SUBTITLES words: "one two three four five" becomes
    /// "three four five" and is written back through ref. The clear timer is restarted, so the
    /// subtitles empty DELAY_CLEAR_RECEIVED_TEXT seconds after the latest text.
    /// </summary>
    public void ReceiveRecognizedText(ref string text)
    {
        StopCoroutine(nameof(ClearReceivedRecognizedText));
        
        var words = text.Split(' ').ToList();
        if (words.Count > MAX_WORD_SHOW_IN_STT_SUBTITLES)
        {
            words.RemoveRange(0, words.Count - MAX_WORD_SHOW_IN_STT_SUBTITLES);
            text = string.Join(" ", words);
        }
        
        SetSubtitlesText(text);
        StartCoroutine(nameof(ClearReceivedRecognizedText));
    }

    private void SetSubtitlesText(string text)
    {
        foreach (var subtitlesText in subtitles)
            subtitlesText.text = text;
    }

    /// <summary>
    /// After the delay it empties the subtitle texts and hides the red and green markers, but
    /// leaves the subtitle holders active.
    /// </summary>
    private IEnumerator ClearReceivedRecognizedText()
    {
        yield return new WaitForSecondsRealtime(DELAY_CLEAR_RECEIVED_TEXT);
        
        SetSubtitlesText(string.Empty);
        redSubtitlesObj.SetActive(false);
        Array.ForEach(greenSubtitlesObj, obj => obj.SetActive(false));
    }
}
