/*
 * Runs the in-app store screen and carries out purchases. Purchase metadata is loaded from a
 * bundled JSON asset, and every product with a nonzero tier is registered with Unity IAP. Products
 * are shown one at a time, with swipe and button navigation. Energy packs are granted through
 * Rewards as soon as the store reports payment. A paid pack's receipt goes to a platform-specific
 * server endpoint, and a tier-0 pack is requested as a gift. In both cases the speeches and images
 * the server returns are then downloaded. The download steps poll the registered content
 * repositories until none is busy, and re-request missing files after timeouts. currentProduct is
 * shared state: ShowDlc and BuyEnergy set it, and the store callbacks read it later, so it must
 * still name the bought product when they run.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using System;
using UniRx.Async;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

/// <summary>
/// Singleton store controller that is persistable and acts as the Unity IAP listener, so Unity IAP
/// calls OnInitialized, ProcessPurchase and OnPurchaseFailed on it.
/// </summary>
public class CardsAppPurchaseController : Persistable, IManagerDownloadRepositories, IStoreListener
{
    [SerializeField] private GameObject window;
    [SerializeField] private TextAsset textAsset;
    [SerializeField] private PurchaseListView purchaseListView;
    [SerializeField] private ResourceImage dlcImage;
    [SerializeField] private List<DeckImage> decksForProduct;
    [SerializeField] private Text descriptionDlc;
    [SerializeField] private Text nameDlc;
    [SerializeField] private GameObject priceDlc;
    [SerializeField] private GameObject energyPurchasePage;
    [SerializeField] private List<GameObject> energyBaloons;
    [SerializeField] private List<Slider> baloonsSliders;

    [SerializeField] private Window waitingWindow;
    [SerializeField] private Button purchasingButton;
    [SerializeField] private Text purchasingButtonTitle;
    [SerializeField] private SwipeDetector swipeDetector;
    /// <summary>
    /// Inspector switch: while false, Show and every buy path open the unavailable-store message
    /// instead of proceeding.
    /// </summary>
    [SerializeField] private bool isPurchaseAvailable;
    [SerializeField] protected WindowInformation noConnectionServerWindow;
    [SerializeField] protected InformationWindowTextConfig noConnectionServerTextConfig;
    [SerializeField] private InformationWindowTextConfig unavailableTextConfig;

    /// <summary>
    /// Localization keys, resolved through GetLocalization for the purchase button title.
    /// </summary>
    private const string PURCHASED_GOODS_INFO = "interface_label_331";
    private const string NON_PURCHASED_GOODS_INFO = "interface_label_323";
    private const string RECEIVED_DLC_ID = "interface_label_350";
    private const string DLC = "/game/dlc/";
    /// <summary>
    /// Server routes for receipt validation; RequestDlcAfterPurchase picks between the two by
    /// runtime platform.
    /// </summary>
    private const string PURCHASE_DLC_URL_ANDROID = "/game/purchase/android";
    private const string PURCHASE_DLC_URL_IOS = "/game/purchase/ios";
    private const string GET_GIFT = "/game/dlc/gift";
    private const string SPEECH = "speech";

    /// <summary>
    /// Polling interval for download waits. WaitLoadingContent polls every 3000 ms, so
    /// TIMEOUT_COEFFICIENT polls (about 183 s) count as one timeout round.
    /// </summary>
    public const int MILLISECONDS_TIMEOUT = 3000;
    public const int TIMEOUT_COEFFICIENT = 60;

    public static CardsAppPurchaseController Instance { get; private set; }
    /// <summary>
    /// Product id on display or being bought. The store callbacks read it instead of the id carried
    /// by the event.
    /// </summary>
    public string currentProduct { get; private set; }
    public bool PurchaseWindowIsShowed { get { return window.activeSelf; } }

    private Action callbackAfterInitMarket;
    private IStoreController storeController;
    private List<IUploadedContentRepository> uploadedContentRepository = new List<IUploadedContentRepository>();

    private string externalPath;
    public override string Path => externalPath;
    public override TextAsset TextAsset => textAsset;
    public override MongoDbData PersistentData { get; }
    /// <summary>
    /// Remote address of the purchase data: the DLC route followed by the first item of the main
    /// product from authorization.
    /// </summary>
    public override string Url => DLC + Authorization.AuthorizationController.Instance.MainProduct.Item1;

	/// <summary>
	/// Maps an energy-pack product id to the amount of energy it grants. Membership here makes a
	/// product Consumable in InitializePurchasing and sends it down the energy branch in ShowDlc
	/// and ProcessPurchase.
	/// </summary>
	public readonly Dictionary<string, int> energyPurchase = new Dictionary<string, int>() 
	{
		{ "energy_pack", 30 }, 
		{ "energy_pack_extra", 750 }, 
		{ "extra_energy_pack", 750 }
	};
    
    /// <summary>
    /// Purchase metadata keyed by product id. ShowDlc and BuyProductByProductID index it directly,
    /// so a missing id throws KeyNotFoundException there.
    /// </summary>
    public Dictionary<string, PurchaseData> PurchasesData { get; private set; } = new Dictionary<string, PurchaseData>();

    public override void SetJson()
    {
        // Serializes the whole purchase dictionary into the persisted JSON buffer.
        _json = JsonConvert.SerializeObject(PurchasesData);
    }

    public override void Load()
    {
        Parse(TextAsset.text);
    }

    public override void Parse(string json)
    {
        // A null or empty string is ignored, which leaves the previous dictionary in place rather
        // than clearing it.
        if (!string.IsNullOrEmpty(json))
        {
            base.Parse(json);
            PurchasesData = JsonConvert.DeserializeObject<Dictionary<string, PurchaseData>>(json);
        }
    }

    #region InitMarket

    private void Awake()
    {
        // Keeps the first instance. A later duplicate destroys its own GameObject, but the rest of
        // Awake still runs for it.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        DisableUnityAnalytics();
    }

    /// <summary>
    /// Order matters: the repositories are registered first, then Load fills PurchasesData, which
    /// InitializePurchasing needs in order to know which products to register.
    /// </summary>
    private void Start()
    {
        SubscribeFactsAndTests();
        Load();
        SetSwipesActions();

        InternetChecker.CheckInternetWithCallback(
            (bool internetConnect) =>
            {
                if (internetConnect)
                {
                    DownLoad();
                    InitializePurchasing();
                }
                else
                {
                    // With no connection, the store is not initialized here;
                    // InitMarketAfterConnectInternet is subscribed to TimeChecker.UpdatedTime
                    // instead.
                    TimeChecker.UpdatedTime += InitMarketAfterConnectInternet;
                }
            }, null);
    }

    private void SubscribeFactsAndTests()
    {
        // Facts and tests become the repositories whose DownloadingProcessExecuting and
        // LoadingContentCount drive every download wait below.
        AddUploadedContentRepository(FactsController.Instance);
        AddUploadedContentRepository(TestsRepository.Instance);
    }

    public void AddUploadedContentRepository(IUploadedContentRepository managedContent)
    {
        uploadedContentRepository.Add(managedContent);
    }

    public override void DownLoad()
    {
    }

    private void InitMarketAfterConnectInternet()
    {
    }

    private void DisableUnityAnalytics()
    {
        // Turns off Unity Analytics, device stats and performance reporting for the whole app.
        Analytics.enabled = false;
        Analytics.deviceStatsEnabled = false;
        PerformanceReporting.enabled = false;
    }

    private void GetInfoFromMarketForPurchases()
    {
        List<string> purchasesForRemove = new List<string>();

        foreach (PurchaseData dlc in PurchasesData.Values)
        {
        }

        foreach (string idForRemove in purchasesForRemove)
        {
            PurchasesData.Remove(idForRemove);
        }
    }

    #endregion

    public void ShowDlc(string idDlc, string nameDlc, string description, string path, string price)
    {
        // Turns off the thumbnail highlight of the product shown before, provided it is still in
        // the list view.
        if (!string.IsNullOrEmpty(currentProduct) && purchaseListView.purchaseGuis.ContainsKey(currentProduct))
        {
            purchaseListView.purchaseGuis[currentProduct].SetStateThumbNail(false);
        }

        currentProduct = idDlc;
        ProductState state = ProductState.NonPurchased;

        if (energyPurchase.ContainsKey(idDlc))
        {
            // Any energy id containing extra shows every balloon full. For example, energy_pack
            // shows only the first balloon, with its slider at 0.35.
            bool purchasesWithExtraEnergy = idDlc.Contains("extra");

            DisableDecks();
            dlcImage.gameObject.SetActive(false);
            energyPurchasePage.SetActive(true);

            // Energy packs are consumable, so the button always stays buyable with the
            // NonPurchased title.
            SetPurchasedButtonState(state);
            if (purchasesWithExtraEnergy)
            {
                EnergyBaloonsManage(true);
            }
            else
            {
                EnergyBaloonsManage(false);
                energyBaloons.First().SetActive(true);
                this.baloonsSliders.First().value = 0.35f;
            }
        }
        else
        {
            energyPurchasePage.SetActive(false);
            dlcImage.gameObject.SetActive(true);
            dlcImage.SetImage(path);

            EnableDeckForProduct(idDlc);

            // A pack counts as Purchased when the repository already owns it or a purchase or gift
            // in this session flagged purchasingProduct. Otherwise a tier-0 pack is a Gift, and
            // any other pack is NonPurchased.
            state = DLCsRepository.Instance.MyDLCs.Contains(currentProduct)
                || PurchasesData[currentProduct].purchasingProduct ? ProductState.Purchased :
                PurchasesData[currentProduct].tier == 0 ? ProductState.Gift : ProductState.NonPurchased;
            SetPurchasedButtonState(state);
        }

        descriptionDlc.text = LanguageControl.languagecontrol.GetbyIndex(description);
        this.nameDlc.text = LanguageControl.languagecontrol.GetbyIndex(nameDlc);
        // An empty price hides the price object, yet its text is still set; a price of 99 shows as
        // "99 р".
        priceDlc.SetActive(!string.IsNullOrEmpty(price));
        priceDlc.GetComponentInChildren<Text>(true).text = $"{price} р";
    }

    private void EnableDeckForProduct(string idDlc)
    {
        // Deck slot i shows tag i of the pack's tags. Slots beyond the tag count, or all slots
        // when there are no tags, are hidden. For example, 5 slots and 3 tags give 3 visible
        // decks.
        List<string> tagsOfDlc = FactsController.Instance.AllTagsInDlc(idDlc);

        for (int i = 0; i < decksForProduct.Count; i++)
        {
            if (i >= decksForProduct.Count)
            {
                break;
            }

            if (tagsOfDlc == null || i >= tagsOfDlc.Count)
            {
                decksForProduct[i].gameObject.SetActive(false);
                continue;
            }

            decksForProduct[i].gameObject.SetActive(true);
            decksForProduct[i].SetImage(tagsOfDlc[i]);
        }
    }

    private void DisableDecks()
    {
        foreach (DeckImage deckImage in decksForProduct)
        {
            deckImage.gameObject.SetActive(false);
        }
    }

    private void SetPurchasedButtonState(ProductState state)
    {
        // Only Purchased makes the button non-interactable. Gift keeps it clickable so that
        // BuyProduct can route it to GetGiftsDlc.
        switch (state)
        {
            case ProductState.Purchased:
                purchasingButton.interactable = false;
                purchasingButtonTitle.text = PURCHASED_GOODS_INFO.GetLocalization();
                break;
            case ProductState.NonPurchased:
                purchasingButton.interactable = true;
                purchasingButtonTitle.text = NON_PURCHASED_GOODS_INFO.GetLocalization();
                break;
            case ProductState.Gift:
                purchasingButton.interactable = true;
                purchasingButtonTitle.text = RECEIVED_DLC_ID.GetLocalization();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Starts with an empty delegate, so Invoke in ProcessPurchase never runs on a null event.
    /// </summary>
    public static event QuestController.SideQuestEventHandler SideQuestEvent = delegate { };

    public void ShowNextPurchase()
    {
        AudioManager.ClickSound();

        List<string> dlcsId = purchaseListView.purchaseGuis.Keys.ToList();

        // Wraps around: from the last key it goes back to the first. If currentProduct is not
        // among the keys, FindIndex gives -1 and the next index 0 shows the first product.
        int indexCurrentPurchase = dlcsId.FindIndex(key => key == currentProduct);
        int nextIndex = indexCurrentPurchase + 1;

        if (nextIndex > purchaseListView.purchaseGuis.Count - 1)
        {
            purchaseListView.purchaseGuis[dlcsId.First()].ShowPurchase();
            purchaseListView.MoveContentWindow(0);
        }
        else
        {
            purchaseListView.purchaseGuis[dlcsId[nextIndex]].ShowPurchase();
            purchaseListView.MoveContentWindow(nextIndex);
        }
    }

    private void EnergyBaloonsManage(bool maximumEnergy)
    {
        // Assumes baloonsSliders has at least as many entries as energyBaloons. Every slider is
        // set full, whatever the flag.
        for (int i = 0; i < energyBaloons.Count; i++)
        {
            energyBaloons[i].SetActive(maximumEnergy);
            baloonsSliders[i].value = 1;
        }
    }

    public void ShowPrevPurchase()
    {
        AudioManager.ClickSound();

        List<string> dlcsId = purchaseListView.purchaseGuis.Keys.ToList();

        // Mirror of ShowNextPurchase. From index 0, or from an unknown product (-1 becomes -2), it
        // wraps to the last key and scrolls to the last position.
        int indexCurrentPurchase = dlcsId.FindIndex(key => key == currentProduct);
        int prevIndex = indexCurrentPurchase - 1;

        if (prevIndex < 0)
        {
            purchaseListView.purchaseGuis[dlcsId.Last()].ShowPurchase();
            purchaseListView.MoveContentWindow(purchaseListView.purchaseGuis.Count - 1);
        }
        else
        {
            purchaseListView.purchaseGuis[dlcsId[prevIndex]].ShowPurchase();
            purchaseListView.MoveContentWindow(prevIndex);
        }
    }

    protected void SetSwipesActions()
    {
        // A right swipe shows the previous product and a left swipe the next one.
        SwipeDetector.SetRightLeftSwipe(swipeDetector, ShowPrevPurchase, ShowNextPurchase);
    }

    public void InitializePurchasing()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Tier-0 products are gifts served by the server and never registered with the store, so
        // the store controller has no entry for them.
        foreach (PurchaseData purchase in PurchasesData.Values.Where(purchase => purchase.tier != 0))
        {
            builder.AddProduct(purchase._id, energyPurchase.ContainsKey(purchase._id) ? ProductType.Consumable : ProductType.NonConsumable);
        }

        // Asynchronous: the result arrives later in OnInitialized or OnInitializeFailed, and until
        // then storeController stays null.
        UnityPurchasing.Initialize(this, builder);
    }

    public async void Show()
    {
        // Logs the market entry, hides the decks and theme window and pauses, all before the
        // availability check. When the store is unavailable, only the message window shows and the
        // pause remains until Hide.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Market");
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        ThemeViewController.Instance.HidePurchaseWindow();
        PauseController.instance.Pause();

        if (TryShowUnavailableStore())
        {
            return;
        }

        window.SetActive(true);
    }

    public void Hide()
    {
        // Reverses Show: logs the exit, restores the decks window, unpauses, and closes both the
        // store window and the message window.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Market");
        ContentController.Instance.SetActiveDecksAndThemeWindow(true);
        PauseController.instance.UnPause();
        window.SetActive(false);
        noConnectionServerWindow.Hide();
    }

    private bool TryShowUnavailableStore()
    {
        // Returns true when it has shown the unavailable message, which tells the caller to stop.
        if(isPurchaseAvailable)
        {
            return false;
        }

        noConnectionServerWindow.Show(unavailableTextConfig);
        return true;
    }

    public void BuyEnergy(int energy) 
	{ 
		// Reverse lookup by amount: energy must equal one of the dictionary values, or FindIndex
		// gives -1 and the indexer throws. With two entries at 750, FindIndex returns the first,
		// so 750 selects energy_pack_extra.
		currentProduct = energyPurchase.Keys.ToList()[energyPurchase.Values.ToList().FindIndex(quantity => quantity == energy)]; 
		BuyProductByProductID(currentProduct);
    }
    
    /// <summary>
    /// Метод покупки товара по ID
    /// </summary>
    public void BuyProduct()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.PurchaseProduct, currentProduct);
        AudioManager.ClickSound();
        BuyProductByProductID(currentProduct);
    }

    private void BuyProductByProductID(string productId)
    {
        // The waiting window opens only after the availability check and closes on every branch,
        // either here or in the store callbacks.
        if(TryShowUnavailableStore())
        {
            return;
        }

        waitingWindow.Show();
        InternetChecker.CheckInternetWithCallback(
            (bool internetConnect) =>
            {
                if (internetConnect)
                {
                    // Gift packs skip the store and are claimed from the server. Paid products
                    // need the store to have finished initializing.
                    if (PurchasesData[productId].tier == 0)
                    {
                        waitingWindow.Hide();
                        GetGiftsDlc(productId);
                    }
                    else if (storeController == null)
                    {
                        Debug.LogError("Not init store! Impossible buy product: " + productId);
                        waitingWindow.Hide();
                    }
                    else
                    {
                        Product product = storeController.products.WithID(productId);
                        // A product that is unknown to the store or not purchasable is reported as
                        // ProductUnavailable; the failure handler hides the waiting window and
                        // logs the event.
                        if (product != null && product.availableToPurchase)
                        {
                            storeController.InitiatePurchase(product);
                        }
                        else
                        {
                            // The product may be null here; OnPurchaseFailed only records the
                            // reason and the id of currentProduct.
                            OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                        }
                    }
                }
                else
                {
                    waitingWindow.Hide();
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.UnSuccessfulPurchase, currentProduct,
                            new FailedPurchasingEventDetails("No Internet Connect"));
                }
            }, null);
            
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Saved for BuyProductByProductID, which refuses purchases while this is still null.
        storeController = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// The store has been paid: energy is given at once, a pack's receipt goes to the server,
    /// whose check decides whether its content is sent.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        waitingWindow.Hide();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.SuccessfulPurchase, currentProduct);
        SideQuestEvent.Invoke(QuestController.EventSideQuestType.PurchaseDlc, null);
        // Energy is granted locally. Any other product sends its store receipt, parsed into
        // ReceiptFull, to the server, which answers with the content to download.
        if (energyPurchase.ContainsKey(currentProduct))
        {
            Rewards.Instance.EnergyRewardShow(energyPurchase[currentProduct], EnergyRewardType.OtherSources);
        }
        else
        {
            RequestDlcAfterPurchase(new PurchaseRequest(currentProduct, JsonUtility.FromJson<ReceiptFull>(args.purchasedProduct.receipt)), StartDownloadDlcContent);
        }

        // Complete tells Unity IAP the transaction is finished, so it is not redelivered on the
        // next launch, whatever the server answers.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        waitingWindow.Hide();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.UnSuccessfulPurchase, currentProduct,
                new FailedPurchasingEventDetails(failureReason.ToString()));
    }

    private void RequestDlcAfterPurchase(PurchaseRequest request, 
        Action<Dictionary<string, PurchaseSpeechesImages>> callback)
    {
        // The receipt is posted to the iOS route on iPhone and to the Android route on every other
        // platform.
        string url = Application.platform == RuntimePlatform.IPhonePlayer ? PURCHASE_DLC_URL_IOS : PURCHASE_DLC_URL_ANDROID;
        string json = JsonUtility.ToJson(request);

        Statistics.statistics.SendInThreadPool<PurchaseMapResponse>(new Statistics.ApiCall<PurchaseMapResponse>(url, Statistics.HttpMethod.POST, json,
            response =>
            {
                // On success, the response content maps each granted DLC id to its speeches and
                // images. On failure the error message is only logged, and no download starts.
                callback.Invoke(response.content);
            },
            (response, status) =>
            {
                Debug.LogError(LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(response.details)));
            }));

    }

    private async void StartDownloadDlcContent(Dictionary<string, PurchaseSpeechesImages> res)
    {
        ThemeViewController.Instance.HidePurchaseWindow();
        // Each completed pack purchase also grants 50 energy.
        Rewards.Instance.EnergyRewardShow(50, EnergyRewardType.OtherSources);

        await UniTask.Yield();

        List<string> dlcs = new List<string>();

        foreach (string dlc in res.Keys)
        {
            // Packs the repository already owns are logged and skipped. Each new one is flagged
            // purchasingProduct, so ShowDlc treats it as Purchased from now on.
            if (!DLCsRepository.Instance.MyDLCs.Contains(dlc))
            {
                dlcs.Add(dlc);

                if (PurchasesData.ContainsKey(dlc))
                {
                    PurchasesData[dlc].purchasingProduct = true;
                }
            }
            else
            {
                Debug.LogError("DLC: " + dlc + " PURCHASED BEFORE");
            }
        }

        // Waits for any running repository download to finish before starting, so the loading
        // counts below cover only this purchase.
        while (uploadedContentRepository.Any(content => content.DownloadingProcessExecuting))
        {
            await UniTask.Delay(MILLISECONDS_TIMEOUT);
        }

        Debug.Log("Purchase Dlcs Count: " + res.Keys.Count);

        PictureRepository.Instance.FillWaitingForUpdate();
        SoundResourceLoader.Instance.FillWaitingForUpdate();

        foreach (string dlc in dlcs)
        {
            if (!purchaseListView.purchaseGuis.ContainsKey(dlc))
            {
                Debug.LogError("DLC: " + dlc + " BAD INITIALIZATION OR MOTHERFUCKING GOOGLE PLAY THROWS PRICK");
            }
            else
            {
                purchaseListView.purchaseGuis[dlc].ShowGiftMarker(false);
            }

            Debug.Log("LOADING DLC: " + dlc);

            // Repositories are prepared and the loading GUI is labelled with currentProduct, not
            // with the loop variable.
            uploadedContentRepository.ForEach(content => content.PrepareLoadConentFromDLC(currentProduct));

            int contentCount = uploadedContentRepository.Select(content => content.LoadingContentCount).Sum();

            PurchaseLoadingGUI.Instance.StartLoading(contentCount, currentProduct, false);

            Debug.Log("START LOADING SPEECHES FOR DLC: " + dlc);

            Debug.Log("SPEECHES_FOR_DOWNLOAD_COUNT: " + res[dlc].speeches.Count);
            Debug.Log("IMAGES_FOR_DOWNLOAD_COUNT: " + res[dlc].images.Count);

            SoundResourceLoader.Instance.DownloadWaitingForUpdateSpeeches(res[dlc].speeches, LanguageControl.languagecontrol.Language);

            Debug.Log("FILTER PICTURES FOR DLC: " + dlc);

            // Drops images already present in the bundled picture list or the loaded picture list,
            // so only new ones are requested.
            List<Pair> imagesList = res[dlc].images.Where(
                image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key)
                && !PictureRepository.Instance.PictureList.Dictionary.ContainsKey(image.Key)).ToList();

            Debug.Log("resImageList " + res[dlc].images.Count);
            Debug.Log("imagesListAfterFilter " + imagesList.Count);

            Debug.Log("START LOADING IMAGES FOR DLC: " + dlc);

            PictureRepository.Instance.DownloadPictures(imagesList, 10);

            // Copies of the lists are passed, so retries inside the wait cannot change the
            // response. A failed pack is logged and the loop moves on to the next one.
            if (!await WaitLoadingContent(new List<Pair>(res[dlc].speeches), new List<Pair>(imagesList)))
            {
                Debug.Log("Failed download dlc content: " + dlc);
                continue;
            }

            Debug.Log("Done download dlc content: " + dlc);
        }

        // The loading GUI is closed once, after all packs, whether each one succeeded or not.
        PurchaseLoadingGUI.Instance.FinishLoading();

        Debug.Log("Done download allDlc content for current purchase");
    }

    private void LoadingContent()
    {
        // Reloads the content of every owned DLC at once. It returns early when there are none,
        // before any loading GUI is shown.
        List<string> DLCs = DLCsRepository.Instance.MyDLCs.ToList();

        Debug.Log("My purchase dlc: " + DLCs.Count);

        if (DLCs.Count < 1)
        {
            return;
        }

        uploadedContentRepository.ForEach(content => content.AddLoadingContentByDLC(DLCs));

        SoundResourceLoader.Instance.FillWaitingForUpdate();
        SoundResourceLoader.Instance.DownloadSpeechesByDlcList(DLCs);

        PictureRepository.Instance.Proceed();
        // Polling starts half a second later, which gives the repositories time to register their
        // pending loads.
        Invoke(nameof(CheckDownloadingContent), 0.5f);
    }

    /// <summary>
    /// Same scheme as WaitLoadingContent, but each poll waits 6000 ms, so one timeout round is
    /// about 366 s. On each timeout it re-requests speeches for the union of DLC ids still loading,
    /// and pictures through Proceed.
    /// </summary>
    private async void CheckDownloadingContent()
    {
        int contentCount = uploadedContentRepository.Select(content => content.LoadingContentCount).Sum();

        PurchaseLoadingGUI.Instance.StartLoading(contentCount, "", true);

        int timeOutCount = 0;
        int limitOfAttempts = 10;
        
        while (uploadedContentRepository.Any(content => content.DownloadingProcessExecuting))
        {
            await UniTask.Delay(MILLISECONDS_TIMEOUT * 2);

            if (++timeOutCount > TIMEOUT_COEFFICIENT)
            {
                // On the tenth timeout it gives up by returning, so FinishLoading is not called on
                // that path.
                if (--limitOfAttempts == 0)
                {
                    Debug.LogError("Failed to load content in 10 attempts. The download will be aborted");
                    return;
                }

                Debug.LogError("Timeout. Try reDownLoad content in SettingsController");

                uploadedContentRepository.ForEach(content => content.CheckContentLoadingAll());
                
                if (uploadedContentRepository.All(content => !content.DownloadingProcessExecuting))
                {
                    break;
                }

                List<string[]> contentDLCList = uploadedContentRepository.Select(
                    content => content.GetLoadingContentDLC()).Distinct().ToList();

                List<string> unionDLCWaitingForDownload = uploadedContentRepository.SelectMany(
                    content => content.GetLoadingContentDLC()).Distinct().ToList();

                SoundResourceLoader.Instance.DownloadSpeechesByDlcList(unionDLCWaitingForDownload);

                PictureRepository.Instance.Proceed();

                timeOutCount = 0;
            }
        }

        PurchaseLoadingGUI.Instance.FinishLoading();
    }

    public void GetGiftsDlc(string id)
    {
        // The request carries the pack id and the current language name.
        string json = JsonUtility.ToJson(new GiftRequest(id, LanguageControl.languagecontrol.Language.ToString()));

        Statistics.statistics.SendInThreadPool<PurchaseResponce>(new Statistics.ApiCall<PurchaseResponce>(GET_GIFT, Statistics.HttpMethod.POST, json,
        response =>
        {
            SetPurchasedButtonState(ProductState.Purchased);
            // The gift marker stays on only if some other tier-0 pack, not yet owned, is still
            // left to claim.
            ContentController.Instance.ShowGiftMarker(
                PurchasesData.Values.Any(value =>
                value._id != currentProduct &&
                value.tier == 0 &&
                !DLCsRepository.Instance.MyDLCs.Contains(value._id)
                ));
            StartDownloadGiftContent(response);
        },
        (resp, status) =>
        {
            Debug.LogError(LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(resp.details)));
        }));
    }

    private async void StartDownloadGiftContent(PurchaseResponce res)
    {
        // Returns before any UI change if the repository already owns the pack, so the same gift
        // is not downloaded twice.
        if (DLCsRepository.Instance.MyDLCs.Contains(currentProduct))
        {
            Debug.LogError("DLC: " + currentProduct + " PURCHASED BEFORE");
            return;
        }

        ThemeViewController.Instance.HidePurchaseWindow();
        purchaseListView.purchaseGuis[currentProduct].ShowGiftMarker(false);

        // Flags the pack as purchased for this session, which ShowDlc then reports as Purchased.
        PurchasesData[currentProduct].purchasingProduct = true;

        await UniTask.Yield();

        while (uploadedContentRepository.Any(content => content.DownloadingProcessExecuting))
        {
            await UniTask.Delay(MILLISECONDS_TIMEOUT);

            int loadingProcessCount = uploadedContentRepository.Select(content => content.LoadingContentCount).Sum();

            Debug.Log($"Loading Process Count: {loadingProcessCount}");
        }

        uploadedContentRepository.ForEach(content => content.PrepareLoadConentFromDLC(currentProduct));

        var contentCount = uploadedContentRepository.Select(content => content.LoadingContentCount).Sum();

        PurchaseLoadingGUI.Instance.StartLoading(contentCount, currentProduct, false);

        SoundResourceLoader.Instance.FillWaitingForUpdate();
        PictureRepository.Instance.FillWaitingForUpdate();

        SoundResourceLoader.Instance.DownloadWaitingForUpdateSpeeches(res.speeches, LanguageControl.languagecontrol.Language);

        // Unlike the paid path, this check looks for images in the bundled list and on disk
        // through PictureExistHdd.
        List<Pair> imagesList = res.images.Where(
            image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key)
            && !PictureRepository.Instance.PictureExistHdd(image.Key)).ToList();

        Debug.LogWarning("resImageList " + res.images.Count);
        Debug.LogWarning("imagesListAfterFilter " + imagesList.Count);

        PictureRepository.Instance.DownloadPictures(imagesList, 10);

        // The unfiltered lists are given for retries, and the result is not checked, so
        // FinishLoading runs after success and failure alike.
        await WaitLoadingContent(res.speeches, res.images);

        PurchaseLoadingGUI.Instance.FinishLoading();

        Debug.Log("Done download dlc content: " + currentProduct);
    }

    /// <summary>
    /// Returns true when all repositories go idle, or when a timeout check finds them idle. It
    /// returns false on the tenth timeout, after roughly 10 × 61 polls of 3 s, about 30 minutes.
    /// Each earlier timeout triggers one re-download of the missing files.
    /// </summary>
    private async UniTask<bool> WaitLoadingContent(List<Pair> speeches, List<Pair> images)
    {
        int timeOutCount = 0;
        int limitOfAttempts = 10;

        while (uploadedContentRepository.Any(content => content.DownloadingProcessExecuting))
        {
            await UniTask.Delay(MILLISECONDS_TIMEOUT);

            int loadingProcessCount = uploadedContentRepository.Select(content => content.LoadingContentCount).Sum();

            Debug.Log($"Loading Process Count: {loadingProcessCount}");

            if (++timeOutCount > TIMEOUT_COEFFICIENT)
            {
                if (--limitOfAttempts == 0)
                {
                    Debug.LogError("Failed to load content in 10 attempts. The download will be aborted " + currentProduct);
                    return false;
                }

                Debug.LogError("Timeout. Try reDownLoad content: " + currentProduct);

                // breakFlag is true when the recheck found every repository idle, which ends the
                // wait as a success.
                ReDownloadContentAfterTimeout(speeches, images, out bool breakFlag);

                timeOutCount = 0;

                if (breakFlag)
                {
                    break;
                }
            }
        }

        return true;
    }

    private void ReDownloadContentAfterTimeout(List<Pair> resSpeeches, List<Pair> resImages, out bool downloadContent)
    {
        // Asks every repository to recheck its loading state before deciding anything. If they are
        // all idle afterwards, there is nothing to re-download.
        uploadedContentRepository.ForEach(content => content.CheckContentLoadingAll());

        if (uploadedContentRepository.All(content => !content.DownloadingProcessExecuting))
        {
            downloadContent = true;
            return;
        }

        downloadContent = false;

        // Only speeches missing from both bundled resources and disk, for the current language,
        // are requested again.
        List<Pair> resSpeechList = resSpeeches.Where(speech => !SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(speech.Key, LanguageControl.languagecontrol.Language)).ToList();

        Debug.Log("resSoundsList " + resSpeeches.Count);
        Debug.Log("soundsListAfterFilter " + resSpeechList.Count);

        SoundResourceLoader.Instance.DownloadWaitingForUpdateSpeeches(resSpeechList, LanguageControl.languagecontrol.Language);

        // Images are filtered the same way, against the bundled picture list and the disk, before
        // being downloaded again.
        List<Pair> resImageList = resImages.Where(image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key) && !PictureRepository.Instance.PictureExistHdd(image.Key)).ToList();

        Debug.Log("resImageList " + resImages.Count);
        Debug.Log("imagesListAfterFilter " + resImageList.Count);

        PictureRepository.Instance.DownloadPictures(resImageList, 10);
    }
}
