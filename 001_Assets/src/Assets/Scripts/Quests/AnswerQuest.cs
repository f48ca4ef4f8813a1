/*
 * Runs a quest that is won or lost by answering tests. Preparing it closes the map, opens the test
 * view and picks a test. Each answer is checked against the tracked test ids. Success or failure
 * hides the test view once the NPC stops speaking, then raises OnComplete or OnFailQuest.
 */
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class AnswerQuest : TestQuest
    {
        private const int MIN_QUANTITY_ENERGY_BORDER = 5;

        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();

            if (TestMapController.Instance.MapShowed)
            {
                TestMapController.Instance.CloseMap();
            }
            if (!TestView.Instance.TestsIsShowed)
            {
                TestView.Instance.ShowTestView(true);
            }

            // The map is closed and the test view opened before this call, so the test is picked
            // with the view already on screen.
            TestController.Instance.TestByAvailableTests();
        }

        public override void AnswerOnTest(TestData testData, TestResult.Status resultStatus, out bool questComplete)
        {
            // A failed answer counts only while this quest is the highest-priority quest.
            // Otherwise questComplete is false and nothing changes.
            if (resultStatus == TestResult.Status.Failed)
            {
                if (QuestController.Instance.GetHighPriorityQuestContainer().Quest.Id == Id)
                {
                    questComplete = FailTest(testData);
                    return;
                }
                questComplete = false;
                return;
            }
            // The && short-circuits, so CompleteTest runs only for test ids this quest tracks.
            questComplete = (testsIdForCompleteQuest.ContainsKey(testData._id)) && (CompleteTest(testData));

        }

        protected override bool FailTest(TestData testData)
        {
            // The quest fails only if three things hold: the id is tracked, its condition equals
            // testConditionComplete, and attempts are at the maximum. The first check also keeps
            // the indexer from an unknown key.
            if (testsIdForCompleteQuest.All(cond => cond.Key != testData._id) || (testsIdForCompleteQuest[testData._id] != testConditionComplete) || (!TestController.Instance.EqualsTestAttemptsToMax(testData)))
            {
                return false;

            }
            Fail();
            return true;
        }

        protected override void HideTestViewAction()
        {
            QuestGUI.Instance.SetCurrentQuestLabel(null);
            HideTestViewAfterSaying(() => OnComplete.Invoke(null, this));
        }

        protected override void FailPriorityQuest()
        {
            // This path never decrements RemainCollectQuantity, and it does nothing when none
            // remain.
            if (RemainCollectQuantity >= 1)
            {
                SetCollectGUI();
                QuestGUI.Instance.SetCurrentQuestLabel(null);
                HideTestViewAfterSaying(() => OnFailQuest.Invoke(null, this));
            }
        }

        private void HideTestViewAfterSaying(System.Action completeQuest)
        {
            // If the NPC is speaking, hiding and notifying wait for FinishSay. Otherwise they run
            // at once.
            if (Npc.IsTalkingNow)
            {
                Npc.FinishSay += HideAndComplete;
            }
            else
            {
                HideAndComplete(true);
            }

            void HideAndComplete(bool fullListening)
            {
                if (TestView.Instance.TestsIsShowed)
                {
                    TestView.Instance.ShowTestView(false);
                }

                completeQuest();
                Npc.FinishSay -= HideAndComplete;
            }
        }

        protected override void FailQuest()
        {
            if (RemainCollectQuantity >= 1)
            {
                // Each failure uses up one remaining count, for example 2 becomes 1.
                RemainCollectQuantity--;
                SetCollectGUI();
                OnFailQuest.Invoke(null, this);
            }
        }

    }
}
