/*
 * Drives the lesson player's test screen. It opens and closes the test window together with the
 * lesson, search, NPC and upper UI controllers, and lets the user step to neighbouring lesson
 * elements through BrowseLessonElementHandler. Closing through either ShowTestView or
 * ShowTransparentTestView reports a failed result to the pending lesson callback, clears that
 * callback and resets all running tests. The transparent variant keeps the lesson visible by
 * shrinking the main window instead of covering it. Delayed effects share cancellationTokenSource,
 * so SetStateUI and the close paths can stop a pending blocked animation.
 */
using System.Collections;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public partial class CardsAppSchoolTestView : TestView, IBrowseLessonElement
{
    [Header("CardsAppSchool objs")]
    [SerializeField]
    private GameObject pagesTextHolder;
    [SerializeField]
    private GameObject frameBackground;
    [SerializeField]
    private GameObject frameBackedPages;
    [Header("Browsing lesson elements")]
    [SerializeField]
    private GameObject browsingLessonElements;
    [SerializeField]
    private Button nextLessonElement;
    [SerializeField]
    private Button prevLessonElement;
    [SerializeField]
    private SearchTestsController searchController;


    private const int SHOW_LIGHTS_TIME = 2500;
    /// <summary>
    /// Returns null when the registered TestView is some other subclass, because the cast uses as.
    /// </summary>
    public new static CardsAppSchoolTestView Instance
    {
        get
        {
            return TestView.Instance as CardsAppSchoolTestView;
        }
    }
    /// <summary>
    /// The first view to wake becomes the shared instance. A later one takes over only when
    /// PreloaderContent.outOfAccount is set; otherwise it destroys its own GameObject, so one view
    /// stays registered.
    /// </summary>
    protected override void Awake()
    {
        if (!TestView.Instance)
        {
            TestView.Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
                TestView.Instance = this;
            else
                Destroy(gameObject);
        }
    }

    protected override void Start()
    {
        InitEntities();
        GetMainWindowRect();
        GetStartLayerMainCanvas();
    }

    /// <summary>
    /// Left empty so the base OnDisable logic does not run for this view.
    /// </summary>
    protected override void OnDisable()
    {
    }

    public override void ShowTestView(bool show)
    {
        // The test is logged and the Out event recorded before any teardown, while the active test
        // is still set.
        if (!show)
        {
            TestController.LogCurrentTest();
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "TestView");
        }

        AudioManager.ClickSound();
        this.blockedWindow.SetActive(show);
        this.ShowMainTestWindow(show);

        // Subscribers get the inverse flag, true on close and false on open, which is how
        // DetailsTestGUI.ShowTestView hides the details on open and restores them on close.
        this.showTestView?.Invoke(!show);

        CardsAppSchoolController.Instance.HideCurrentAnyPicturesView(show);
        if (show)
        {
            EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "TestView");
            TestViewNPCManage(show);
            CardsAppSchoolController.Instance.ShowUpperUI(false, false);
            BrowseLessonElementHandler.BrowsingLessonElementsShow(this);

            if (CardsAppSchoolController.Instance.IsCreateLessonMode)
            {
                CardsAppSchoolTestController.Instance.ShowSearchGUI();
            }
            else
            {
                CardsAppSchoolTestController.Instance.HideSearchGUI();
            }
        }
        else
        {
            CardsAppSchoolTestController.Instance.ShutUpNpc();
            // Reports a failed result with zero score and time to whatever started the test from a
            // lesson; the id is null when no test is active. The callback is cleared right after,
            // so a later close does not report again.
            TestController.Instance.FromLessonCallbackExecute(new TestResult(false, 0, 0f, TestController.Instance.ActiveTest?.TestData._id, TestResult.Status.Failed, null));
            TestController.Instance.SetFromLessonCallback(null);

            CardsAppSchoolTestController.Instance.FinishSearchTests();
            CardsAppSchoolController.Instance.ShowUpperUI();
            Resources.UnloadUnusedAssets();
            LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(true);

            CardsAppSchoolTestController.Instance.CancelTokenizeTasks();
            TestController.Instance.FinishAndResetAllRunningTests();
            TestController.Instance.TestGuiView.ResetGUI();

            // The lesson view is rebuilt at the end of the frame, after the teardown above.
            this.StartCoroutine(DelayRebuildCurrentLessonView());

            TestViewNPCManage(false);
        }
    }

    public override void ShowWrong()
    {
        ShowRedLightOnSelected();
    }

    public override void ShowRedLightOnAllImages()
    {
        AllFailImage();
        BaseShowAllRedLights();
    }

    private IEnumerator DelayRebuildCurrentLessonView()
    {
        yield return new WaitForEndOfFrame();
        CardsAppLessonsController.Instance.BuildCurrentLessonView();
    }

    /// <summary>
    /// Besides the base state update, stops this view's coroutines and cancels the pending delay,
    /// so a waiting AllBlockImage returns without animating.
    /// </summary>
    public override void SetStateUI(bool active, TestData testData, bool blockedTest = false)
    {
        this.BaseSetStateUI(active, testData);
        this.StopAllCoroutines();
        this.CancelTokenizeTasks();
    }

    protected override void CancelTokenizeTasks()
    {
        this.cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Waits SHOW_LIGHTS_TIME (2500 ms) before the blocked animation; each call puts a fresh source
    /// in cancellationTokenSource, which CancelTokenizeTasks cancels.
    /// </summary>
    public override async void AllBlockImage(TestResult.Status status, TestData testData, bool showStars)
    {
        this.StopAllCoroutines();
        this.cancellationTokenSource = new CancellationTokenSource();

        // If the delay ends by cancellation, the method returns and the animation is skipped.
        if (!await UniTaskExtension.DelayOrCancelling(SHOW_LIGHTS_TIME, cancellationTokenSource))
            return;

        this.AllImagesBlockedAnimation();
    }

    public void ShowBrowsingTestsUI(bool show)
    {
        nextButton.gameObject.SetActive(show);
        prevButton.gameObject.SetActive(show);
        frameBackedPages.SetActive(show);
        frameBackground.SetActive(show);
        pagesTextHolder.SetActive(show);
    }

    /// <summary>
    /// Unlike ShowBrowsingTestsUI, the next and previous buttons are hidden whatever the flag.
    /// </summary>
    public void ShowOnlyPagesTestsUI(bool show)
    {
        pagesTextHolder.SetActive(show);
        frameBackedPages.SetActive(show);
        frameBackground.SetActive(show);

        nextButton.gameObject.SetActive(false);
        prevButton.gameObject.SetActive(false);
    }

    public void HideFrameBackedPages(bool hide)
    {
        frameBackedPages.SetActive(!hide);
    }

    public void HideFrameBackground(bool hide)
    {
        frameBackground.SetActive(!hide);
        this.HideFrameBackedPages(hide);
    }

    #region STT

    [Header("STTMicrophone")]
    [SerializeField]
    protected GameObject sequenceForcedCompleteSpeechTest;

    [SerializeField]
    protected GameObject forcedCompleteSpeechTest;

    public override void StartSTT(bool show)
    {
        base.StartSTT(show);
        ShowSTTForcedComplete(show);
    }

    /// <summary>
    /// Sequence STT setup always hides the forced-complete controls, while StartSTT sets them to
    /// the flag.
    /// </summary>
    public override void SetUpSequenceSTT(bool show)
    {
        base.SetUpSequenceSTT(show);
        ShowSTTForcedComplete(false);
    }

    protected void ShowSTTForcedComplete(bool show)
    {
        sequenceForcedCompleteSpeechTest.SetActive(show);
        forcedCompleteSpeechTest.SetActive(show);
    }

    public override void DisableTestView()
    {
        base.DisableTestView();
        this.ShowBrowsingTestsUI(false);
    }
    #endregion

    public override void ShowSayQuestDelayBar(float barSize)
    {
        //NOTE: not needed
    }

    public override void HideSayQuestDelayBar()
    {
        //NOTE: not needed
    }

    public override void HideMainCanvas(bool hide)
    {
        base.HideMainCanvas(hide);
        searchController.ChangeCanvasLayer(hide);
    }

    protected override void ResizeMainWindowScale(bool downSize)
    {
        if (downSize)
        {
            // A scale below 0.99 means the window is already shrunk, so repeated calls do not
            // shrink or shift it again.
            if (mainWindowRect.localScale.x < 0.99f)
                return;
            // The indent is the width lost to scaling: with a 1000-wide rect and a coefficient of
            // 0.8 it is 200, and the window also drops 40 units.
            var horizontalWidthIndent = mainWindowRect.rect.width - mainWindowRect.rect.width * UI_SCALE_COEFFICIENT;
            mainWindowRect.localScale = new Vector3(UI_SCALE_COEFFICIENT, UI_SCALE_COEFFICIENT, 1f);
            this.mainWindowRect.anchoredPosition = new Vector2(mainWindowRect.rect.x / UI_SCALE_COEFFICIENT + horizontalWidthIndent, this.mainWindowRect.anchoredPosition.y - 40);
        }
        else
        {
            this.mainWindowRect.localScale = new Vector3(1f, 1f, 1f);
            this.mainWindowRect.anchoredPosition = this.startPositionMainWindow;
        }
    }

    /// <summary>
    /// Unlike ShowTestView, this leaves the lesson view and upper UI as they are and only resizes
    /// the window. The test GUI view is hidden while the test is open. Closing still reports the
    /// failed result and resets the tests.
    /// </summary>
    public override void ShowTransparentTestView(bool show)
    {
        EventProcessor.Instance.AddEvent(show ? UserEventType.EventType.In : UserEventType.EventType.Out, "TestView");
        if (!show)
            TestController.LogCurrentTest();

        AudioManager.ClickSound();
        this.ShowMainTestWindow(show);

        TestController.Instance.TestGuiView.ShowTestGUIView(!show);

        TestViewNPCManage(show);
        if (show)
        {
            BrowseLessonElementHandler.BrowsingLessonElementsShow(this);
            ResizeMainWindowScale(true);
        }
        else
        {
            ResizeMainWindowScale(false);

            CardsAppSchoolTestController.Instance.ShutUpNpc();
            TestController.Instance.FromLessonCallbackExecute(new TestResult(false, 0, 0f, TestController.Instance.ActiveTest?.TestData._id, TestResult.Status.Failed, null));
            TestController.Instance.SetFromLessonCallback(null);

            CardsAppSchoolTestController.Instance.CancelTokenizeTasks();
            TestController.Instance.FinishAndResetAllRunningTests();

            this.CancelTokenizeTasks();
            Resources.UnloadUnusedAssets();
            TestController.Instance.TestGuiView.ResetGUI();

        }
    }

    /// <summary>
    /// Hides the upper UI and raises the search canvas layer before the base shows the sequence
    /// GUI.
    /// </summary>
    public override void ShowSequenceGUI()
    {
        CardsAppSchoolController.Instance.ShowUpperUI(false, false);
        CardsAppSchoolTestController.Instance.ChangeSearchCanvasLayer(true);
        base.ShowSequenceGUI();
    }

    public override void HideSequenceGUI()
    {
        // Returns early when the sequence GUI is not shown, so a redundant call neither reshows
        // the upper UI nor lowers the search layer.
        if (!this.SequenceGUIShowed)     
            return;
        
        var currentLesson = LessonPlayerController.PlayingLesson;
        // The upper UI comes back only when the playing lesson is a quest practice lesson.
        if(currentLesson != null)
            if(currentLesson.QuestPracticeType)
                CardsAppSchoolController.Instance.ShowUpperUI(true, true);

        CardsAppSchoolTestController.Instance.ChangeSearchCanvasLayer(false);
        base.HideSequenceGUI();
    }

    #region IBrowseLessonElements

    public GameObject BrowsingLessonElements
    {
        get
        {
            return this.browsingLessonElements;  
        }
    }

    public Button NextElement
    {
        get
        {
            return this.nextLessonElement;
        }
    }

    public Button PrevElement
    {
        get
        { 
            return this.prevLessonElement; 
        }
    }


    public int ElementPositionInLesson
    {
        get
        {
            return CardsAppLessonsController.Instance.CurrentPlayingElement;
        }
    }

    /// <summary>
    /// Requires an active test, since its TestData is read without a null check. Test request tests
    /// also close the request editor first. The method returns true after closing the test view.
    /// </summary>
    public bool HideCurrentElement(bool goToNext)
    {
        if(TestController.Instance.ActiveTest.TestData.dlc == "TestRequest")
        {
            TestRequestManager.Instance.HideRequestEditor();
        }

        this.ShowTestView(false);
        return true;
    }

    public void NextLessonOnClick()
    {  
        BrowseLessonElementHandler.NextLessonElement(this);
    }

    public void PrevLessonOnClick()
    {
        BrowseLessonElementHandler.PrevLessonElement(this);
    }
    #endregion
}
