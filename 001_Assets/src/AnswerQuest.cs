/*
 * Test quest run through the test view: priority preparation opens the view if it is hidden and
 * starts an available test, and hiding the view completes the quest, with closing the view as the
 * callback. FailTest calls Fail only for a completion test whose stored condition equals
 * testConditionComplete and whose energy reward is under five. Both failure paths spend one
 * remaining attempt, refresh the collect GUI and report the failure, and do nothing once no
 * attempts remain.
 */
using System.Linq;

public class AnswerQuest : TestQuest
{
    private const int MIN_QUANTITY_ENERGY_BORDER = 5;
    
    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();

        if (!TestView.Instance.TestsIsShowed)
        {
            TestView.Instance.ShowTestView(true);
        }

        TestController.Instance.TestByAvailableTests(null);
    }

    protected override void FailTest(TestData testData)
    {
        if (testsIdForCompleteQuest.All(cond => cond.Key != testData._id) || 
            testsIdForCompleteQuest[testData._id] != testConditionComplete)
        {
            return;
        }
        if (TestController.Instance.CalculateEnergyRewards(testData) >= MIN_QUANTITY_ENERGY_BORDER)
        {
            return;
        }

        Fail();
    }

    protected override void HideTestViewAction()
    {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        OnComplete(() => TestView.Instance.ShowTestView(false), this, Npc);
    }

    protected override void FailPriorityQuest()
    {
        if (RemainCollectQuantity < 1)
        {
            return;
        }
        
        TestView.Instance.ShowTestView(false);
        RemainCollectQuantity--;
        SetCollectGUI();

        QuestGUI.Instance.SetCurrentQuestLabel(null);

        OnFailQuest(null, this, Npc);
    }

    protected override void FailQuest()
    {
        if (RemainCollectQuantity < 1)
        {
            return;
        }
        
        RemainCollectQuantity--;
        SetCollectGUI();

        OnFailQuest(null, this, Npc);
    }
}
