/*
 * A paged list of TestGUI cards. Assigning DataElements spreads the data over the fixed card slots
 * for currentPage. ShowTargetTest finds the page holding a test id before marking that card as
 * selected. Every SetUp counts toward a Resources.UnloadUnusedAssets call, made once more than 20
 * rebuilds have happened. Other helpers look up cards by test id, rebind cards in place and
 * restart the active test after its purchase state changes.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;

public class TestGUIView : ListView
{
    [SerializeField] protected List<TestGUI> testElements;
                     public    List<TestGUI> TestElements => testElements;

    private int currentMemoryCount;
    private const int COUNT_CLEAR_MEMORY = 20;

    public bool ViewShowed => gameObject.activeSelf;

    //получить Gui теста по TestData
    public TestGUI GuiByTestData(string id)
    {
        // IndexTestGuiById returns -1 when no card shows that id, and cards without data are
        // skipped.
        int index = IndexTestGuiById(id);

        if (index <= -1)
        {
            return null;
        }

        return testElements[index];
    }

    //получить индекс GUI теста по TestData
    public int IndexTestGuiById(string id)
    {
        return testElements.FindIndex(test => test.TestData != null && test.TestData._id == id);
    }

    public void ShowTestGUIView(bool show)
    {
        gameObject.SetActive(show);
    }

    public override List<object> DataElements
    {
        get 
        {
            return _dataElements;
        }

        // Assigning rebuilds the cards for the current page immediately, so currentPage must be
        // set before DataElements.
        set 
        {
            _dataElements = value;

            SetUp(currentPage);
        }
    }

    /// <summary>
    /// Page num covers data indexes from num times the card count. For example, 6 cards on page 2
    /// show indexes 12 to 17. Slots past the end of the data, or at negative positions, get null
    /// and are cleared.
    /// </summary>
    protected override void SetUp(int num = 0)
    {
        int dataPos = num * testElements.Count;

        for (int i = 0; i < testElements.Count; i++)
        {
            testElements[i].SetData(dataPos >= 0 && dataPos + 1 <= _dataElements.Count ? _dataElements[dataPos] : null);
            dataPos++;
        }

        MemoryManage();
    }


    virtual public void UpdatePageText() { }

    virtual protected void ShowTargetTest(string currentTestId)
    {
        GuiByTestData(currentTestId)?.ShowTargetMark();
    }

    public void ShowTargetTest(string currentTestId, List<TestData> allTests, bool forceRebuildView = false)
    {
        if (IndexTestGuiById(currentTestId) > -1 && !forceRebuildView)
        {
            ShowTargetTest(currentTestId);
            return;
        }

        // totalPages is the index of the last page. For example, 13 tests on 6 cards gives 13/6-1
        // = 1, and the remainder bumps it to 2, so pages run 0 to 2. An empty list gives -1 and
        // skips the search.
        totalPages              = (allTests.Count / testElements.Count) - 1;

        if (allTests.Count % testElements.Count > 0)
        {
            totalPages++;
        }

        // If the id is not found, the page stays -1, and SetUp(-1) gives every slot a negative
        // position, so all cards are cleared.
        currentPage = -1;

        for (int i = 0; i <= totalPages; i++)
        {
            int from = i * testElements.Count;
            int count = allTests.Count - from;
            var tests = allTests.GetRange(from, count > testElements.Count ? testElements.Count : count);
            if (tests.Any(test => test._id == currentTestId))
            {
                currentPage = i;
                break;
            }
        }
        
        DataElements = allTests.Cast<object>().ToList();

        ShowTargetTest(currentTestId);
    }

    private void MemoryManage()
    {
        // The 21st call unloads unused assets and restarts the count.
        currentMemoryCount++;

        if (currentMemoryCount > COUNT_CLEAR_MEMORY)
        {
            Resources.UnloadUnusedAssets();
            ResetMemoryCount();
        }
    }

    public void ResetGUI()
    {
        NullifyGUI();
        ResetMemoryCount();
    }

    public void NullifyGUI()
    {
        DataElements = new List<object>();
    }

    public void ResetMemoryCount()
    {
        currentMemoryCount = 0;
    }

    public void HideAllTargetMark()
    {
        foreach (TestGUI test in testElements)
        {
            test.HideTargetMark();
        }
    }

    /// <summary>
    /// Rebinds the card showing this id. If that test is the active one, the test is started again
    /// and the test UI and target mark are restored. ActiveTest must be set.
    /// </summary>
    public void UpdateUnPurchasedTests(string id)
    {
        int index = TestElements.FindIndex(test => test.TestData?._id == id);
        if (index >= 0)
        {
            TestElements[index].SetData(TestElements[index].TestData);
            if (TestController.Instance.ActiveTest.TestData._id == id)
            {
                StartCoroutine(TestController.Instance.StartTest(TestController.Instance.ActiveTest.TestData, () =>
                {
                    TestView.Instance.AnimationOnStart(TestController.Instance.ActiveTest.TestData);
                    TestView.Instance.SetStateUI(true, TestController.Instance.ActiveTest.TestData, TestController.Instance.BlockedTest(TestController.Instance.ActiveTest.TestData._id) && !TestController.Instance.FailedTest(TestController.Instance.ActiveTest.TestData._id));
                    TestElements[index].ShowTargetMark();
                    TestController.Instance.ShowPurchaseWindow(TestController.Instance.ActiveTest.TestData, false);
                }));
            }
        }
    }

    public void RebuildCurrentElements()
    {
        // Nothing is rebuilt while the view is hidden. Otherwise each card is rebound to its own
        // data, which also restarts its clock.
        if(!ViewShowed) return;
        foreach (TestGUI test in testElements)
        {
            test.SetData(test.TestData);
        }
    }
}
