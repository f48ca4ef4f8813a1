/*
 * Runs quiz tests for the user. It builds an ordered list of tests from the repository, narrowed
 * by the priority quest, by stage, by theme tag or by saved theme progress. It starts one test
 * through BaseTest, and when a result comes back it records the attempt and blocks the test for a
 * cooldown. It then moves on to the next test or restarts the same one. The list getters store
 * their result in the actualCurrentTests* caches, which NextTest and PreviousTest read when they
 * don't rebuild, so browsing follows the order last shown. StartTest always finishes the running
 * test before creating the next one, and only then runs the caller's GUI callback. Inside a
 * lesson, results skip attempt recording and go to the callback set by SetFromLessonCallback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Assets.Scripts.Quests;
using UnityEngine;
using UniRx.Async;


/// <summary>
/// Holds one live instance in Instance. Pause and Resume only flip IsPaused and forward to the
/// microphone; the running test is paused separately, from OnApplicationPause.
/// </summary>
public class TestController : MonoBehaviour, ISpeechListener, IPausable
{

    /// <summary>
    /// Keyed by test id. Each entry's blocked flag and attemptsNum drive BlockedTest, FailedTest,
    /// EqualsTestAttemptsToMax and the after-fail energy reward. Within this class, entries leave
    /// only through RemoveTestFromBlockedList or ClearBlockedTests.
    /// </summary>
    public Dictionary<string, UsedTestData> TestsWithUsedAttempt { get; } = new Dictionary<string, UsedTestData>();

    public static TestController Instance { get; protected set; }

    [SerializeField] protected TestGUIView testGuiView;
    [SerializeField] protected SpeechToTextMicrophone speechToTextMicrophone;

    /// <summary>
    /// These caches are replaced each time the matching getter or method rebuilds them. The quest
    /// branch of those getters returns early and leaves the cache as it was, so a later non-forced
    /// NextTest or PreviousTest still browses the older list.
    /// </summary>
    protected Dictionary<string, TestData> actualCurrentTestsForUser = new Dictionary<string, TestData>();
    protected Dictionary<string, TestData> actualCurrentTestsForUserByStage = new Dictionary<string, TestData>();
    protected Dictionary<string, TestData> actualCurrentTestsFromTestQuest = new Dictionary<string, TestData>();
    protected Dictionary<string, TestData> actualCurrentTestsForUserByTagAndStage = new Dictionary<string, TestData>();
    protected Dictionary<string, TestData> actualCurrentTestsForUserByTag = new Dictionary<string, TestData>();

    public bool IsExecuting { get; private set; }
    public bool IsPaused { get; private set; }

    /// <summary>
    /// Both handles are cleared by SilentStopDelayTest, CancelDelayedTestRun, or the coroutines
    /// themselves. ShutUpNpc's StopAllCoroutines stops the routines but leaves these fields holding
    /// their handles.
    /// </summary>
    private Coroutine startDelayTestCoroutine;
    private Coroutine playDelaySpeechIRACoroutine;

    protected System.Action<TestResult> fromLessonCallback;

    /// <summary>
    /// Set by the browse buttons so that the next delayed IRA speech skips its 0.75 s wait. It is
    /// reset only when that speech finds the speaker already talking.
    /// </summary>
    protected bool clickBrowseButtons;

    private BaseTest currentTest;
    private BaseTest nestedInCurrentTest;

    /// <summary>
    /// A nested test started by StartTestInsideComboTest takes priority over the outer test.
    /// Clearing it with FinishAndResetNestedTest makes the outer test active again.
    /// </summary>
    public BaseTest ActiveTest => nestedInCurrentTest ?? currentTest;

    protected void SetNestedTest(BaseTest baseTest) => nestedInCurrentTest = baseTest;

    protected void SetCurrentTest(BaseTest baseTest) => currentTest = baseTest;

    public void FinishActiveTest() => ActiveTest?.Finish();
    /// <summary>
    /// The outer test is finished first and the nested one second, and both references end up null.
    /// </summary>
    public void FinishAndResetAllRunningTests()
    {
        FinishAndResetCurrentTest();
        FinishAndResetNestedTest();
    }

    public void FinishAndResetNestedTest()
    {
        nestedInCurrentTest?.Finish();
        SetNestedTest(null);
    }

    public void FinishAndResetCurrentTest()
    {
        currentTest?.Finish();
        SetCurrentTest(null);
    }

    /// <summary>
    /// No test at all counts as ready, so guards that use this property let calls through when
    /// nothing is running.
    /// </summary>
    public bool TestReadyToInteract => ActiveTest == null || ActiveTest.ReadyToInteract;

    public TestGUIView TestGuiView => testGuiView;

    public TestEventDetails testEventDetails { get; set; }

    public bool TestInCurrentLesson(TestData testData)
    {
        var lesson = LessonPlayerController.PlayingLesson;
        if (lesson == null)
            return false;

        return lesson.ContainsTestInLesson(testData) || lesson.ContainsCustomTestInLesson(testData);
    }

    /// <summary>
    /// A test counts as not purchased only when the playing lesson doesn't contain it and the
    /// repository doesn't report it as available.
    /// </summary>
    public bool TestNotPurchased(TestData testData) => !TestInCurrentLesson(testData) && !TestsRepository.Instance.CheckAvailableTest(testData._id);

    /// <summary>
    /// Reads ActiveTest.TestData directly, so it expects a test to be running.
    /// </summary>
    public bool IsTestPlayingNow(TestData testData) => testData.GetId() == ActiveTest.TestData.GetId();

    /// <summary>
    /// Returns false for a test with no entry yet. For example, with AttemptsBeforeFailure 3 and
    /// attemptsNum 3, 3 &gt;= 3 gives true.
    /// </summary>
    public bool EqualsTestAttemptsToMax(TestData testData)
    {
        if (!TestsWithUsedAttempt.ContainsKey(testData.GetId()))
            return false;

        return TestsWithUsedAttempt[testData.GetId()].attemptsNum >= (testData.AttemptsBeforeFailure());
    }

    public bool BlockedTest(string id) => TestsWithUsedAttempt.ContainsKey(id) && TestsWithUsedAttempt[id].blocked;

    /// <summary>
    /// Failed means blocked in memory and the saved attempt count for the id is zero.
    /// CalculateEnergyRewards and the blocked-state checks below use it to treat such a test as
    /// playable again.
    /// </summary>
    public bool FailedTest(string id) => BlockedTest(id) && NullAttemptsTest(id);

    public bool NullAttemptsTest(string id) => SaveController.Instance.GetGameDataFromSave.TestAttempts(id) == 0;

    public const string TEST_RIGHT_LIST = "testRightSpeech";
    public const string TEST_WRONG_LIST = "testWrongSpeech";
    public const string TEST_GIVEUP_LIST = "testGiveUp";
    public const string TEST_NEED_MORE_LIST = "testNeedMore";
    public const string TEST_NEED_REMOVE_LIST = "testNeedMoreRemove";
    public const string TEST_REMAIN_ATTEMPT_1 = "testRemainAttempt_1";
    public const string TEST_REMAIN_ATTEMPT_2 = "testRemainAttempt_2";
    public const string TEST_REMAIN_ATTEMPT_3 = "testRemainAttempt_3";
    public const string TEST_REMAIN_ATTEMPT_4 = "testRemainAttempt_4";
    public const string TEST_REMAIN_ATTEMPT_5 = "testRemainAttempt_5";
    public const string TEST_BLOCK = "testBlock";
    public const string TEST_PUSH_BUTTON = "testPushButton";
    public const string TEST_CONTINUED = "testContinued";
    public const string TEST_CORRECT_ANSWER = "testCorrectAnswer";


    /// <summary>
    /// Float delays are in seconds and are used with CustomWaitForSecondsRealtime. The int delays
    /// are in milliseconds; COOLDOWN_CLICK_DELAY feeds UniTask.Delay, and INT_DELAY_BETWEEN_TESTS
    /// equals the 0.75 s float delay.
    /// </summary>
    public const float IDLE_DELAY = 35f;        
    public const float DELAY_BETWEEN_TESTS = 0.75f;
    public const float LONG_DELAY_BETWEEN_TESTS = 1.5f;
    public const float SUPER_LONG_DELAY_BETWEEN_TESTS = 2.25f;
    public const int INT_DELAY_BETWEEN_TESTS = 750;
    public const int COOLDOWN_CLICK_DELAY = 350;

    /// <summary>
    /// The same format writes answeringDateTime into the save and parses it back with ParseExact in
    /// invariant culture. Changing it would make existing saved times fail to parse.
    /// </summary>
    private const string DateTimeFormat = "MM/dd/yyyy hh:mm:ss tt";

    /// <summary>
    /// Subscribed only while the component is enabled, so the GUI refreshes for newly loaded tests
    /// only during that time.
    /// </summary>
    private void OnEnable()
    {
        TestsRepository.OnTestLoaded += UpdateTestsGuiAfterLoadingTest;
    }

    private void OnDisable()
    {
        TestsRepository.OnTestLoaded -= UpdateTestsGuiAfterLoadingTest;
    }

    /// <summary>
    /// The first instance claims Instance. When PreloaderContent.outOfAccount is set, a later
    /// instance takes over Instance and the earlier object is not destroyed. Otherwise the
    /// duplicate game object is destroyed.
    /// </summary>
    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        if (PreloaderContent.outOfAccount)
        {
            Instance = this;
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// The pause is forwarded only while the tests view is showing and the active test is ready to
    /// interact.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (TestView.Instance.TestsIsShowed && ActiveTest?.ReadyToInteract == true)
        {
            ActiveTest.Pause(pauseStatus);
        }
    }

    public Dictionary<string, TestData> CurrentTestsForUserByStage
    {
        get
        {
            // When a priority test quest exists, its test ids are mapped through AvailableTests,
            // whose indexer throws for an id that isn't there. This branch does not touch the
            // stage cache.
            var testQuest = QuestController.Instance.PriorityEgoistTestQuest;

            if (testQuest != null)
                return testQuest.testsIdForCompleteQuest.Select(test => test.Key).ToDictionary(test => test, test => TestsRepository.Instance.AvailableTests[test]);

            // Otherwise the repository's stage-sorted tests are ordered descending with
            // CurrentAvailableTestsComparator. The result becomes the stage cache and is returned.
            actualCurrentTestsForUserByStage = new Dictionary<string, TestData>(TestsRepository.Instance.AvailableTestsStageSort
                .OrderByDescending(test => test, new CurrentAvailableTestsComparator())
                .Select(test => test).ToDictionary(test => test.Key, test => test.Value));

            return actualCurrentTestsForUserByStage;
        }
    }

    public virtual Dictionary<string, TestData> CurrentTestsForUser
    {
        get
        {
            var testQuest = QuestController.Instance.PriorityEgoistTestQuest;

            if (testQuest != null)
                return testQuest.testsIdForCompleteQuest.Select(test => test.Key).ToDictionary(test => test, test => TestsRepository.Instance.AvailableTests[test]);

            // Keeps only tests whose Tags contain the itemId of at least one saved theme progress
            // entry, then orders them with the same comparator.
            actualCurrentTestsForUser = new Dictionary<string, TestData>(TestsRepository.Instance.AvailableTests
                .Where(test => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => test.Value.Tags.Contains(theme.itemId)))
                .OrderByDescending(test => test, new CurrentAvailableTestsComparator())
                .Select(test => test).ToDictionary(test => test.Key, test => test.Value));


            return actualCurrentTestsForUser;
        }
    }

    public Dictionary<string, TestData> CurrentTestsForUserByTagAndStage(string tag)
    {
        var testQuest = QuestController.Instance.PriorityEgoistTestQuest;

        if (testQuest != null)
            return testQuest.testsIdForCompleteQuest.Select(test => test.Key).ToDictionary(test => test, test => TestsRepository.Instance.AvailableTests[test]);

        // Reads TestsByTag[tag] without a ContainsKey check, so the tag has to exist. The Where
        // clause calls CurrentTestsForUserByStage once per test, and each call rebuilds and
        // replaces the stage cache. ToDictionary by _id also requires unique ids.
        actualCurrentTestsForUserByTagAndStage =
            new Dictionary<string, TestData>(TestsRepository
                .Instance
                .TestsByTag[tag].ToDictionary(key => key._id)
                .Where(test => CurrentTestsForUserByStage.ContainsKey(test.Key))
                .OrderByDescending(test => test, new CurrentAvailableTestsComparator()).Select(test => test)
                .ToDictionary(test => test.Key, test => test.Value)); ;
        
        return actualCurrentTestsForUserByTagAndStage;
    }

    public virtual Dictionary<string, TestData> CurrentTestsForUserByTag(string tag)
    {
        var testQuest = QuestController.Instance.PriorityEgoistTestQuest;

        if (testQuest != null)
            return testQuest.testsIdForCompleteQuest.Select(test => test.Key).ToDictionary(test => test, test => TestsRepository.Instance.AvailableTests[test]);

        // An unknown tag gives an empty dictionary and leaves the tag cache as it was; callers
        // then disable the test view.
        if (!TestsRepository.Instance.TestsByTag.ContainsKey(tag))
            return new Dictionary<string, TestData>();

        actualCurrentTestsForUserByTag = new Dictionary<string, TestData>(TestsRepository.Instance
            .TestsByTag[tag].ToDictionary(key => key._id)
            .OrderByDescending(test => test, new CurrentAvailableTestsComparator())
            .Select(test => test).ToDictionary(test => test.Key, test => test.Value));

        return actualCurrentTestsForUserByTag;
    }

    /// <summary>
    /// Uses the before-fail reward unless the test counts as failed. Only then is the
    /// TestsWithUsedAttempt entry read, which FailedTest has just shown to exist.
    /// </summary>
    public int CalculateEnergyRewards(TestData testData) =>
        !FailedTest(testData.GetId()) ?
          testData.CalculateEnergyRewardBeforeFail() :
          testData.CalculateEnergyRewardAfterFail(TestsWithUsedAttempt[testData.GetId()]);

    /// <summary>
    /// For an existing entry with changeAttempts set, a forgotten test jumps to the maximum
    /// attempts and any other test adds one; for example, 1 becomes 2. The unblock time is always
    /// replaced, and the blocked flag is left as it is. A new entry starts blocked with 1 attempt,
    /// or with the maximum for a forgotten test.
    /// </summary>
    private void AddTestToUsedTestList(TestData testData, bool forgottenTest, System.DateTime unBlockedTime, bool changeAttempts = true)
    {
        if (TestsWithUsedAttempt.ContainsKey(testData.GetId()))
        {
            if (changeAttempts)
                TestsWithUsedAttempt[testData.GetId()].attemptsNum =
                    forgottenTest ?
                     testData.AttemptsBeforeFailure() :
                     (TestsWithUsedAttempt[testData.GetId()].attemptsNum + 1);
            TestsWithUsedAttempt[testData.GetId()].unBlockTime = unBlockedTime;
        }
        else
            TestsWithUsedAttempt.Add(testData.GetId(),
                new UsedTestData(testData.GetId(), true, forgottenTest ? testData.AttemptsBeforeFailure() : 1, unBlockedTime,
                    testData.CalculateEnergyRewardBeforeFail()));
    }
    /// <summary>
    /// For a test already tracked, only the unblock time is updated, because changeAttempts is
    /// false and the saved attempt count is ignored. For a new test, the saved attempts are used
    /// directly.
    /// </summary>
    private void CheckUsedTestListFromSave(TestData testData, System.DateTime unBlockedTime, int attempts)
    {
        if (TestsWithUsedAttempt.ContainsKey(testData.GetId()))
            AddTestToUsedTestList(testData, true, unBlockedTime, false);
        else
            TestsWithUsedAttempt.Add(testData.GetId(), new UsedTestData(testData.GetId(), true, attempts, unBlockedTime, testData.CalculateEnergyRewardBeforeFail()));
    }

    public void RemoveTestFromBlockedList(string id)
    {
        if (TestsWithUsedAttempt.ContainsKey(id))
            TestsWithUsedAttempt.Remove(id);
    }

    public void ClearBlockedTests()
    {
        TestsWithUsedAttempt.Clear();
    }

    /// <summary>
    /// Outside a lesson, a test that was blocked, and not failed, when answered gets no
    /// CompleteTest or AnswerOnTest, so its attempts and save stay unchanged. A failed answer
    /// blocks the test only when it has at most one image. The quest is credited either way.
    /// </summary>
    protected virtual IEnumerator SumUpCurrentTestAndGoToNextTest(TestData testData, TestResult res)
    {
        if (!TestInCurrentLesson(testData))
        {
            var wasUnblocked = !BlockedTest(ActiveTest.TestData._id) || FailedTest(ActiveTest.TestData._id);
            if (wasUnblocked)
            {
                AfterAnswerOnTest(res,
                    () =>
                    {
                        CompleteTest(testData, res.status);
                    },
                    () =>
                    {
                        AnswerOnTest(testData, res.status, testData.Images.Count <= 1);
                    });
            }

            QuestController.Instance.CompleteTestQuest(testData, res.status, out var questIsComplete);

            if (questIsComplete)
            {
                // When the answer completed a quest, the quest banner stays for 2.25 s before it
                // is hidden and the block image is shown.
                yield return new CustomWaitForSecondsRealtime(SUPER_LONG_DELAY_BETWEEN_TESTS);
                TestView.Instance.HideQuestComplete();
            }

            TestView.Instance.AllBlockImage(res.status, testData, wasUnblocked);
            yield return new CustomWaitForSecondsRealtime(LONG_DELAY_BETWEEN_TESTS);

            // Moving on rebuilds the list through NextTest(true). A wrong answer, or a test that
            // was still blocked, restarts the same test instead.
            if (res.passed && wasUnblocked)
            {
                NextTest(true);
            }
            else
            {
                RestartActiveTest();
            }
        }
        else
        {
            // Inside a lesson nothing is recorded; the result only updates testEventDetails and
            // goes to the lesson callback.
            AfterAnswerOnTest(res, null, null);

            if (res.passed)
            {
                var ira = QuestController.GetNPC("IRA_TEST_SPEAKER");

                if (ira.IsTalkingNow)
                {
                    // Declared as null first so that the lambda can refer to itself and
                    // unsubscribe. The lesson callback then runs once, after the IRA_TEST_SPEAKER
                    // NPC finishes its current line.
                    System.Action<bool> onFinishSay = null;
                    onFinishSay = (bool fullListening) =>
                    {
                        ira.FinishSay -= onFinishSay;
                        FromLessonCallbackExecute(res);
                    };
                    ira.FinishSay += onFinishSay;
                }
                else
                {
                    FromLessonCallbackExecute(res);
                }
            }
            else
            {
                // On a wrong answer the lesson hears about it at once, and the test restarts 0.75
                // s later.
                FromLessonCallbackExecute(res);
                yield return new CustomWaitForSecondsRealtime(DELAY_BETWEEN_TESTS);
                RestartActiveTest();
            }
        }
    }

    public virtual void TestByAvailableTests(TestData incomingTest = null, System.Action callbackAfterInit = null)
    {
        // A given test becomes a one-entry list, and in that case the purchase window is forced
        // hidden further down. Without one, the user-filtered list is rebuilt.
        var tests = incomingTest == null ? CurrentTestsForUser : new Dictionary<string, TestData>() { { incomingTest._id, incomingTest } };

        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }

        // Takes the first entry in the dictionary's enumeration order, which follows the order it
        // was filled from the sorted query.
        TestData testOnStart = tests.First().Value;

        StartCoroutine(StartTest(testOnStart, () =>
        {
            CallbackAfterInitStartTest(tests, testOnStart, true);
            ShowPurchaseWindow(testOnStart, incomingTest != null);
            callbackAfterInit?.Invoke();
        }));
    }

    /// <summary>
    /// Starts the first test of the tag's list and forces a rebuild of the test strip.
    /// </summary>
    public virtual void TestByAvailableTestsByTag(string tag)
    {
        var tests = CurrentTestsForUserByTag(tag);

        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }

        var testOnStart = tests.First();
        
        StartCoroutine(StartTest(testOnStart.Value, () =>
        {
            CallbackAfterInitStartTest(tests, testOnStart.Value, true);
            ShowPurchaseWindow(testOnStart.Value, false);
        }));
    }

    /// <summary>
    /// An empty tag does nothing, not even disabling the view. The given test is started even if it
    /// isn't in the tag's list, and the strip is not forced to rebuild.
    /// </summary>
    public virtual void TestByAvailableTestsByTag(string tag, TestData incomingTest)
    {
        if (string.IsNullOrEmpty(tag))
            return;

        var tests = CurrentTestsForUserByTag(tag);

        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }

        var testOnStart = incomingTest ?? tests.First().Value;
        StartCoroutine(StartTest(testOnStart, () =>
        {
            CallbackAfterInitStartTest(tests, testOnStart);
            ShowPurchaseWindow(testOnStart, false);
        }));
    }

    /// <summary>
    /// The blocked look is shown only for a test that is blocked, not failed and not part of the
    /// playing lesson.
    /// </summary>
    protected virtual void CallbackAfterInitStartTest(Dictionary<string, TestData> testDatas, TestData testOnStart, bool forceRebuildTestView = false)
    {
        List<TestData> testList = testDatas.Values.ToList();
        testGuiView.ShowTargetTest(testOnStart._id, testList, forceRebuildTestView);
        TestView.Instance.SetStateUI(true, testOnStart, BlockedTest(testOnStart._id) && !FailedTest(testOnStart._id) && !TestInCurrentLesson(testOnStart));
    }

    /// <summary>
    /// At most one delayed idle runs at a time; OnIdle stops the previous one before starting
    /// another.
    /// </summary>
    protected Coroutine idleCoroutine;

    public void StartSequenceTest()
    {
        TestView.Instance.ShowSequenceGUI();
        // Expects a running test, since ActiveTest is used without a null check.
        ActiveTest.SayQuestWithDelay();
    }

    public void RestartActiveTest() => StartCoroutine(RestartTest(ActiveTest));

    /// <summary>
    /// The test is captured when the restart is requested, and the routine yields on
    /// QuestController.SomeOneNPCTalking before using it. A null test ends the routine. The strip's
    /// energy and target mark are refreshed only when no lesson is playing.
    /// </summary>
    protected virtual IEnumerator RestartTest(BaseTest test)
    {
        yield return new CustomWaitForBoolean(QuestController.SomeOneNPCTalking);

        if (test == null)
            yield break;

        if (LessonPlayerController.PlayingLesson == null)
        {
            var guiTest = testGuiView.GuiByTestData(test.TestData._id);
            if (guiTest != null)
            {
                guiTest.SetEnergy();
                guiTest.ShowTargetMark();
            }
        }

        TestView.Instance.SetStateUI(true, test.TestData, BlockedTest(test.TestData._id) && !FailedTest(test.TestData._id) && !TestInCurrentLesson(test.TestData));
        test.Restart();
    }

    /// <summary>
    /// Creates a fresh TestEventDetails for each start and finishes only the outer test; a nested
    /// test stays as it is. An unpurchased test is created without a result callback and marked
    /// unpurchased. Any other test starts with a callback that runs the result handling. The
    /// caller's callback runs in both cases.
    /// </summary>
    public virtual IEnumerator StartTest(TestData testData, System.Action callbackAfterInitTest)
    {
        yield return new CustomWaitForBoolean(QuestController.SomeOneNPCTalking);
        testEventDetails = new TestEventDetails(testData._id);

        testGuiView.HideAllTargetMark();
        FinishAndResetCurrentTest();

        if (TestNotPurchased(testData))
        {
            SetCurrentTest(BaseTest.Create(testData, null, this));
            ActiveTest.UnPurchaseThisTest();
        }
        else
        {
            SetCurrentTest(BaseTest.CreateAndStart(testData, result =>
            {
                StartCoroutine(SumUpCurrentTestAndGoToNextTest(testData, result));
            }, this));

        }
        callbackAfterInitTest?.Invoke();
    }

    /// <summary>
    /// The nested test's result goes straight to onResult and never passes through the outer result
    /// handling. Its UI is always shown as unblocked.
    /// </summary>
    public void StartTestInsideComboTest(TestData testData, System.Action<TestResult> onResult)
    {
        SetNestedTest(BaseTest.CreateAndStart(testData, onResult, this));
        TestView.Instance.SetStateUI(true, testData, false);
    }

    /// <summary>
    /// Only Passed and Failed are acted on; any other status leaves the event details unchanged and
    /// runs neither action. A failure records the answer and turns the check-answer button back on.
    /// </summary>
    protected void AfterAnswerOnTest(TestResult result, 
        System.Action passedAction = null, System.Action failedAction = null)
    {
        switch (result.status)
        {
            case TestResult.Status.Passed:
                testEventDetails.Complete();
                passedAction?.Invoke();
                break;

            case TestResult.Status.Failed:
                testEventDetails.AddWrongAnswer(result.answer);
                TestView.Instance.CheckAnswerButtonState(true);
                failedAction?.Invoke();
                break;
        }
    }

    public virtual void StartTestRequest(TestData testData)
    {
        TestByAvailableTests(testData);
    }

    /// <summary>
    /// The window opens only when the test is not available and not forced hidden. The DLC details
    /// are shown if purchase data exists for the test's dlc key, and a window with no data is shown
    /// otherwise. In every other case the block window is hidden.
    /// </summary>
    public virtual void ShowPurchaseWindow(TestData testData, bool forcedHide)
    {
        if (!forcedHide &&
            !TestsRepository.Instance.AvailableTests.ContainsKey(testData._id))
        {
            if (CardsAppPurchaseController.Instance.PurchasesData.ContainsKey(testData.dlc))
            {
                var purchaseData = CardsAppPurchaseController.Instance.PurchasesData[testData.dlc];
                ShowPurchasingGui(purchaseData);
                CardsAppPurchaseController.Instance.ShowDlc(purchaseData._id,
                    purchaseData.contentDlcData.name,
                    purchaseData.contentDlcData.description,
                    PurchaseGUI.GetPathDescriptionImage(purchaseData.contentDlcData.image),
                    purchaseData.price);
            }
            else
                ShowPurchasingGui(null);
        }
        else
        {
            TestView.Instance.ShowPurchasingBlockWindow(false, null);
        }
    }

    public void TestByStageWithoutCallback()
    {
        TestByAvailableTestsByStage();
    }

    /// <summary>
    /// The repository sort is shuffled before the stage list is rebuilt, so the first test can
    /// differ between calls. The test starts at once, without StartTest's wait for talking NPCs.
    /// </summary>
    public virtual void TestByAvailableTestsByStage(System.Action<bool> onFinishTest = null)
    {
        TestsRepository.Instance.RandomizeSortAllTestDictionary();
        var tests = CurrentTestsForUserByStage;

        if (tests.Count < 1)
        {
            DisableTestView();
            return;
        }

        var testOnStart = tests.First();

        StartTestByStage(testOnStart.Value, onFinishTest);
        TestView.Instance.ShowTestView(true);
        testGuiView.ShowTargetTest(testOnStart.Key, tests.Values.ToList());
        TestView.Instance.SetStateUI(true, testOnStart.Value, BlockedTest(testOnStart.Value._id) && !FailedTest(testOnStart.Value._id));
    }

    /// <summary>
    /// Keeps any existing event details instead of creating new ones as StartTest does. A failed
    /// answer blocks the test only when it has at most one image. Every result, of any status,
    /// reaches the quest and onFinishTest, with true only for Passed.
    /// </summary>
    public void StartTestByStage(TestData testData, System.Action<bool> onFinishTest)
    {
        if (testEventDetails == null)
            testEventDetails = new TestEventDetails(testData._id);

        testGuiView.HideAllTargetMark();
        FinishAndResetCurrentTest();

        SetCurrentTest(BaseTest.CreateAndStart(testData, result =>
        {
            switch (result.status)
            {
                case TestResult.Status.Passed:
                    testEventDetails.Complete();
                    CompleteTest(testData, result.status);
                    break;

                case TestResult.Status.Failed:
                    testEventDetails.AddOccasion(TestEvent.WrongAnswer);
                    AnswerOnTest(testData, result.status, testData.Images.Count <= 1);
                    break;
            }
            QuestController.Instance.CompleteTestQuest(testData, result.status, out var isCompleted);
            onFinishTest?.Invoke(result.status == TestResult.Status.Passed);
        }, this));
    }

    /// <summary>
    /// Ignored while the test is busy or within 350 ms of the last browse. ShutUpNpc also stops
    /// every coroutine on this component, including pending starts and delayed speech.
    /// </summary>
    public void NextTestOnClick()
    {
        if (!TestReadyToInteract || CoolDownButtonClick)
            return;

        AudioManager.ClickSound();

        clickBrowseButtons = true;
        ShutUpNpc();
        SilentStopDelayTest();
        NextTest();
    }

    /// <summary>
    /// Logs a flip of the current test only when the user browsed, not after an answer. Forced
    /// calls rebuild the list through its getter, and other calls reuse the cache. In theme mode a
    /// forced rebuild also drops tests that aren't available before the next test is picked, but
    /// the strip still gets the unfiltered list.
    /// </summary>
    protected virtual void NextTest(bool forceRebuildTestView = false)
    {
        TestData nextTest;

        if (!forceRebuildTestView)
            testEventDetails?.FlippedTest(BlockedTest(ActiveTest.TestData._id));

        Dictionary<string, TestData> testDatas;

        if (VersionController.Instance.testsByStage)
        {
            testDatas = forceRebuildTestView ? CurrentTestsForUserByStage : actualCurrentTestsForUserByStage;
            NextTestForCurrentTestDictionary(testDatas, out nextTest, forceRebuildTestView);
        }
        else
        {
            if (string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme))
            {
                testDatas = forceRebuildTestView ? CurrentTestsForUser : actualCurrentTestsForUser;
                NextTestForCurrentTestDictionary(testDatas, out nextTest, forceRebuildTestView);
            }
            else
            {
                testDatas = forceRebuildTestView ? CurrentTestsForUserByTag(ThemeViewController.Instance.CurrentTheme) : actualCurrentTestsForUserByTag;
                NextTestForCurrentTestDictionary(forceRebuildTestView ?
                        testDatas
                            .Where(test => TestsRepository.Instance.AvailableTests.ContainsKey(test.Key))
                            .ToDictionary(key => key.Key,
                                value => value.Value) : testDatas, out nextTest, forceRebuildTestView);
            }
        }

        if (testDatas.Count < 1)
            return;

        var testList = testDatas.Values.ToList();

        StartCoroutine(StartTest(nextTest, () =>
        {
            TestView.Instance.AnimationOnStart(nextTest);
            testGuiView.ShowTargetTest(nextTest._id, testList, forceRebuildTestView);
            TestView.Instance.SetStateUI(true, nextTest, BlockedTest(nextTest._id) && !FailedTest(nextTest._id));

            CooldownButtonClick();
            ShowPurchaseWindow(nextTest, false);
        }));
    }

    /// <summary>
    /// Finds the active test's position in the strip, and takes the element after it as the
    /// candidate or null at the end. On a forced call, the list is first narrowed to playable,
    /// available tests. If none remain, the candidate is used, or the active test when the
    /// candidate has no id. If the candidate is missing, blocked but not failed, or unavailable,
    /// the choice falls back to a position in the list.
    /// </summary>
    protected virtual void NextTestForCurrentTestDictionary(Dictionary<string, TestData> testDatas, out TestData nextTest, bool forceRebuildTestView = false)
    {
        List<TestData> testList = testDatas.Values.ToList();

        var indexActiveTestInView = TestGuiView.IndexTestGuiById(ActiveTest.TestData._id);
        var nextTestInView = indexActiveTestInView + 1 >= TestGuiView.TestElements.Count ? null : TestGuiView.TestElements[indexActiveTestInView + 1].TestData;

        if (forceRebuildTestView)
        {
            testList = testList.Where(test => (!BlockedTest(test._id) || FailedTest(test._id)) &&
            TestsRepository.Instance.AvailableTests.ContainsKey(test._id)).ToList();
            if (testList.Count < 1)
            {
                nextTest = nextTestInView == null || string.IsNullOrEmpty(nextTestInView._id) ? TestGuiView.TestElements[indexActiveTestInView].TestData : nextTestInView;
                return;
            }
        }

        if (indexActiveTestInView == TestGuiView.TestElements.Count - 1 ||
            nextTestInView == null || 
            ((BlockedTest(nextTestInView._id) && !FailedTest(nextTestInView._id)) || 
            !TestsRepository.Instance.AvailableTests.ContainsKey(nextTestInView._id)))
        {
            int indexTheme = 0;

            if (indexActiveTestInView - 1 >= 0)
            {
                // Example of the fallback, non-forced: the active test is at strip index 2 and
                // that test sits at list position 4, so indexTheme is 5. In a five-item list, 5 is
                // past the end, so the choice wraps to the first test. A forced call looks one
                // strip element earlier.
                var chooseViewCount = forceRebuildTestView ? indexActiveTestInView - 1 : indexActiveTestInView;
                indexTheme = testList.FindIndex(test => test._id == TestGuiView.TestElements[chooseViewCount].TestData._id) + 1;
            }
            else
            {
                // At the start of the strip, the candidate's list position is used, one less on a
                // forced call, or 0 when there is no candidate. A FindIndex miss yields -1, or 0
                // after the +1 above, and both end at the first test.
                indexTheme = nextTestInView == null || string.IsNullOrEmpty(nextTestInView._id) ?
                0 :
                    forceRebuildTestView ? testList.FindIndex(test => test._id == nextTestInView._id) - 1 : testList.FindIndex(test => test._id == nextTestInView._id);
            }

            nextTest = indexTheme > testList.Count - 1 || indexTheme < 0  ? testList[0] : testList[indexTheme];
        }
        else
            nextTest = nextTestInView;
    }

    /// <summary>
    /// Always browses the cached list without rebuilding it, so it moves through the order last
    /// shown even if availability has changed.
    /// </summary>
    public virtual void PreviousTest()
    {
        if (!TestReadyToInteract || CoolDownButtonClick)
            return;

        SilentStopDelayTest();

        clickBrowseButtons = true;
        AudioManager.ClickSound();
        testEventDetails?.FlippedTest(BlockedTest(ActiveTest.TestData._id));
        KeyValuePair<string, TestData> prevTest = new KeyValuePair<string, TestData>();
        Dictionary<string, TestData> testDatas;

        if (VersionController.Instance.testsByStage)
        {
            testDatas = actualCurrentTestsForUserByStage;
            PreviousTestForCurrentTestDictionary(testDatas, out prevTest);
        }
        else
        {
            if (string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme))
            {
                testDatas = actualCurrentTestsForUser;
                PreviousTestForCurrentTestDictionary(testDatas, out prevTest);
            }
            else
            {
                testDatas = actualCurrentTestsForUserByTag;
                PreviousTestForCurrentTestDictionary(testDatas, out prevTest);
            }
        }

        List<TestData> testList = testDatas.Values.ToList();

        ShutUpNpc();

        StartCoroutine(StartTest(prevTest.Value, () =>
        {
            TestView.Instance.AnimationOnStart(prevTest.Value);
            testGuiView.ShowTargetTest(prevTest.Key, testList);
            TestView.Instance.SetStateUI(true, prevTest.Value, BlockedTest(prevTest.Value._id) && !FailedTest(prevTest.Value._id));

            CooldownButtonClick();
            ShowPurchaseWindow(prevTest.Value, false);
        }));
    }

    /// <summary>
    /// Picks the entry before the active test and wraps to the last one. For example, with four
    /// tests and the active one at 0, the index becomes -1 and then 3. The loop returns on its
    /// first pass, so it never goes further back. Only an empty list, where -1 stays -1, yields an
    /// empty key with a null test.
    /// </summary>
    private void PreviousTestForCurrentTestDictionary(Dictionary<string, TestData> testDatas, out KeyValuePair<string, TestData> prevTest)
    {
        List<TestData> testList = testDatas.Values.ToList();

        var indexPrevTest = testList.FindIndex(test => test._id == ActiveTest.TestData._id) - 1;

        if (indexPrevTest < 0)
            indexPrevTest = testList.Count - 1;

        for (int i = indexPrevTest; i >= 0; i--)
        {
            prevTest = new KeyValuePair<string, TestData>(testList[i]._id, testList[i]);
            return;
        }

        prevTest = new KeyValuePair<string, TestData>("", null);
        return;
    }

    /// <summary>
    /// The reward is computed before AnswerOnTest updates the attempt entry. The logged energy
    /// total is projected as the current energy plus the reward. The strip element for the test has
    /// to exist for the energy animation at the end.
    /// </summary>
    protected void CompleteTest(TestData testData, TestResult.Status result)
    {
        var energyReward = CalculateEnergyRewards(testData);

        if (energyReward > 0)
            Rewards.Instance.EnergyRewardShow(energyReward, EnergyRewardType.OtherSources);

        EventProcessor.Instance.AddEvent(UserEventType.EventType.ReceiveEnergy, ManagerEnergy.Test.ToString(), new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.CompleteTest, testData._id, 
            energyReward, SaveController.Instance.Energy + energyReward));

        AnswerOnTest(testData, result, true);

        TestGuiView.GuiByTestData(testData._id).EnergyGoToMainEnergyBar();
    }

    /// <summary>
    /// The cooldown level comes from the saved answer count, plus one for a failure and less one
    /// for the call. For example, saved quantity 3 and a failure give 4, so ForgottenTestTime(3).
    /// With no saved record it is 0. When the device clock isn't trusted, no cooldown is added and
    /// the unblock time is the server time itself.
    /// </summary>
    protected virtual void AnswerOnTest(TestData testData, TestResult.Status result, bool blockingTest)
    {
        var getServerTime = SaveController.Instance.GetCurrentServerTimeForTest(testData._id, result);
        int questionQuantity = 0;

        var testCompletion = SaveController.Instance.GetGameDataFromSave.GetTestCompletionData(testData._id);
       
        if (testCompletion != null)
            questionQuantity = testCompletion.quantity + (result == TestResult.Status.Failed ? 1 : 0);

        var timeSpan = ForgottenTestTime((questionQuantity > 0 ? questionQuantity - 1 : questionQuantity), false);

        //test in save if time setted to control we will unblocking this one
        var dateTimeEndBlock = !TimeChecker.CurrentTimeCorrect ? getServerTime : getServerTime.Add(timeSpan);
        AddTestToUsedTestList(testData, blockingTest, dateTimeEndBlock);

        testEventDetails.FinishTest();
        // Written to the save after the cooldown is computed from the earlier saved quantity. The
        // time is stored in DateTimeFormat so that CheckForgottenTests and CheckUnBlockTest can
        // parse it.
        SaveController.Instance.GetGameDataFromSave.UserAnsweredOnTest(testData._id, result, getServerTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
    }

    public void SetFromLessonCallback(System.Action<TestResult> callback)
    {
        this.fromLessonCallback = callback;
    }

    public void FromLessonCallbackExecute(TestResult result)
    {
        this.fromLessonCallback?.Invoke(result);
    }

    /// <summary>
    /// Returns whole minutes, since the TimeSpan arguments are days, hours, minutes, seconds and
    /// milliseconds. -5000 maps to 0, and anything above 9 is capped, so 12 becomes 9. A positive
    /// minutesCoolDown overrides the sequence. Give-up cooldowns use the absolute quantity with the
    /// TestsGiveUp sequence.
    /// </summary>
    public System.TimeSpan ForgottenTestTime(int quantity, bool giveUp, bool minimizeCoolDown = false, int minutesCoolDown = -1)
    {
        if (quantity == -5000)
            quantity = 0;

        if (quantity > 9)
            quantity = 9;

        if (!giveUp)
            return new System.TimeSpan(0, 0, minutesCoolDown > 0 ? minutesCoolDown : SaveController.AnkiMemberOfSequence(quantity, SaveController.AnkiForgottenType.Tests), 0,
                        0);
        else
            return new System.TimeSpan(0, 0, minutesCoolDown > 0 ? minutesCoolDown : SaveController.AnkiMemberOfSequence(System.Math.Abs(quantity), SaveController.AnkiForgottenType.TestsGiveUp), 0,
                         0);
    }

    public void CheckForgottenTests()
    {
        // With an untrusted clock, every saved blocked record that isn't minimized is re-blocked
        // until the last server time, keeping its saved attempts, and the test buttons are not
        // refreshed.
        if (!TimeChecker.CurrentTimeCorrect) //test in save if time setted to control we will unblocking this one
        {
            foreach (var test in SaveController.Instance.GetGameDataFromSave.testCompleations.Where(test => !test.minimizeCoolDown && test.blockedTest))
                CheckUsedTestListFromSave(TestsRepository.Instance.AllTestsUnFiltered.Find(tst => tst._id == test.itemId),
                    TimeChecker.LastTimeFromServerWithTicks, test.attempts);

            return;
        }
        //if we go here time is correct or forced to load
        foreach (var test in SaveController.Instance.GetGameDataFromSave.testCompleations)
        {
            var indexOfTestDataInInstall = TestsRepository.Instance.AllTestsUnFiltered.FindIndex(tst => tst._id == test.itemId);//test controller have all tests

            if (indexOfTestDataInInstall >= 0)
            {
                // Saved records whose test isn't installed are skipped. A negative saved quantity
                // selects the give-up cooldown.
                var testTimeBlockedInSave = System.DateTime.ParseExact(test.answeringDateTime, DateTimeFormat, CultureInfo.InvariantCulture);
                var endBlockTime = ForgottenTestTime(test.quantity > 0 ? test.quantity - 1 : test.quantity, test.quantity < 0, test.minimizeCoolDown);

                // A saved time earlier than customDateTimeForControl is replaced by the last
                // server time, and the full cooldown starts again from there.
                if (testTimeBlockedInSave < TimeChecker.customDateTimeForControl)
                {
                    // if test date saved in save was setted in wrong time set last time from server as time when test was blocked
                    test.answeringDateTime = TimeChecker.LastTimeFromServerWithTicks.ToString(DateTimeFormat, CultureInfo.InvariantCulture); ;
                    test.blockedTest = true;
                    CheckUsedTestListFromSave(TestsRepository.Instance.AllTestsUnFiltered[indexOfTestDataInInstall],
                        TimeChecker.LastTimeFromServerWithTicks.Add(endBlockTime), test.attempts);
                }
                else
                {
                    // Otherwise the test stays blocked for the cooldown still left. For example, a
                    // 60-minute cooldown with 20 minutes elapsed blocks it for 40 more minutes
                    // from the last server time. Once the full cooldown has passed, the test is
                    // unblocked.
                    var timeBlockedSaveToLastServerTime = TimeChecker.LastTimeFromServerWithTicks.Subtract(testTimeBlockedInSave);

                    if (timeBlockedSaveToLastServerTime < endBlockTime)
                    {
                        test.blockedTest = true;
                        CheckUsedTestListFromSave(TestsRepository.Instance.AllTestsUnFiltered[indexOfTestDataInInstall],
                            TimeChecker.LastTimeFromServerWithTicks.Add(endBlockTime - timeBlockedSaveToLastServerTime), test.attempts);
                    }
                    else
                        UnBlockTest(test.itemId);
                }
            }
        }

        ContentController.Instance.TestsButtonsControl();
    }

    /// <summary>
    /// Does nothing when the test is neither blocked in memory nor blocked in its save record.
    /// Otherwise it clears the save flag and drops the memory entry. The notification is raised
    /// only while the tests view is hidden, and its second argument is true only when no fact,
    /// pause or map is showing.
    /// </summary>
    public void UnBlockTest(string id)
    {
        var indexTestInSave = SaveController.Instance.GetGameDataFromSave.testCompleations.FindIndex(test => test.itemId == id);

        if (!BlockedTest(id) && (indexTestInSave < 0 || !SaveController.Instance.GetGameDataFromSave.testCompleations[indexTestInSave].blockedTest))
            return;

        SaveController.Instance.GetGameDataFromSave.testCompleations[indexTestInSave].blockedTest = false;

        RemoveTestFromBlockedList(id);

        if(!TestView.Instance.TestsIsShowed)
            ContentController.Instance.TestNotification(true, !FactGUI.Instance.FactShowed && !PauseController.instance.isPaused && !TestMapController.Instance.MapShowed);
    }

    /// <summary>
    /// Reports whether the cooldown has run out, allowing one minute of slack. For example, a
    /// 30-minute cooldown with 29.5 minutes elapsed gives 30.5 &gt;= 30, so true. It is false with
    /// no save record or an untrusted clock. A saved time earlier than the control date is
    /// rewritten to the last server time and also gives false.
    /// </summary>
    public bool CheckUnBlockTest(string id)
    {
        var indexTestInSave = SaveController.Instance.GetGameDataFromSave.testCompleations.FindIndex(test => test.itemId == id);

        if (indexTestInSave < 0)
            return false;

        var answerTest = SaveController.Instance.GetGameDataFromSave.testCompleations[indexTestInSave];

        var testTimeBlockedInSave = System.DateTime.ParseExact(
            answerTest.answeringDateTime, DateTimeFormat, CultureInfo.InvariantCulture);
        var endBlockTime = ForgottenTestTime(answerTest.quantity > 0 ? answerTest.quantity - 1 : answerTest.quantity, answerTest.quantity < 0, answerTest.minimizeCoolDown);

        if (!TimeChecker.CurrentTimeCorrect)
            return false;

        if (testTimeBlockedInSave < TimeChecker.customDateTimeForControl)
        {
            // if test date saved in save was setted in wrong time set last time from server as time when test was blocked
            answerTest.answeringDateTime = TimeChecker.LastTimeFromServerWithTicks.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            return false;
        }

        var timeBlockedSaveToLastServerTime = TimeChecker.LastTimeFromServerWithTicks.Subtract(testTimeBlockedInSave);

        return (timeBlockedSaveToLastServerTime.Add(TimeChecker.oneMinute)) >= endBlockTime;
    }

    /// <summary>
    /// Stopping all coroutines here also ends pending starts, restarts, idle waits and delayed
    /// speech on this component.
    /// </summary>
    public virtual void ShutUpNpc()
    {
        StopAllCoroutines();
        QuestController.GetNPC("IRA_TEST_SPEAKER").ShutUp();
        SpeechCashe.speechCashe.Stop();
    }

    /// <summary>
    /// Unpurchased tests can't replay their question unless their dlc is "TestRequest".
    /// CancelInvoke drops a pending replay, so rapid taps schedule a single SayQuestTest 0.25 s
    /// after the last one.
    /// </summary>
    public void SayQuestForCurrentTest()
    {
        if (QuestController.SomeOneNPCTalking() || !TestReadyToInteract ||
            (TestNotPurchased(ActiveTest.TestData) && ActiveTest.TestData.dlc != "TestRequest"))
        {
            return;
        }

        AudioManager.ClickSound();

        ShutUpNpc();
        SpeechCashe.speechCashe.Stop();
        CancelInvoke();
        Invoke(nameof(SayQuestTest), 0.25f);
    }

    private void SayQuestTest()
    {
        ActiveTest.SayQuest();
    }

    protected void StopIdleCoroutine()
    {
        if (idleCoroutine != null)
        {
            StopCoroutine(idleCoroutine);
            idleCoroutine = null;
        }
    }

    /// <summary>
    /// Delays shorter than 0.75 s trigger the test's idle at once; the default of 0.75 s goes
    /// through the coroutine. Any earlier pending idle is stopped first, so only the latest request
    /// fires.
    /// </summary>
    public virtual void OnIdle(float delay = 0.75f)
    {
        if (!TestReadyToInteract)
            return;

        StopIdleCoroutine();

        if (delay < DELAY_BETWEEN_TESTS)
        {
            ActiveTest.OnIdle();
            return;
        }
        idleCoroutine = StartCoroutine(DelayedIdle(delay));
    }

    /// <summary>
    /// ActiveTest is read again after the wait, because the test may have been reset while waiting.
    /// </summary>
    protected IEnumerator DelayedIdle(float delay)
    {
        yield return new CustomWaitForSecondsRealtime(delay);
        ActiveTest?.OnIdle();
    }


    /// <summary>
    /// The handle is kept so that CancelDelayedTestRun can stop the speech before it plays.
    /// </summary>
    public void IRAPlaySpeechAfterDelay(string id, System.Action<bool> afterSay, System.Action<SpeechCashe.SpeechCacheObject> beforeSay = null)
    {
        playDelaySpeechIRACoroutine = StartCoroutine(IRAPlaySpeechAfterDelayIE(id, afterSay, beforeSay));
    }
    /// <summary>
    /// Waits 0.75 s unless the user has just browsed, and gives up while a fact is showing. If the
    /// speaker is still talking, it hands over to WaitEndSayingAndDelay, which waits for the
    /// talking to end and then shows a 2.5 s bar before speaking.
    /// </summary>
    protected virtual IEnumerator IRAPlaySpeechAfterDelayIE(string id, System.Action<bool> afterSay, System.Action<SpeechCashe.SpeechCacheObject> beforeSay)
    {
        if (!clickBrowseButtons)
            yield return new CustomWaitForSecondsRealtime(DELAY_BETWEEN_TESTS);

        playDelaySpeechIRACoroutine = null;

        if (FactGUI.Instance.FactShowed)
            yield break;

        if (QuestController.GetNPC("IRA_TEST_SPEAKER").IsTalkingNow)
        {
            clickBrowseButtons = false;

            WaitEndSayingAndDelay(() =>
            {
                IRAPlaySpeech(id, afterSay, beforeSay);
            });
            yield break;
        }

        IRAPlaySpeech(id, afterSay, beforeSay);
    }

    /// <summary>
    /// Other NPCs and cached speech are silenced first, so the speaker's line doesn't overlap them.
    /// </summary>
    public void IRAPlaySpeech(string id, System.Action<bool> afterSay = null, System.Action<SpeechCashe.SpeechCacheObject> beforeSay = null)
    {
        QuestController.ShutEveryoneExceptOne("IRA_TEST_SPEAKER");
        
        SpeechCashe.speechCashe.Stop();

        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(id, afterSay, beforeSay);
    }

    public void ClickSound()
    {
        AudioManager.ClickSound();
    }

    /// <summary>
    /// Only one deferred action is held; a second WaitEndSayingAndDelay replaces both the action
    /// and the coroutine handle.
    /// </summary>
    private System.Action actionAfterDelaySaying;
    private const float SAY_QUEST_DELAY = 2.5f;

    public void WaitEndSayingAndDelay(System.Action afterDelay)
    {
        this.actionAfterDelaySaying = afterDelay;
        startDelayTestCoroutine =  StartCoroutine(StartDelayTest());
    }

    /// <summary>
    /// Cancels the wait and hides the bar without running the deferred action. StopDelayTest runs
    /// that action at once instead.
    /// </summary>
    public void SilentStopDelayTest()
    {
        if (startDelayTestCoroutine != null)
        {
            StopCoroutine(startDelayTestCoroutine);
            startDelayTestCoroutine = null;
        }
        TestView.Instance.HideSayQuestDelayBar();
    }

    public void StopDelayTest()
    {
        SilentStopDelayTest();
        ExecuteActionAfterDelaySaying();
    }

    /// <summary>
    /// Checks every 0.3 s whether anyone is talking. Being a do-while, it waits at least 0.3 s even
    /// when nobody is, then shows the 2.5 s bar before running the action.
    /// </summary>
    IEnumerator StartDelayTest()
    {
        do
        {
            yield return new CustomWaitForSecondsRealtime(0.3f);
        }
        while (QuestController.SomeOneNPCTalking());

        TestView.Instance.ShowSayQuestDelayBar(SAY_QUEST_DELAY);
        yield return new CustomWaitForSecondsRealtime(SAY_QUEST_DELAY);

        ExecuteActionAfterDelaySaying();

        startDelayTestCoroutine = null;
    }

    /// <summary>
    /// Clears the action after running it, so it runs at most once whether the wait ends or
    /// StopDelayTest is called.
    /// </summary>
    private void ExecuteActionAfterDelaySaying()
    {
        actionAfterDelaySaying?.Invoke();
        actionAfterDelaySaying = null;
    }

    protected virtual void DisableTestView()
    {
        // An empty data list clears the strip before the view is turned off.
        testGuiView.DataElements = new List<object>();
        TestView.Instance.DisableTestView();
    }

    public void ShowPurchasingGui(PurchaseData data)
    {
        TestView.Instance.DisableAllTestButtons();
        TestView.Instance.ShowPurchasingBlockWindow(true, data);
        TestView.Instance.DisableUIWhenTestUnPurchased();
    }

    /// <summary>
    /// Guarded entry point: it stops speech, cancels delayed starts and then checks.
    /// UnConditionalCheckAnswers skips the guard and returns the test's own result.
    /// </summary>
    public void CheckAnswers()
    {
        if (!TestReadyToInteract)
            return;

        ShutUpNpc();
        CancelDelayedTestRun();
        UnConditionalCheckAnswers();
    }

    public void CancelDelayedTestRun()
    {
        startDelayTestCoroutine = CoroutineExtension.CancelAndResetLink(startDelayTestCoroutine, this);
        playDelaySpeechIRACoroutine = CoroutineExtension.CancelAndResetLink(playDelaySpeechIRACoroutine, this);
        TestView.Instance.SetInteractablePlayQuest(this);
    }

    public bool UnConditionalCheckAnswers()
    {
        AudioManager.ClickSound();
        return ActiveTest.CheckAnswers();
    }

    /// <summary>
    /// The choice is applied to the test even when the readiness guard in CheckAnswers then skips
    /// the check.
    /// </summary>
    public void OnClickAnswerTrue()
    {
        ActiveTest.ChooseAnswerEqualTrue();
        CheckAnswers();
    }

    public void OnClickAnswerFalse()
    {
        ActiveTest.ChooseAnswerEqualFalse();
        CheckAnswers();
    }

    public bool CoolDownButtonClick { get; private set; }

    /// <summary>
    /// The flag stays true for 350 ms and can't be cancelled. With overlapping calls at 0 ms and
    /// 200 ms, the first call clears the flag at 350 ms, although the second would run until 550
    /// ms.
    /// </summary>
    protected async void CooldownButtonClick()
    {
        CoolDownButtonClick = true;
        await UniTask.Delay(COOLDOWN_CLICK_DELAY, cancellationToken: CancellationToken.None);
        CoolDownButtonClick = false;
    }

    public void BuyProduct()
    {
        AudioManager.ClickSound();
        CardsAppPurchaseController.Instance.BuyProduct();
    }

    /// <summary>
    /// Only refreshes unpurchased entries in the strip while the tests view is showing.
    /// </summary>
    public void UpdateTestsGuiAfterLoadingTest(string id)
    {
        if (TestView.Instance.TestsIsShowed)
        {
            testGuiView.UpdateUnPurchasedTests(id);
        }
    }

    /// <summary>
    /// Records a flip for the running test and does nothing when there is no instance, no event
    /// details or no active test.
    /// </summary>
    public static void LogCurrentTest()
    {
        if (Instance==null || Instance.testEventDetails == null || Instance.ActiveTest == null)
            return;
        Instance.testEventDetails.FlippedTest(Instance.BlockedTest(Instance.ActiveTest.TestData._id));
    }
    public void OnClickForcedCompletedSpeechTest()
    {
        CompleteForcedSpeechTest();
    }
    /// <summary>
    /// Feeds the next right answer into the microphone as if it had been recognized.
    /// </summary>
    private void CompleteForcedSpeechTest()
    {
        var answerOnTest = GetAnswerForSpeechTest();
        
        speechToTextMicrophone.InsertForcedText(answerOnTest);

    }

    /// <summary>
    /// Only SpeechTest and SequenceSpeechTest supply an answer; every other test type gets an empty
    /// one.
    /// </summary>
    private string GetAnswerForSpeechTest()
    {
       var answerOnTest =
            ActiveTest is SpeechTest ? (ActiveTest as SpeechTest).GetNextRightAnswer() :
            ActiveTest is SequenceSpeechTest ? (ActiveTest as SequenceSpeechTest).GetNextRightAnswer()
           : "" ;
        return answerOnTest;
    }
    public void RequestPermissionMicro(System.Action<bool> response, System.Action<bool> alreadyPermission)
    {
        StartCoroutine(speechToTextMicrophone.RequestPermissionMicro(response, alreadyPermission));
    }

    /// <summary>
    /// The view's STT state is switched before recognition starts or stops, with the same callbacks
    /// passed through.
    /// </summary>
    public void StartRecognizeSpeech(System.Action<string> voiceRecognized, System.Action<string> onError)
    {
        TestView.Instance.StartSTT(true);
        speechToTextMicrophone.StartRecognizeSpeech(voiceRecognized, onError);
    }

    public void StopRecognizeSpeech(System.Action<string> voiceRecognized, System.Action<string> onError)
    {
        TestView.Instance.StartSTT(false);
        speechToTextMicrophone.StopRecognizeSpeech(voiceRecognized, onError);
    }

    public void Resume()
    {
        IsPaused = false;
        speechToTextMicrophone.Resume();
    }

    public void Pause()
    {
        IsPaused = true;
        speechToTextMicrophone.Pause();
    }
}
