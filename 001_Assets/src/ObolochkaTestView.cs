/*
 * Adapts the test view to the same flow. It registers as the singleton and toggles the test window
 * with event logging, a click sound and NPC handling. On hide it tears down test and view state.
 * Purchase and quest-complete windows are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObolochkaTestView : TestView
{
    public static new ObolochkaTestView Instance => TestView.Instance as ObolochkaTestView;

    /// <summary>
    /// Uses the same singleton takeover rule as the controller, keyed on
    /// PreloaderContent.outOfAccount.
    /// </summary>
    protected override void Awake()
    {
        if (TestView.Instance == null)
        {
            TestView.Instance = this;
        }
        else if (PreloaderContent.outOfAccount == false)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            TestView.Instance = this;
        }
    }

    protected override void Start()
    {
        InitEntities();

        GetMainWindowRect();
        GetStartLayerMainCanvas();
    }

    /// <summary>
    /// Empty override, so disabling this view triggers no cleanup.
    /// </summary>
    protected override void OnDisable()
    {
    }

    public override async void ShowTestView(bool show)
    {
        EventProcessor.Instance.AddEvent(show ? UserEventType.EventType.In : UserEventType.EventType.Out, "TestView");

        if (!show) TestController.LogCurrentTest();

        AudioManager.ClickSound();

        blockedWindow.SetActive(show);
        ShowMainTestWindow(show);

        // Listeners receive the inverse of show.
        showTestView?.Invoke(!show);

        TestViewNPCManage(show);

        // Cleanup runs only on hide, after the window and NPCs have already been switched off.
        if (!show)
        {
            CancelTokenizeTasks();

            CardsViewBase.Instance.ReloadStateCards(0, 0);
            TestController.Instance.ShutUpNpc();

            Resources.UnloadUnusedAssets();
            TestController.Instance.TestGuiView.ResetGUI();
            TestController.Instance.FinishAndResetAllRunningTests();
        }
    }

    /// <summary>
    /// The blockedTest argument is ignored. After the base state is applied, running coroutines
    /// stop and the internet message is hidden.
    /// </summary>
    public override void SetStateUI(bool active, TestData testData, bool blockedTest = false)
    {
        BaseSetStateUI(active, testData);

        StopAllCoroutines();
        ShowInternetMessage(false);
    }

    public override void ShowPurchasingBlockWindow(bool state, PurchaseData data = null)
    {
    }

    /// <summary>
    /// The callback runs at once with no window shown, and energyQuantity is not used.
    /// </summary>
    public override void ShowQuestCompleteWindow(int energyQuantity, System.Action callback)
    {
        callback?.Invoke();
    }
}
