/*
 * Shows loading progress for purchased content. StartLoading stores the total, fills in the DLC
 * name and thumbnail unless loading without DLC, shows the window with the big bar, and starts a
 * timer that switches to the small bar after 30 real seconds if the window is still shown.
 * SetLoadingInfo is also called whenever TestsRepository raises OnLoadingInfoUpdated while this
 * component is enabled. It works out the fraction done from the counts still loading in
 * FactsController and TestsRepository.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseLoadingGUI : LoadingGUI
{
    [SerializeField]
    protected Slider smallLoadingBar;
    [SerializeField]
    protected ResourceImage purchaseImage;
    private bool loadWithoutDLC;
    private const float DELAY_BEFORE_SMALL_SLIDER = 30f;

    public static PurchaseLoadingGUI Instance { get; private set; }

    private void OnEnable()
    {
        TestsRepository.OnLoadingInfoUpdated += SetLoadingInfo;
    }

    private void OnDisable()
    {
        TestsRepository.OnLoadingInfoUpdated -= SetLoadingInfo;
    }

    /// <summary>
    /// The first instance is kept. A later instance destroys itself, unless
    /// PreloaderContent.outOfAccount is set, in which case it takes over Instance and the older
    /// object is left alone.
    /// </summary>
    protected virtual void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        else if(!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        } 

        Instance = this;

    }

    public void StartLoading(long loadingCount, string dlc, bool loadWithoutDLC)
    {
        this.loadingCount = loadingCount;
        this.loadWithoutDLC = loadWithoutDLC;
        // A count below 1 means there is nothing to load; SetLoadingInfo makes the same check,
        // which also avoids dividing by zero.
        if (this.loadingCount < 1)
        {
            return;
        }

        if (!loadWithoutDLC)
        {
            // The dlc key must be present in PurchasesData.
            loadingObjName = LanguageControl.languagecontrol.GetbyIndex(CardsAppPurchaseController.Instance.PurchasesData[dlc].contentDlcData.name);
            purchaseImage.SetImage(PurchaseGUI.GetPathThumbNail(CardsAppPurchaseController.Instance.PurchasesData[dlc].contentDlcData.thumbnail));
        }
        else
        {
            purchaseImage.SetImage("");
        }
        bigLoadingBar.value = 0;
        smallLoadingBar.value = 0;
        SetLoadingInfo();
        mainWindow.SetActive(true);
        ChooseActiveSlider(true);
        StartCoroutine("ActivateSmallSliderAfterDelay");

    }

    public void SetLoadingInfo()
    {
        if (this.loadingCount < 1)
        {
            return;
        }

        float currentLoadingCount = FactsController.Instance.LoadingContentCount + TestsRepository.Instance.LoadingContentCount;
        // Fraction done is (total − still loading) / total; with a total of 8 and 2 still loading,
        // it is 0.75 and shows as 75 %.
        bigLoadingBar.value = (loadingCount - currentLoadingCount) / loadingCount;
        smallLoadingBar.value = bigLoadingBar.value;
        // The no-DLC label is literal text rather than a LanguageControl lookup; Truncate drops
        // the fraction, so 99.9 shows as 99.
        progressInfo.text = loadWithoutDLC ? "Загрузка контента : " + System.Math.Truncate(bigLoadingBar.value * 100).ToString() + " %" : LanguageControl.languagecontrol.GetbyIndex(LOADING) + " \"" + loadingObjName + "\" : " + System.Math.Truncate(bigLoadingBar.value * 100).ToString() + " %";

    }

    public void ChooseActiveSlider(bool bigSlider)
    {
        smallLoadingBar.gameObject.SetActive(!bigSlider);
        bigLoadingBar.gameObject.SetActive(bigSlider);
        // The coroutine was started by its name, so stopping it by name cancels a pending switch,
        // and choosing a bar directly overrides the timer.
        StopCoroutine("ActivateSmallSliderAfterDelay");
    }

    private IEnumerator ActivateSmallSliderAfterDelay()
    {
        // Uses real time, so the delay is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(DELAY_BEFORE_SMALL_SLIDER);
        if (LoadingGUIShowed)
        {
            ChooseActiveSlider(false);
        }
    }
}
