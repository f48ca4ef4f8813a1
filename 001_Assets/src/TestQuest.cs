/*
 * Runs a quest that advances when the player wins tests, under one of six completion rules chosen
 * from the quest's condition list. Preparation first picks the rule and its main condition, then
 * sets the remaining count to the target minus the saved progress, and completes at once if
 * nothing is left. AnswerOnTest takes each test result, persists the new completed count, and
 * hands off to a rule-specific handler that decrements the count and either refreshes the collect
 * GUI or calls Complete. Random rules draw their target test ids once and persist them, so later
 * sessions reuse the same targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIExtensions;
using CollectGuiType = GUIController.CollectGuiType;
using CollectData = GUIRedactor.CollectData;


public class TestQuest : FailableQuest
{
    private const string TEST_COLLECT_ICON = "TestCollectIcon";

    /// <summary>
    /// Target test ids, each mapped to the rule it counts for; filled by SetRemainingQuantity and
    /// emptied one entry at a time by CompleteTestByData as targets are won.
    /// </summary>
    public readonly Dictionary<string, TestConditionComplete> testsIdForCompleteQuest = new Dictionary<string, TestConditionComplete>();
    /// <summary>
    /// Remaining wins per tag; in this class only the main condition's item gets a key, holding
    /// target minus saved count.
    /// </summary>
    protected readonly Dictionary<string, int> tagForCompleteQuest = new Dictionary<string, int>();
    /// <summary>
    /// Ids of tests already won, so AnswerOnTest ignores a repeated answer for the same test.
    /// </summary>
    protected readonly List<String> completeTests = new List<string>();
    /// <summary>
    /// All names except CompleteAnyOneTest are matched against each condition's type string in
    /// SetTestConditionComplete; CompleteAnyOneTest is only the fallback when nothing matches.
    /// </summary>
    public enum TestConditionComplete
    {
        CompleteAnyOneTest,
        CompleteTest,
        CompleteAnyTest,
        CompleteAnyRandomTest,
        CompleteTagRandomTest,
        CompleteTag
    }
    public bool HideAllTests { get; protected set; }
    public TestConditionComplete testConditionComplete { get; private set; }
    
    protected override void PreparePriorityQuest()
    {
        HideAllTests = true;
        StartRecordDetails();
        // Base preparation and the GUI update run only if saved progress has not already finished
        // the quest.
        PrepareTestQuest(() =>
        {
            base.PreparePriorityQuest();
            SetCollectGUI();
        });
    }
    
    protected override void PrepareQuest()
    {
        HideAllTests = true;
        StartRecordDetails();
        // As in PreparePriorityQuest, the callback is skipped when the quest completes during
        // PrepareTestQuest.
        PrepareTestQuest(() =>
        {
            base.PrepareQuest();
            AddOrUpdateCollectData();
        });
    }

    /// <summary>
    /// The three calls must run in this order: the rule and main condition must exist before the
    /// saved count is subtracted, and SetRemainQuantityFromSave creates the tag key that
    /// SetRemainingQuantity adds to. Example with CompleteAnyTest, quantity 5 and 2 saved:
    /// remaining goes 0, then -2, then 3.
    /// </summary>
    protected  void PrepareTestQuest(Action basePrepare)
    {
        SetTestConditionComplete();
        SetRemainQuantityFromSave();
        SetRemainingQuantity();
        if (RemainCollectQuantity == 0)
        {
            // Tag rules also need every tag counter at or below zero; an empty tag dictionary
            // counts as done. Completing here skips basePrepare entirely.
            if (tagForCompleteQuest.Count < 1 || tagForCompleteQuest.Values.All(value => value < 1))
            {
                Complete();
                return;
            }
        }

        basePrepare();
    }

    /// <summary>
    /// Energy reward is the quantity of the first ENERGY reward, or 0. When tests are on screen the
    /// completion window receives the GUI refresh and HideTestViewAction as callbacks; otherwise
    /// the NPC is quieted and both run directly.
    /// </summary>
    protected override void CompletePriorityQuest(object result)
    {
        var energyReward = Data.rewards.Any(item => item.item == ENERGY) ? Data.rewards.Find(item => item.item == ENERGY).quantity : 0;
        if (TestView.Instance.TestsIsShowed)
        {
            TestView.Instance.ShowQuestCompleteWindow(energyReward, SetCollectGUI, HideTestViewAction);
        }
        else
        {
            Npc.ShutUp();
            Npc.Rest();
            SetCollectGUI();
            HideTestViewAction();
        }
        // Once the NPC reacts, any delayed test is stopped silently and the NPC is quieted again.
        Npc.React(0, () =>
        {
            TestController.Instance.SilentStopDelayTest();
            Npc.ShutUp();
            Npc.Rest();
        });
    }

    protected override void CompleteQuest(object result)
    {
        SetCollectGUI();
        base.CompleteQuest();
    }

    /// <summary>
    /// Finishes the priority quest through the base class; reached either from the completion
    /// window callback or directly from CompletePriorityQuest.
    /// </summary>
    protected virtual void HideTestViewAction()
    {
        base.CompletePriorityQuest();
    }
    
    public void AddTestToCompleteList(string testId)
    {
        completeTests.Add(testId);
    }

    public void AnswerOnTest(TestData testData, TestResult.Status resultStatus)
    {
        // Repeated answers for an already won test change nothing, including on a later loss.
        if (completeTests.Contains(testData._id)) return;
        // Losses matter only under CompleteTest, which forwards them to FailTest; other rules
        // ignore them.
        if (resultStatus != TestResult.Status.WIN)
        {
            if (testConditionComplete == TestConditionComplete.CompleteTest)
                FailTest(testData);
            return;
        }
        AddTestToCompleteList(testData._id);
        
        
        // Completed count including this win, computed before any handler decrements the remaining
        // count; the target is 1 with no main condition. Example: target 5, remaining 3 gives 3.
        var questQuantity = (mainCollectCondition < 0 ? 1 : Data.conditions[mainCollectCondition].quantity) - RemainCollectQuantity + 1;
        var usesTargetTests = testConditionComplete == TestConditionComplete.CompleteTest ||
                              testConditionComplete == TestConditionComplete.CompleteAnyRandomTest ||
                              testConditionComplete == TestConditionComplete.CompleteTagRandomTest;
        // Rules with specific targets save progress only when this test is a target of the current
        // rule; the other rules save on every new win.
        if (!usesTargetTests || (testsIdForCompleteQuest.TryGetValue(testData._id, out var targetCondition) &&
                                 targetCondition == testConditionComplete))
        {
            SaveController.Instance.GetGameDataFromSave.SetQuantityItemForQuest(Id,questQuantity);
            SaveController.Instance.GetGameDataFromSave.SetQuantityItemForDailyQuest(Id, questQuantity);
            SettingsController.Instance.SaveObject();
        }
        
        if (testConditionComplete == TestConditionComplete.CompleteTest)
        {
            CompleteTest(testData);
            return;
        }

        if (testConditionComplete == TestConditionComplete.CompleteAnyOneTest)
        {
            CompleteAnyOneTest();
            return;
        }
            

        if (testConditionComplete == TestConditionComplete.CompleteAnyTest)
        {
            CompleteAnyTest();
            return;
        }

        if (testConditionComplete == TestConditionComplete.CompleteTag)
        {
            CompleteTestByTag(testData.Tags);
            return;
        }
        
        // Only CompleteAnyRandomTest and CompleteTagRandomTest reach this call.
        CompleteRandomTests(testData);
    }

    /// <summary>
    /// Remaining is 1 for this rule, so a single win completes the quest.
    /// </summary>
    protected void CompleteAnyOneTest()
    {
        RemainCollectQuantity--;
        Complete();
    }

    /// <summary>
    /// Wins on tests other than the configured target test are ignored.
    /// </summary>
    protected virtual void CompleteTest(TestData testData)
    {
        if (testsIdForCompleteQuest.All(cond => cond.Key != testData._id) ||
            testsIdForCompleteQuest[testData._id] != testConditionComplete) return;
        RemainCollectQuantity--;
        CompleteTestByData(testData);
    }

    /// <summary>
    /// Hook for losses under CompleteTest; does nothing in this class.
    /// </summary>
    protected virtual void FailTest(TestData testData){}
    
    /// <summary>
    /// Every newly won test counts; completes once remaining drops below 1, otherwise refreshes the
    /// collect GUI.
    /// </summary>
    private void CompleteAnyTest()
    {
        RemainCollectQuantity--;
        if (RemainCollectQuantity < 1)
        {
            Complete();
            return;
        }

        SetCollectGUI();
    }

    private void CompleteTestByTag(List<string> tags)
    {
        // Each entry in the test's tag list whose counter is still positive decrements that
        // counter and the remaining count once.
        foreach (var tag in tags.Where(tag => tagForCompleteQuest.ContainsKey(tag) && tagForCompleteQuest[tag] > 0))
        {
            tagForCompleteQuest[tag]--;
            RemainCollectQuantity--;
        }
        if (RemainCollectQuantity >= 1)
            SetCollectGUI();
        
        // Completion is decided by the tag counters, not by the remaining count.
        if (!tagForCompleteQuest.Values.Any(num => num > 0))
            Complete();
    }
    
    /// <summary>
    /// Same check as CompleteTest but for the random rules: only wins on drawn targets of the
    /// current rule count.
    /// </summary>
    private void CompleteRandomTests(TestData testData)
    {
        if (testsIdForCompleteQuest.Keys.All(cond => cond != testData._id) ||
            testsIdForCompleteQuest[testData._id] != testConditionComplete) return;
        RemainCollectQuantity--;
        CompleteTestByData(testData);
    }

    /// <summary>
    /// Removes the won target and completes when the map is empty or holds no more targets of the
    /// current rule; otherwise refreshes the GUI.
    /// </summary>
    private void CompleteTestByData(TestData testData)
    {
        testsIdForCompleteQuest.Remove(testData._id);
        if (testsIdForCompleteQuest.Count < 1 || testConditionComplete == TestConditionComplete.CompleteAnyTest
                                              || !testsIdForCompleteQuest.ContainsValue(testConditionComplete))
        {
            Complete();
            return;
        }
        SetCollectGUI();
    }

    /// <summary>
    /// Adds the target to RemainCollectQuantity, which already holds minus the saved count, and
    /// rebuilds the target map for the rules that use one.
    /// </summary>
    protected override void SetRemainingQuantity()
    {
        testsIdForCompleteQuest.Clear();
        switch (testConditionComplete)
        {
            case TestConditionComplete.CompleteTest:
                // The condition's item is the single target test id, and the target is 1 whatever
                // the condition's quantity.
                testsIdForCompleteQuest.Add(Data.conditions[mainCollectCondition].item, TestConditionComplete.CompleteTest);
                RemainCollectQuantity++;
                break;
            case TestConditionComplete.CompleteAnyTest:
                RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                break;
            case TestConditionComplete.CompleteAnyRandomTest:
                RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                var testsDataList = SaveController.Instance.GetGameDataFromSave.GetProgressData(Id);
                // Saved draws are reused and the method returns, so targets stay the same across
                // sessions.
                if (testsDataList != null)
                {
                    testsDataList.ForEach(test =>
                    {
                        testsIdForCompleteQuest.Add(test.itemId, TestConditionComplete.CompleteAnyRandomTest);
                    });
                    return;
                }
                var randomTests = VersionController.Instance.testsByStage ?
                    TestController.Instance.CurrentTestsForUserByStage : 
                    TestController.Instance.CurrentTestsForUser;
                // Draws as many distinct ids as remain; each pick excludes ids already in the map,
                // is persisted with quantity 0, and is removed from the pool.
                for (var i = 0; i < RemainCollectQuantity; i++)
                {
                    var testId = (VersionController.Instance.testsByStage 
                        ? TestController.Instance.CurrentTestsForUserByStage 
                        : TestController.Instance.CurrentTestsForUser).Keys
                        .Where(candidateId => !testsIdForCompleteQuest.ContainsKey(candidateId)).ToArray().GetRandomElement();
                    testsIdForCompleteQuest.Add(testId, TestConditionComplete.CompleteAnyRandomTest);
                    SaveController.Instance.GetGameDataFromSave.AddOrUpdateProgressData(Id, new ThingData(testId, 0));
                    randomTests.Remove(testId);
                }
                break;
            case TestConditionComplete.CompleteTag:
                // The key exists because SetRemainQuantityFromSave added it; the counter becomes
                // quantity minus saved count, e.g. 4 minus 1 gives 3.
                tagForCompleteQuest[Data.conditions[mainCollectCondition].item] +=
                    Data.conditions[mainCollectCondition].quantity;
                RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                break;
            case TestConditionComplete.CompleteTagRandomTest:
                RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                // Same reuse-or-draw flow as CompleteAnyRandomTest, but the pool is limited to
                // tests carrying the condition's item as a tag.
                var testsWithTag = SaveController.Instance.GetGameDataFromSave.GetProgressData(Id);
                if (testsWithTag != null)
                {
                    testsWithTag.ForEach(test =>
                    {
                        testsIdForCompleteQuest.Add(test.itemId, TestConditionComplete.CompleteTagRandomTest);
                    });
                    return;
                }
                var randomTestsWithTag = VersionController.Instance.testsByStage
                    ? TestController.Instance.CurrentTestsForUserByTagAndStage(Data.conditions[mainCollectCondition].item)
                    : TestController.Instance.CurrentTestsForUserByTag(Data.conditions[mainCollectCondition].item);
                for (var i = 0; i < RemainCollectQuantity; i++)
                {
                    var testId = randomTestsWithTag.Keys
                        .Where(candidateId => !testsIdForCompleteQuest.ContainsKey(candidateId)).ToArray().GetRandomElement();
                    testsIdForCompleteQuest.Add(testId, TestConditionComplete.CompleteTagRandomTest);
                    SaveController.Instance.GetGameDataFromSave.AddOrUpdateProgressData(Id, new ThingData(testId, 0));
                    randomTestsWithTag.Remove(testId);
                }
                break;
            case TestConditionComplete.CompleteAnyOneTest:
                // Assigned rather than added, so any saved count is discarded for this rule.
                RemainCollectQuantity = 1;
                break;
        }
    }

    /// <summary>
    /// Starts remaining at minus the completed count, read from the quest save, falling back to the
    /// daily quest save, and clamped to 0 when both are negative.
    /// </summary>
    private void SetRemainQuantityFromSave()
    {
        RemainCollectQuantity = 0;
        var completeQuantity = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForQuest(Id);
        if (completeQuantity < 0)
            completeQuantity = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForDailyQuest(Id);
        if (completeQuantity < 0) completeQuantity = 0;
        switch (testConditionComplete)
        {
            case TestConditionComplete.CompleteAnyOneTest:
            case TestConditionComplete.CompleteTest:
            case TestConditionComplete.CompleteAnyTest:
            case TestConditionComplete.CompleteAnyRandomTest:
                RemainCollectQuantity -= completeQuantity;
                break;
            case TestConditionComplete.CompleteTag:
                var quantity = completeQuantity;
                RemainCollectQuantity -= quantity;
                // The tag counter is keyed by the main collect condition and reset to minus the
                // saved count.
                if (!tagForCompleteQuest.ContainsKey(Data.conditions[mainCollectCondition].item))
                    tagForCompleteQuest.Add(Data.conditions[mainCollectCondition].item, 0);
                tagForCompleteQuest[Data.conditions[mainCollectCondition].item] = -quantity;
                break;
            case TestConditionComplete.CompleteTagRandomTest:
                RemainCollectQuantity -= completeQuantity;
                break;
        }
    }

    /// <summary>
    /// Picks the first condition whose type equals one of five rule names and keeps its index in
    /// mainCollectCondition. Example: types "Foo" then "CompleteTag" give index 1 and CompleteTag.
    /// With no match the index is -1 and the rule is CompleteAnyOneTest.
    /// </summary>
    private void SetTestConditionComplete()
    {
        for (var i = 0; i < Data.conditions.Count; i++)
        {
            mainCollectCondition = i;
            if (Data.conditions[i].type == TestConditionComplete.CompleteTest.ToString())
            {
                testConditionComplete = TestConditionComplete.CompleteTest;
                return;
            }
            
            if (Data.conditions[i].type == TestConditionComplete.CompleteAnyTest.ToString())
            {
                testConditionComplete = TestConditionComplete.CompleteAnyTest;
                return;
            }

            if (Data.conditions[i].type == TestConditionComplete.CompleteTag.ToString())
            {
                testConditionComplete = TestConditionComplete.CompleteTag;
                return;
            }

            if (Data.conditions[i].type == TestConditionComplete.CompleteTagRandomTest.ToString())
            {
                testConditionComplete = TestConditionComplete.CompleteTagRandomTest;
                return;
            }

            if (Data.conditions[i].type == TestConditionComplete.CompleteAnyRandomTest.ToString())
            {
                testConditionComplete = TestConditionComplete.CompleteAnyRandomTest;
                return;
            }
        }
        mainCollectCondition = -1;
        testConditionComplete = TestConditionComplete.CompleteAnyOneTest;
    }

    /// <summary>
    /// Reports the remaining and total counts to the collect GUI; the total is 1 when there is no
    /// main condition.
    /// </summary>
    protected override CollectData QuestCollectData()
    {
        return new CollectData(
            GetCollectItemPath(), 
            RemainCollectQuantity, 
            mainCollectCondition < 0 ? 1 : Data.conditions[mainCollectCondition].quantity, 
            Id,
            CollectGuiType.TestsItems, 
            true);
    }

    public override string GetCollectItemPath()
    {
        return $"items/{TEST_COLLECT_ICON}.png";
    }
}
