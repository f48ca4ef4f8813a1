/*
 * Runs one stage-driven test flow. The current quest stage's first tag picks a test, which is then
 * shown. After each answer the controller either restarts a failed test or advances, and it turns
 * the GUI page when the active test is the page's last element. Quest progress is recorded on
 * every answer. Purchase windows never appear.
 */
using SimpleFileBrowser;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ObolochkaTestController : TestController
{
    public static new ObolochkaTestController Instance => TestController.Instance as ObolochkaTestController;

    /// <summary>
    /// The first instance claims the static slot. A later instance destroys itself unless
    /// PreloaderContent.outOfAccount is true; in that case it replaces the registered instance, and
    /// the earlier object is left alive.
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
            return;
        }
        else
        {
            TestController.Instance = this;
        }
    }

    public override void TestByAvailableTestsByStage(System.Action<bool> onFinishTest = null)
    {
        // The repository is shuffled before the query runs, and the test started is whichever
        // entry the query returns first.
        TestsRepository.Instance.RandomizeSortAllTestDictionary();
        var availableTests = CurrentTestsForUserByTagAndStage(GameStagesControllersContainer.Instance.CurrentGameStages[QuestController.Instance.Stage].tags.First());

        // When no test matches the stage tag, the view is disabled and nothing starts.
        if (availableTests.Count < 1)
        {
            DisableTestView();
            return;
        }

        var testPair = availableTests.First();
        StartTestByStage(testPair.Value, onFinishTest);

        QuestController.ShutUpEveryoneNPC();
        TestView.Instance.ShowTestView(true);
        testGuiView.ShowTargetTest(testPair.Key, availableTests.Values.ToList(), false);

        // The blocked flag is true only for a test that is blocked and has not been failed.
        TestView.Instance.SetStateUI(true, testPair.Value, BlockedTest(testPair.Value._id) && !FailedTest(testPair.Value._id));
    }

    protected override IEnumerator SumUpCurrentTestAndGoToNextTest(TestData testData, TestResult res)
    {
        // Answer feedback runs only for a test that is unblocked or already failed. The quest
        // update below runs either way.
        if (!BlockedTest(ActiveTest.TestData._id) || FailedTest(ActiveTest.TestData._id))
            AfterAnswerOnTest(res, () => CompleteTest(testData, res.status), () => AnswerOnTest(testData, res.status, testData.Images.Count <= 1));
        QuestController.Instance.CompleteTestQuest(testData, res.status, out var _);

        // A failed test is replayed instead of advancing.
        if (FailedTest(ActiveTest.TestData._id))
        {
            RestartActiveTest();
        }
        else
        {
            NextTest(true);
        }

        yield break;
    }

    /// <summary>
    /// Only finishes the event details; no further answer handling happens here.
    /// </summary>
    protected override void AnswerOnTest(TestData testData, TestResult.Status result, bool blockingTest)
    {
        testEventDetails.FinishTest();
    }

    protected override void NextTestForCurrentTestDictionary(Dictionary<string, TestData> testDatas, out TestData nextTest, bool forceRebuildTestView = false)
    {
        // If the active test is the last element on the page (index + 1 >= count, e.g. index 4 of
        // 5 elements), the view pages forward and nextTest is null instead of the base choice.
        if (TestController.Instance.TestGuiView.IndexTestGuiById(TestController.Instance.ActiveTest.TestData._id) + 1 >= TestController.Instance.TestGuiView.TestElements.Count)
        {
            TestController.Instance.TestGuiView.NextPage();
            nextTest = null;
            return;
        }

        base.NextTestForCurrentTestDictionary(testDatas, out nextTest, forceRebuildTestView);
    }

    /// <summary>
    /// Empty, so no purchase window opens for this controller.
    /// </summary>
    public override void ShowPurchaseWindow(TestData testData, bool forcedShowed)
    {
    }
}
