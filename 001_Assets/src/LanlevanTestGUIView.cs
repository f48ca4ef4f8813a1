/*
 * Pages through the test elements in a paged test GUI and shows a counter for the current test
 * position. NextPage and PrevPage ignore input until the test is ready to interact. Otherwise they
 * log the current test, move currentPage with wrap-around and rebuild the view through SetUp. They
 * then start the first test on the new page. When that test has started, its callback sets the
 * test view state, marks the target and refreshes the page text.
 */
using System;
using UnityEngine;

public class LanlevanTestGUIView : TestGUIView
{
    protected override void SetUp(int num = 0)
    {
        base.SetUp(num);

        ShowCurrentPageText();
    }

    protected override void SetCurrentPage(int num = 0)
    {
        // The counter is the 1-based index of the last selected element that has TestData, shifted
        // by num whole pages. For example, with 4 elements per page, page 2 and the third element
        // selected gives 3 + 8 = 11 over DataElements.Count. If no element matches, FindLastIndex
        // gives -1, so the number is num * Count.
        currentPageText.text = (testElements.FindLastIndex(dataBinded => dataBinded.TestData != null && dataBinded.selectedTest) + 1 + num * testElements.Count)
            .ToString() + "/" + DataElements.Count;
    }

    void ShowCurrentPageText()
    {
        currentPageText.gameObject.SetActive(_dataElements.Count > 0);
    }
    
    public override void UpdatePageText()
    {
        SetCurrentPage(currentPage);
        ShowCurrentPageText();
    }

    protected override void ShowTargetTest(string currentTestId)
    {
        GuiByTestData(currentTestId)?.ShowTargetMark();
        UpdatePageText();
    }

    public override void NextPage()
    {
        if (!TestController.Instance.TestReadyToInteract) return;

        AudioManager.ClickSound();

        TestController.LogCurrentTest();

        // Going past totalPages wraps to 0, so totalPages itself counts as a valid last page here.
        currentPage = currentPage + 1 > totalPages ? 0 : currentPage + 1;
        SetUp(currentPage);
        
        StartFirstTestInView();
    }

    public override void PrevPage()
    {
        if (!TestController.Instance.TestReadyToInteract) return;

        AudioManager.ClickSound();

        TestController.LogCurrentTest();

        currentPage = currentPage - 1 < 0 ? totalPages : currentPage - 1;
        SetUp(currentPage);
        
        StartFirstTestInView();
    }

    private void StartFirstTestInView()
    {
        TestController.Instance.ShutUpNpc();
        
        StartCoroutine(
            TestController.Instance.StartTest(TestElements[0].TestData,
                () =>
                {
                    // The third argument is true only for a test that is blocked and not failed.
                    TestView.Instance.SetStateUI(true, TestElements[0].TestData,
                        TestController.Instance.BlockedTest(TestElements[0].TestData._id)&&
                        !TestController.Instance.FailedTest(TestElements[0].TestData._id));
                    ShowTargetTest(TestElements[0].TestData._id);
                } 
            )
        );
    }
}
