/*
 * Quest completed by passing tests, in one of six modes chosen from the first condition whose type
 * names a TestConditionComplete value. Preparation resolves the mode and rebuilds the remaining
 * count and the tests or tags still needed from saved progress. It then either completes at once
 * or runs the base preparation it was given. AnswerOnTest takes each test result, counts a passed
 * test according to the mode, saves partial progress and completes the quest once the mode's
 * target is met. Completion goes through the test view's window when tests are on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class TestQuest : FailableQuest
    {
        private const string TEST_COLLECT_ICON = "TestCollectIcon";
        /// <summary>
        /// Maps a test id to the mode it counts for. SetRemainingQuantity fills it, and
        /// CompleteTest removes ids as those tests are passed.
        /// </summary>
        public readonly Dictionary<string, TestConditionComplete> testsIdForCompleteQuest = new Dictionary<string, TestConditionComplete>();
        /// <summary>
        /// Maps a tag to how many more passed tests carrying it are still needed; only CompleteTag
        /// mode uses it.
        /// </summary>
        protected readonly Dictionary<string, int> tagForCompleteQuest = new Dictionary<string, int>();
        /// <summary>
        /// Ids already passed in this quest object; AnswerOnTest ignores them so a test never
        /// counts twice.
        /// </summary>
        protected readonly List<string> completeTests = new List<string>();

        public bool HideAllTests { get; protected set; }
        public TestConditionComplete testConditionComplete { get; private set; }

        protected override void PreparePriorityQuest()
        {
            HideAllTests = true;
            StartRecordDetails();
            
            // The base preparation runs only if PrepareTestQuest does not complete the quest
            // straight from saved progress.
            PrepareTestQuest(() => 
            {
                base.PreparePriorityQuest();
                
                if (testsIdForCompleteQuest.Count > 0)
                {
                    foreach (var test in testsIdForCompleteQuest.Keys)
                    {
                        TestController.Instance.UnBlockTest(test);
                    }
                }
                
                SetCollectGUI();
            }); 
        }

        protected override void PrepareQuest()
        {
            HideAllTests = true;
            
            StartRecordDetails();
            // Same flow as priority preparation, but the callback refreshes collect data instead
            // of unblocking tests.
            PrepareTestQuest(() => 
            {
                base.PrepareQuest();
                AddOrUpdateCollectData();
            });
        }

        protected void PrepareTestQuest(Action basePrepare)
        {
            SetTestConditionComplete();
            
            SetRemainingQuantity();
            
            // Nothing left to collect completes the quest without preparing it, unless a tag still
            // needs passes. Example: CompleteAnyTest with quantity 3 and 3 saved passes gives 0
            // remaining and an empty tag map, so Complete runs and basePrepare is skipped.
            if (RemainCollectQuantity == 0)
            {
                if (tagForCompleteQuest.Count < 1 
                    || tagForCompleteQuest.Values.All(value => value < 1))
                {
                    Complete();
                    return;
                }
            }
            
            basePrepare();
        }

        protected override void CompletePriorityQuest(object result)
        {
            Npc.React(0);
            // Energy quantity from the rewards, or 0 when no energy reward is listed; the
            // completion window shows it.
            var energyCount = Data.rewards.Any(item => item.item == ENERGY) ? Data.rewards.Find(item => item.item == ENERGY).quantity : 0;
            // When tests are on screen, cleanup waits until the player closes the completion
            // window; otherwise it runs at once.
            if (TestView.Instance.TestsIsShowed)
            {
                SetCollectGUI();
                TestView.Instance.ShowQuestCompleteWindow(energyCount, HideTestViewAction);
            }
            else
            {
                SetCollectGUI();
                HideTestViewAction();
            }
        }

        protected override void CompleteQuest(object result)
        {
            SetCollectGUI();
            base.CompleteQuest(null);
        }

        /// <summary>
        /// Final step of priority completion: clears the quest label, stops this quest's
        /// terminators and calls OnComplete with an empty callback.
        /// </summary>
        protected virtual void HideTestViewAction()
        {
            QuestGUI.Instance.SetCurrentQuestLabel(null);
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete(() => { }, this);
        }

        public void AddTestToCompleteList(string testId)
        {
            completeTests.Add(testId);
        }

        public virtual void AnswerOnTest(TestData testData, TestResult.Status resultStatus, out bool questComplete)
        {
            // A test already passed in this quest gives no progress and no save, whatever its
            // result.
            if (completeTests.Contains(testData._id))
            {
                questComplete = false;
                return;
            }
            if (resultStatus == TestResult.Status.Passed)
            {
                // The test is recorded before the mode check, so a passed test that does not count
                // here can still never count later.
                AddTestToCompleteList(testData._id);
                var writeCompleteQuestData = true;
                
                switch (testConditionComplete)
                {
                    case TestConditionComplete.CompleteTest:
                    case TestConditionComplete.CompleteAnyRandomTest:
                    case TestConditionComplete.CompleteTagRandomTest:
                        // Only tests chosen for this quest under the current mode count; any other
                        // passed test leaves progress untouched.
                        if (testsIdForCompleteQuest.ContainsKey(testData._id) && testsIdForCompleteQuest[testData._id] == testConditionComplete)
                        {
                            questComplete = CompleteTest(testData);
                            writeCompleteQuestData = !questComplete;
                        }
                        else
                        {
                            writeCompleteQuestData = false;
                            questComplete = false;
                        }
                        break;
                    
                    // With no matching condition any single pass completes the quest, so nothing
                    // needs saving.
                    case TestConditionComplete.CompleteAnyOneTest:
                        CompleteAnyOneTest();
                        questComplete = true;
                        writeCompleteQuestData = false;
                        break;
                    
                    case TestConditionComplete.CompleteAnyTest:
                        questComplete = CompleteAnyTest();
                        writeCompleteQuestData = !questComplete;
                        break;
                    
                    case TestConditionComplete.CompleteTag:
                        // Keeps the test's tags that still need passes; a test with none of them
                        // does not count.
                        var targetTags = testData.Tags.Where(tag => tagForCompleteQuest.ContainsKey(tag) && tagForCompleteQuest[tag] > 0).ToArray();
                        if (targetTags.Length > 0)
                        {
                            questComplete = CompleteTestByTag(targetTags);
                            writeCompleteQuestData = !questComplete;
                        }
                        else
                        {
                            writeCompleteQuestData = false;
                            questComplete = false;
                        }
                        break;
                    
                    default:
                        questComplete = false;
                        break;
                }
                
                // Partial progress is saved as passes so far, which is the condition quantity
                // minus what remains. Example: quantity 5 with 3 remaining after this pass saves
                // 2. When the quest completes, the save is skipped.
                if (writeCompleteQuestData)
                {
                    var completeCount = Data.conditions[mainCollectCondition].quantity - RemainCollectQuantity;
                    SaveController.Instance.GetGameDataFromSave.SetQuantityItemForQuest(Id, completeCount);
                    SaveController.Instance.SaveObject();
                }
            }
            else
            {
                // A failed test is not recorded, so the same test can still count when it is
                // answered again.
                questComplete = false;
            }
        }

        protected void CompleteAnyOneTest()
        {
            // Remaining goes from 1 to 0 before completing.
            RemainCollectQuantity--;
            Complete();
        }

        protected virtual bool CompleteTest(TestData testData)
        {
            // Decrements the count and drops the passed id. The quest completes when no id is left
            // or no remaining id has the current mode; otherwise only the collect GUI refreshes.
            RemainCollectQuantity--;
            testsIdForCompleteQuest.Remove(testData._id);
            if (testsIdForCompleteQuest.Count < 1 || testConditionComplete == TestConditionComplete.CompleteAnyTest || !testsIdForCompleteQuest.ContainsValue(testConditionComplete))
            {
                Complete();
                return true;
            }

            SetCollectGUI();
            return false;
        }

        protected virtual bool FailTest(TestData testData)
        {
            return true;
        }

        private bool CompleteAnyTest()
        {
            RemainCollectQuantity--;
            // Completion follows the remaining count. Example: quantity 3 with 1 saved pass leaves
            // 2, so two passes are needed here.
            if (RemainCollectQuantity < 1)
            {
                Complete();
                return true;
            }
            
            SetCollectGUI();
            return false;
        }

        private bool CompleteTestByTag(IEnumerable<string> tags)
        {
            // Every matching tag of the test is lowered, so one test carrying two needed tags
            // advances both.
            foreach (var tag in tags)
            {
                tagForCompleteQuest[tag]--;
            }

            RemainCollectQuantity--;
            if (RemainCollectQuantity >= 1)
            {
                SetCollectGUI();
            }

            // Completion follows the tag counts, not RemainCollectQuantity, which drops only once
            // per test.
            if (!tagForCompleteQuest.Values.Any(num => num > 0))
            {
                Complete();
                return true;
            }
            return false;
        }
        
        protected override void SetRemainingQuantity()
        {
            // The count is rebuilt from zero on each preparation: saved passes (clamped at 0) are
            // subtracted and the mode's target is added.
            RemainCollectQuantity = 0;

            var completeCount = SaveController.Instance.GetGameDataFromSave.GetQuantityItemForQuest(Id);
            if (completeCount < 0)
            {
                completeCount = 0;
            }
            
            // Cleared first because the Add calls below throw on a key that is already present.
            testsIdForCompleteQuest.Clear();
            switch (testConditionComplete)
            {
                case TestConditionComplete.CompleteTest:
                    // The condition item is the one test id to pass. Remaining is 1 minus saved
                    // passes, so 1 saved pass leaves 0.
                    testsIdForCompleteQuest.Add(Data.conditions[mainCollectCondition].item, TestConditionComplete.CompleteTest);
                    RemainCollectQuantity -= completeCount;
                    RemainCollectQuantity++;
                    break;
                
                case TestConditionComplete.CompleteAnyTest:
                    RemainCollectQuantity -= completeCount;
                    RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                    break;
                
                case TestConditionComplete.CompleteAnyRandomTest:
                    RemainCollectQuantity -= completeCount;
                    RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                    
                    // Saved progress holds the ids chosen earlier, so the same random tests are
                    // restored instead of drawn again.
                    var progressAnyTest = SaveController.Instance.GetGameDataFromSave.GetProgressData(Id);
                    if (progressAnyTest != null)
                    {
                        progressAnyTest.ForEach(test =>
                        {
                            testsIdForCompleteQuest.Add(test.itemId, TestConditionComplete.CompleteAnyRandomTest);
                        });
                    }
                    else
                    {
                        var tests = VersionController.Instance.testsByStage
                            ? TestController.Instance.CurrentTestsForUserByStage
                            : TestController.Instance.CurrentTestsForUser;

                        // Draws as many tests as remain, each from ids not chosen yet, and writes
                        // each pick into the quest's progress data.
                        for (int i = 0; i < RemainCollectQuantity; i++)
                        {
                            var testId = (VersionController.Instance.testsByStage
                                ? TestController.Instance.CurrentTestsForUserByStage
                                : TestController.Instance.CurrentTestsForUser).Keys.Where(id => !testsIdForCompleteQuest.ContainsKey(id)).ToArray().GetRandomElement();
                            
                            testsIdForCompleteQuest.Add(testId, TestConditionComplete.CompleteAnyRandomTest);
                            SaveController.Instance.GetGameDataFromSave.AddOrUpdateProgressData(Id, new ThingData(testId, 0));
                            tests.Remove(testId);
                        }
                    }
                    break;
                
                case TestConditionComplete.CompleteTag:
                    // The tag count is reset before the arithmetic so repeated preparation does
                    // not add to an old value. Example: quantity 4 with 1 saved pass gives a tag
                    // count and a remaining count of 3.
                    tagForCompleteQuest[Data.conditions[mainCollectCondition].item] = 0;
                    RemainCollectQuantity -= completeCount;
                    tagForCompleteQuest[Data.conditions[mainCollectCondition].item] -= completeCount;
                    tagForCompleteQuest[Data.conditions[mainCollectCondition].item] += Data.conditions[mainCollectCondition].quantity;
                    RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                    break;
                
                case TestConditionComplete.CompleteTagRandomTest:
                    RemainCollectQuantity -= completeCount;
                    RemainCollectQuantity += Data.conditions[mainCollectCondition].quantity;
                    
                    var progressTest = SaveController.Instance.GetGameDataFromSave.GetProgressData(Id);
                    if (progressTest != null)
                    {
                        progressTest.ForEach(test =>
                        {
                            testsIdForCompleteQuest.Add(test.itemId, TestConditionComplete.CompleteTagRandomTest);
                        });
                    }
                    else
                    {
                        // Candidates are the current tests filtered by the condition item, used
                        // here as a tag.
                        var tests = VersionController.Instance.testsByStage
                            ? TestController.Instance.CurrentTestsForUserByTagAndStage(Data.conditions[mainCollectCondition].item)
                            : TestController.Instance.CurrentTestsForUserByTag(Data.conditions[mainCollectCondition].item);

                        for (int i = 0; i < RemainCollectQuantity; i++)
                        {
                            var testId = tests.Keys.Where(id => !testsIdForCompleteQuest.ContainsKey(id)).ToArray().GetRandomElement();

                            testsIdForCompleteQuest.Add(testId, TestConditionComplete.CompleteTagRandomTest);
                            SaveController.Instance.GetGameDataFromSave.AddOrUpdateProgressData(Id, new ThingData(testId, 0));
                            tests.Remove(testId);
                        }
                    }
                    break;
                
                case TestConditionComplete.CompleteAnyOneTest:
                    // Saved passes are ignored here; one pass is always the target.
                    RemainCollectQuantity = 1;
                    break;
            }
        }

        private void SetTestConditionComplete()
        {
            // Scans the conditions in order and stops at the first whose type equals a mode name;
            // its index becomes mainCollectCondition.
            for (int i = 0; i < Data.conditions.Count; i++)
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
            
            // With no matching condition, the quest falls back to the single-pass mode with index
            // -1, which QuestCollectData checks before indexing.
            mainCollectCondition = -1;
            testConditionComplete = TestConditionComplete.CompleteAnyOneTest;
        }

        protected override CollectData QuestCollectData()
        {
            // With no known condition type (CompleteAnyOneTest) one pass is the target.
            return new CollectData(GetCollectItemPath(), RemainCollectQuantity, mainCollectCondition < 0 ? 1 : Data.conditions[mainCollectCondition].quantity, Id, CollectGuiType.TestsItems, true);
        }

        public override string GetCollectItemPath()
        {
            return $"items/{TEST_COLLECT_ICON}.png";
        }

        /// <summary>
        /// Member names are matched against condition type strings through ToString, so renaming
        /// one changes which conditions select it. CompleteAnyOneTest is 0, the default value.
        /// </summary>
        public enum TestConditionComplete
        {
            CompleteAnyOneTest,
            CompleteTest,
            CompleteAnyTest,
            CompleteAnyRandomTest,
            CompleteTagRandomTest,
            CompleteTag,
        }
    }
}
