/*
 * Runs the school-mode test screen. It builds the visible test set by combining the product filter
 * with an optional search filter, picks a starting test, and starts it in a coroutine that first
 * waits until no NPC is talking. When a test is answered, the onDone handler either replays the
 * active test (passed) or restarts it (failed), each after a cancellable delay. The
 * cancellationTokenSource field is shared between that handler and CancelTokenizeTasks, so
 * cancelling it stops a pending replay. Search and theme views are handed on to the serialized
 * SearchTestsController.
 */
using ClosureTree;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using System.Threading;

public class CardsAppSchoolTestController : TestController
{
    #region Singletone
    /// <summary>
    /// The `as` cast yields null when the shared base instance is some other TestController
    /// subclass.
    /// </summary>
    public static CardsAppSchoolTestController Instance
    {
        get
        {
            return TestController.Instance as CardsAppSchoolTestController;
        }
    }

    /// <summary>
    /// The first instance claims the singleton. A later one destroys itself unless
    /// PreloaderContent.outOfAccount is true; in that case it replaces the earlier instance, which
    /// is not destroyed here.
    /// </summary>
    protected override void Awake()
    {
        if (TestController.Instance == null)
        {
            TestController.Instance = this;
        }
        else if (PreloaderContent.outOfAccount == false)
        {
            Destroy(gameObject);
        }
        else
        {
            TestController.Instance = this;
        }
    }
    #endregion Singletone

    public const int DELAY_BEFORE_RESTART_TEST = 1000;

    [SerializeField]
    private SearchTestsController searchController;
    /// <summary>
    /// Recreated on every answer inside the onDone handler; cancelling it makes the pending
    /// DelayOrCancelling return false, so the replay or restart is skipped.
    /// </summary>
    protected CancellationTokenSource cancellationTokenSource = null;
    /// <summary>
    /// One entry is picked at random each time SayIdleAudioHelp plays.
    /// </summary>
    readonly List<AudioHelpPlaces> testAudioHelps = new List<AudioHelpPlaces>()
    {
        AudioHelpPlaces.LanlevanAddTestToLesson,
        AudioHelpPlaces.LanlevanFindTest
    };

    #region FilterThemes
    /// <summary>
    /// Groups the available tests by type and keeps a type if at least one of its tests passes
    /// filterTests and, when set, the product filter. Every type with no passing test becomes
    /// NotValidType, and the final Distinct merges those into one entry. Example: type A has one
    /// passing test and type B has none, which gives [A, NotValidType].
    /// </summary>
    public List<TestData.TestTypes> GetAvaibleTestTypes(Predicate<TestData> filterTests)
    {
        return TestsRepository.Instance.AvailableTests.Values
            .Distinct()
            .GroupBy(test => test.TestType)
            .Select(group => {
                // The product filter is read again for each group, so a change to it takes effect
                // on the next call.
                Func<TestData, bool> filterForGroup = ProductFilter.ProductFilterPredicate != null
                    ? (test) => ProductFilter.ProductFilterPredicate(test.dlc) && filterTests(test)
                    : new Func<TestData, bool>((test) => filterTests(test));
                if (group.Any(test => filterForGroup(test)))
                {
                    return group.Key;
                }
                else
                {
                    return TestData.TestTypes.NotValidType;
                }
            }).Distinct().ToList();
    }

    /// <summary>
    /// Stores the search predicate, then rebuilds the test view for the current theme, or for all
    /// tests when no theme is selected.
    /// </summary>
    public void FilterTests(Predicate<KeyValuePair<string, TestData>> newFilter)
    {
        SetSearchFilterPredicate(newFilter);

        if (string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
        {
            TestByAvailableTests();
        }
        else
        {
            TestByAvailableTestsByTag(ThemeViewSchoolController.Instance.CurrentTheme);
        }
    }

    /// <summary>
    /// Rebuilds only while tests are on screen; GetFilterTests reads the product filter fresh when
    /// the rebuild happens.
    /// </summary>
    public void ProductFilterTests()
    {
        if (CardsAppSchoolTestView.Instance.TestsIsShowed)
        {
            if (string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
            {
                TestByAvailableTests();
            }
            else
            {
                TestByAvailableTestsByTag(ThemeViewSchoolController.Instance.CurrentTheme);
            }
        }
    }

    /// <summary>
    /// Null means no search filter is active.
    /// </summary>
    Predicate<KeyValuePair<string, TestData>> searchFilterTests = null;

    public void SetSearchFilterPredicate(Predicate<KeyValuePair<string, TestData>> newFilter)
    {
        searchFilterTests = newFilter;
    }

    /// <summary>
    /// Both filters set means both must pass; with only one set, that one alone applies. With
    /// neither set it returns null, and callers treat null as no filtering.
    /// </summary>
    private Predicate<KeyValuePair<string, TestData>> GetFilterTests
    {
        get
        {
            if (ProductFilter.ProductFilterPredicate != null)
            {
                if (searchFilterTests != null)
                {
                    return pair => ProductFilter.ProductFilterPredicate(pair.Value.dlc) && searchFilterTests(pair);
                }
                else
                {
                    return pair => ProductFilter.ProductFilterPredicate(pair.Value.dlc);
                }
            }
            else
            {
                return searchFilterTests;
            }
        }
    }

    /// <summary>
    /// With no filter this returns the repository's own dictionary; otherwise it returns a newly
    /// built one. In both cases the result is also stored in actualCurrentTestsForUser.
    /// </summary>
    public override Dictionary<string, TestData> CurrentTestsForUser
    {
        get
        {
            Predicate<KeyValuePair<string, TestData>> filterTests = GetFilterTests;
            actualCurrentTestsForUser = filterTests == null ? TestsRepository.Instance.AvailableTests :
                TestsRepository.Instance.AvailableTests.Where(test => filterTests(test)).ToDictionary(test => test.Key, test => test.Value);
            return actualCurrentTestsForUser;
        }
    }

    /// <summary>
    /// Indexes TestsByTag directly, so the caller must check that the theme key exists first.
    /// </summary>
    private Func<string, Dictionary<string, TestData>> GetTestWithoutFilter()
    {
        return theme =>
        {
            return TestsRepository.Instance.TestsByTag[theme].ToDictionary(key => key._id);
        };
    }

    /// <summary>
    /// Wraps each test in a pair keyed by _id so that the same pair predicate used for all tests
    /// also works here. ToDictionary throws if one tag holds two tests with the same _id.
    /// </summary>
    private Func<string, Dictionary<string, TestData>> GetTestWithFilter(Predicate<KeyValuePair<string, TestData>> filter)
    {
        return theme =>
        {
            return TestsRepository.Instance.TestsByTag[theme].Where(test => filter(new KeyValuePair<string, TestData>(test._id, test))).ToDictionary(key => key._id);
        };
    }

    /// <summary>
    /// Collects the tests of the tag and of all its nested themes into one dictionary. A test found
    /// under several themes is kept once, from the first theme that yields it.
    /// </summary>
    public override Dictionary<string, TestData> CurrentTestsForUserByTag(string tag)
    {
        Predicate<KeyValuePair<string, TestData>> filterTests = GetFilterTests;
        actualCurrentTestsForUserByTag = new Dictionary<string, TestData>();
        var nestedThemes = TagRepository.Instance.ThemesTree.GetNestedThemes(tag).Select(node => node.Data).ToList();
        // The tag itself is added so that its own tests are included and not just those of its
        // nested themes.
        nestedThemes.Add(tag);
        Func<string, Dictionary<string, TestData>> GetTest;
        if (filterTests != null)
        {
            GetTest = GetTestWithFilter(filterTests);
        }
        else
        {
            GetTest = GetTestWithoutFilter();
        }
        foreach (var nestedTheme in nestedThemes)
        {
            // Themes without tests are skipped, which avoids the direct TestsByTag index throwing.
            if (TestsRepository.Instance.TestsByTag.ContainsKey(nestedTheme))
            {
                foreach (KeyValuePair<string, TestData> pair in GetTest(nestedTheme))
                {
                    if(!actualCurrentTestsForUserByTag.ContainsKey(pair.Key))
                    actualCurrentTestsForUserByTag.Add(pair.Key, pair.Value);
                }
            }
        }
        return actualCurrentTestsForUserByTag;
    }
    #endregion FilterThemes

    /// <summary>
    /// An empty test set disables the view. Otherwise the given test or the first one starts, and
    /// the callback receives the full set when no test was given, or a one-entry dictionary holding
    /// only the given test.
    /// </summary>
    public override void TestByAvailableTests(TestData incomingTest = null, Action callbackAfterInit = null)
    {
        var tests = CurrentTestsForUser;
        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }
        LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(true);

        TestData testOnStart = incomingTest ?? tests.First().Value;

        // Stops a pending replay or restart from the previous answer so that it can't start a test
        // on top of the new one.
        CancelTokenizeTasks();
        StartCoroutine(StartTest(testOnStart,
            () =>
            {
                CallbackAfterInitStartTest(incomingTest == null ? tests : new Dictionary<string, TestData>() {
                    {
                        testOnStart._id, testOnStart
                    }
                }, testOnStart);
                callbackAfterInit?.Invoke();
            }));
    }

    /// <summary>
    /// Always starts with the first test of the collected set.
    /// </summary>
    public override void TestByAvailableTestsByTag(string tag)
    {
        var tests = CurrentTestsForUserByTag(tag);
        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }
        LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(true);

        var testOnStart = tests.First();

        StartCoroutine(StartTest(testOnStart.Value,
            () => CallbackAfterInitStartTest(tests, testOnStart.Value, true)));
    }

    /// <summary>
    /// An empty tag falls back to all tests.
    /// </summary>
    public override void TestByAvailableTestsByTag(string tag, TestData incomingTest)
    {
        var tests = string.IsNullOrEmpty(tag)
            ? CurrentTestsForUser
            : CurrentTestsForUserByTag(tag);

        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }
        LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(true);

        TestData testOnStart = incomingTest ?? tests.First().Value;

        StartCoroutine(StartTest(testOnStart, () => CallbackAfterInitStartTest(tests, testOnStart)));
    }

    protected override void CallbackAfterInitStartTest(Dictionary<string, TestData> testDatas, TestData testOnStart, bool forceRebuildTestView = false)
    {
        // The forceRebuildTestView argument is ignored; the base call always gets true.
        base.CallbackAfterInitStartTest(testDatas, testOnStart, true);
        LessonManageGUIController.Instance.GUIByType("Test").SetInteractableButtons();
        ShowBrowsingTestUI(testDatas);
    }

    /// <summary>
    /// More tests than visible elements shows the browsing controls; a nonzero count that fits only
    /// hides the frame background. Example: 10 tests with 6 elements shows browsing. Zero tests
    /// changes nothing.
    /// </summary>
    protected void ShowBrowsingTestUI(Dictionary<string, TestData> testDatas)
    {
        if (testDatas.Count > testGuiView.TestElements.Count)
        {
            CardsAppSchoolTestView.Instance.ShowBrowsingTestsUI(true);

        }
        else if (testDatas.Count <= testGuiView.TestElements.Count && testDatas.Count > 0)
        {
            CardsAppSchoolTestView.Instance.HideFrameBackground(true);
        }
    }

    public override void ShutUpNpc()
    {
        CancelTokenizeTasks();
        base.ShutUpNpc();
    }

    public void CancelTokenizeTasks()
    {
        cancellationTokenSource?.Cancel();
    }

    #region StartTest
    /// <summary>
    /// On each answer the handler records it and opens a fresh token source. A pass waits for
    /// IRA_TEST_SPEAKER to finish before the lesson callback, the delay and the replay; a fail runs
    /// the callback and the delay, then restarts.
    /// </summary>
    private void CreateAndStartTest(TestData testData)
    {
        SetCurrentTest(BaseTest.CreateAndStart(
            data: testData,
            onDone: async res =>
            {
                AfterAnswerOnTest(res);

                cancellationTokenSource = new CancellationTokenSource();
                if (res.passed)
                {
                    NPC iraSpeaker = QuestController.GetNPC("IRA_TEST_SPEAKER");
                    if (iraSpeaker.IsTalkingNow)
                    {
                        // FinishSpeaker unsubscribes itself on entry, so it runs once per answer.
                        iraSpeaker.FinishSay += FinishSpeaker;
                    }
                    else
                    {
                        FinishSpeaker(true);
                    }

                    // Runs right after subscribing, or after the synchronous part of FinishSpeaker
                    // when it was called directly.
                    LessonPlayerController.Instance.SetInteractableSkipTaskButton(false);
                    async void FinishSpeaker(bool fullListening)
                    {
                        iraSpeaker.FinishSay -= FinishSpeaker;
                        FromLessonCallbackExecute(res);
                        // False means the delay was cancelled through CancelTokenizeTasks.
                        if (await UniTaskExtension.DelayOrCancelling(DELAY_BEFORE_RESTART_TEST, cancellationTokenSource) == false)
                        {
                            return;
                        }
                        StartActiveTest();
                    }
                }
                else
                {
                    FromLessonCallbackExecute(res);
                    if (await UniTaskExtension.DelayOrCancelling(DELAY_BEFORE_RESTART_TEST, cancellationTokenSource) == false)
                    {
                        return;
                    }
                    RestartActiveTest();
                }
            }, owner: this));
    }

    /// <summary>
    /// Replays the same test data. With the view hidden it only sets up pictures; otherwise it
    /// marks the test's element and refreshes the test UI.
    /// </summary>
    private void StartActiveTest()
    {
        StartCoroutine(StartTest(ActiveTest.TestData,
            () =>
            {
                if (testGuiView.ViewShowed == false)
                {
                    ActiveTest.SetUpPictures();
                }
                else
                {
                    testGuiView.GuiByTestData(ActiveTest.TestData._id).ShowTargetMark();
                    TestView.Instance.SetStateUI(true, ActiveTest.TestData);
                }

            }));
    }

    /// <summary>
    /// Waits until no NPC is talking; a null test then ends the coroutine without doing anything.
    /// </summary>
    protected override IEnumerator RestartTest(BaseTest test)
    {
        yield return new CustomWaitForBoolean(QuestController.SomeOneNPCTalking);

        if (test == null)
        {
            yield break;
        }
        TestView.Instance.SetStateUI(true, test.TestData);
        test.Restart();
    }

    /// <summary>
    /// The order matters. CreateAndStartTest sets ActiveTest, which LinkLessonGUI reads next, and
    /// the old test is finished before the new one is created.
    /// </summary>
    public override IEnumerator StartTest(TestData testData, Action callbackAfterInitTest)
    {
        yield return new CustomWaitForBoolean(QuestController.SomeOneNPCTalking);
        testEventDetails = new TestEventDetails(testData._id);
        testGuiView.HideAllTargetMark();
        FinishAndResetCurrentTest();
        CreateAndStartTest(testData);
        LinkLessonGUI(ActiveTest.TestData);
        callbackAfterInitTest?.Invoke();
        ShowNotFound();
    }

    /// <summary>
    /// Same sequence as StartTest, but synchronous and without waiting for NPCs. It also shows this
    /// test as the only target.
    /// </summary>
    public override void StartTestRequest(TestData testData)
    {
        testEventDetails = new TestEventDetails(testData._id);
        testGuiView.HideAllTargetMark();
        FinishAndResetCurrentTest();
        CreateAndStartTest(testData);
        LinkLessonGUI(testData);
        testGuiView.ShowTargetTest(testData._id, new List<TestData>() { testData });
        TestView.Instance.SetStateUI(true, testData);
        ShowNotFound();
    }
    #endregion StartTest

    #region NavigationThroughTests
    /// <summary>
    /// With one element or none, navigation does nothing.
    /// </summary>
    protected override void NextTest(bool forceRebuildTestView = false)
    {
        if (testGuiView.DataElements.Count > 1)
        {
            base.NextTest(forceRebuildTestView);
        }
    }

    public override void PreviousTest()
    {
        if (testGuiView.DataElements.Count > 1)
        {
            base.PreviousTest();
        }
    }
    #endregion NavigationThroughTests

    protected override void DisableTestView()
    {
        base.DisableTestView();
        QuestController.ShutUpEveryoneNPC();
        ShowNotFound();
        LessonManageGUIController.Instance.GUIByType("Test").ShowCardsAppSchoolUI(false);
    }

    /// <summary>
    /// Left empty, so no purchase window opens in this mode.
    /// </summary>
    public override void ShowPurchaseWindow(TestData testData, bool forcedShowed) { }

    #region Idle
    /// <summary>
    /// A delay below DELAY_BETWEEN_TESTS triggers the test's idle behaviour at once. Otherwise a
    /// delayed idle coroutine starts, and audio help is queued at half the delay, for example 2 for
    /// a delay of 4.
    /// </summary>
    public override void OnIdle(float delay = 0.75f)
    {
        StopIdleCoroutine();
        if (delay < DELAY_BETWEEN_TESTS)
        {
            ActiveTest.OnIdle();
        }
        else
        {
            idleCoroutine = StartCoroutine(DelayedIdle(delay));
            SayIdleAudioHelp(delay);
        }
    }

    private void SayIdleAudioHelp(float idleDelay)
    {
        // No audio help while the sequence GUI is open or the player window is current.
        if (TestView.Instance.SequenceGUIShowed == false
            && CardsAppSchoolController.Instance.CurrentWindow != CardsAppSchoolController.Windows.PlayerWindow)
        {
            StartCoroutine(CardsAppSchoolController.Instance.PlayAudioHelpWithDelay(testAudioHelps.GetRandomElement(), "IRA_TEST_SPEAKER", idleDelay / 2));
        }
    }
    #endregion

    #region SpeechWithDelay
    protected override IEnumerator IRAPlaySpeechAfterDelayIE(string id,
        Action<bool> callback,
        Action<SpeechCashe.SpeechCacheObject> beforeSay)
    {
        // The wait is skipped when a browse button was clicked. The fact check comes after the
        // wait, so a fact opened during it still cancels the speech.
        if (clickBrowseButtons == false)
        {
            yield return new CustomWaitForSecondsRealtime(DELAY_BETWEEN_TESTS);
        }
        if (FactGUI.Instance.FactShowed == true)
        {
            yield break;
        }
        yield return new CustomWaitForBoolean(QuestController.SomeOneNPCTalking);
        IRAPlaySpeech(id, callback, beforeSay);
    }
    #endregion SpeechWithDelay

    /// <summary>
    /// For test requests the lesson element returns the request data read at link time. Other tests
    /// build picture data from the test, using the first tag or an empty string.
    /// </summary>
    private void LinkLessonGUI(TestData data)
    {
        if (data.dlc == "TestRequest")
        {
            var request = TestRequestManager.Instance.GetRequestData;
            LessonManageGUIController.Instance.GUIByType("Test").LinkLessonElement(() => request, () => TestView.Instance.TestsIsShowed);
        }
        else
        {
            LessonManageGUIController.Instance.GUIByType("Test")
                .LinkLessonElement(() => new SerializablePicturesData(data._id, "Test", data.Tags.Count > 0 ? data.Tags[0] : "", data.Images),
                              () => TestView.Instance.TestsIsShowed);
        }

        // Wires the lesson browse action and refreshes the button state after linking.
        LessonManageGUIController.Instance.GUIByType("Test").SetUpDelegates(() => BrowseLessonElementHandler.BrowsingLessonElementsShow(CardsAppSchoolTestView.Instance));
        LessonManageGUIController.Instance.GUIByType("Test").SetInteractableButtons();
    }

    private void ShowNotFound()
    {
        searchController.ShowNothingFound();
    }
    #region HandleSearchView

    public void FinishSearchTests()
    {
        searchController.FinishSearch();
    }

    public void ShowSearchGUI()
    {
        searchController.ShowSearchGUI();
    }

    public void HideSearchGUI()
    {
        searchController.HideSearchGUI();
    }

    public void ChangeSearchCanvasLayer(bool goToLow)
    {
        searchController.ChangeCanvasLayer(goToLow);
    }

    public void AddThemeToSearch(string theme, Sprite themeSprite)
    {
        searchController.AddThemeToSearch(theme, themeSprite);
    }

    /// <summary>
    /// Type status is updated before searching, so the search sees the current types.
    /// </summary>
    public void SearchTests()
    {
        searchController.UpdateActiveStatusForTypes();
        searchController.Search();
    }

    public void SetUpAllThemesView(IEnumerable<string> decks)
    {
        searchController.SetUpThemesView(decks);
    }
    #endregion HandleSearchView
}
