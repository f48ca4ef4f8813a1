/*
 * Runs a chain of at least two nested tests whose ids come from the test data. Each is started
 * through TestController.StartTestInsideComboTest, with OnResultInsideTest handling its result.
 * currentTest indexes both testsToPass and an optional picture in testData.Images shown before
 * each step. After a nested pass, the combo waits for the IRA_TEST_SPEAKER NPC to finish speaking,
 * then starts the next step, or after the last one says the right-answer phrase and succeeds. Any
 * nested failure fails the whole combo.
 */
using System.Threading;
using System;
using UniRx.Async;

public class ComboTest : BaseTest
{
    protected string[] testsToPass;
    protected int currentTest;
    protected const int SHOW_TIME_COMBO_IMAGE = 2000;

    protected CancellationTokenSource cancellationTokenSource;

    protected override void OnViewConnected()
    {
        base.OnViewConnected();
        currentTest = 0;

        testsToPass = testData.ComboExampleRequireData();
        cancellationTokenSource = new CancellationTokenSource();
        if (testsToPass.Length < 2)
            throw new InvalidTestDataException(testData._id);
    }

    protected override void TestViewGridScale()
    {
        TestView.Instance.TestGridScale(1);
    }

    public override void SetUpPictures()
    {
        ClearSelected();
        TestView.Instance.ClearIds();
        TestView.Instance.DisableAllTestButtons();
        testState = new WaitAnswerTest();
        TestViewGridScale();
    }

    /// <summary>
    /// Cancels pending picture delays and installs a fresh source, so delays started afterwards are
    /// not cancelled at once.
    /// </summary>
    protected void CancelTasks()
    {
        this.cancellationTokenSource?.Cancel();
        cancellationTokenSource = new CancellationTokenSource();
    }

    public override void Finish()
    {
        TestController.Instance.FinishAndResetNestedTest();

        currentTest = 0;
        this.CancelTasks();
        base.Finish();
    }

    /// <summary>
    /// With a quest, the first picture is shown while the quest is spoken, and the first nested
    /// test starts only if it was heard in full. Without a quest, the picture stays for
    /// SHOW_TIME_COMBO_IMAGE (2000 ms) and then the test follows.
    /// </summary>
    public override void SayQuestWithDelay()
    {
        if (!string.IsNullOrEmpty(testData.Quest))
        {
            TryShowComboTestImage();
            TestController.Instance.IRAPlaySpeechAfterDelay(testData.Quest, (bool fullListening) =>
            {      
                this.InteractPlayQuestAfterListeningQuest();
                if (fullListening)
                {
                    HideComboTestImage();
                    StartNextTest();
                }              
            });
        }
        else
        {
            ShowImageAndStartNextTest();
        }
    }

    protected virtual void StartNextTest()
    {
        TestData testDataToPass = TestsRepository.Instance.GetTestById(testsToPass[currentTest]) ?? TestsRepository.Instance.GetUnknownTest(testsToPass[currentTest]);
        TestController.Instance.StartTestInsideComboTest(testDataToPass, OnResultInsideTest);
    }

    protected void OnResultInsideTest(TestResult result)
    {
        if (result.passed)
        {
            this.currentTest++;

            NPC NPCira = QuestController.GetNPC("IRA_TEST_SPEAKER");
            Action<bool> callback = null;
            // The handler removes itself on its first run, so each pass advances at most once.
            // With three ids, the third pass makes currentTest 3, which equals the length, so the
            // final branch runs.
            callback = fullListening =>
            {
                NPCira.FinishSay -= callback;
                TestController.Instance.FinishAndResetNestedTest();
                if(currentTest == testsToPass.Length)
                {
                    // ShowImage is not awaited, so the right-answer speech starts while any final
                    // picture is still up.
                    ShowImage();
                    SayRight((_) => Succeed(selected));
                }
                else
                    ShowImageAndStartNextTest();
            };
            NPCira.FinishSay += callback;
        }
        else
            Fail(selected);
    }

    private async UniTask ShowImageAndStartNextTest()
    {
        if (await this.ShowImage())     
            StartNextTest();     
    }

    /// <summary>
    /// Returns true at once when the current step has no picture, and false only when the display
    /// delay is cancelled.
    /// </summary>
    private async UniTask<bool> ShowImage()
    {
        if (TryShowComboTestImage())
        {
            if (!await UniTaskExtension.DelayOrCancelling(SHOW_TIME_COMBO_IMAGE, cancellationTokenSource))
                return false;

            HideComboTestImage();
        }

        return true;
    }

    /// <summary>
    /// Picture k belongs to step k; steps beyond the number of pictures show none.
    /// </summary>
    private bool TryShowComboTestImage()
    {
        if (testData.Images.Count > currentTest)
        {
            TestView.Instance.ClearIds();
            TestView.Instance.DisableAllTestButtons();
            TestViewGridScale();
            TestView.Instance.ShowImage(testData.Images[currentTest]);
            return true;
        }

        return false;
    }

    private void HideComboTestImage()
    {
        TestView.Instance.ClearIds();
        TestView.Instance.DisableAllTestButtons();
    }

    /// <summary>
    /// When no Right phrase is set, afterSay gets true immediately instead of after speech.
    /// </summary>
    protected override void SayRight(Action<bool> afterSay = null)
    {
        AudioManager.instance.Play("Right answer");
        if(string.IsNullOrEmpty(testData.Right))
        {     
            afterSay?.Invoke(true);
            return;
        }
        
        TestController.Instance.IRAPlaySpeech(testData.Right, afterSay);
    }
}
