/*
 * Runs in-app purchases: it fetches the DLC catalog from the game server into purchaseDictionary,
 * registers the paid entries with Unity IAP, and shows one catalog entry at a time on a detail
 * page. Entries with tier 0 are gifts claimed through a server request; other entries go through
 * the store, and ProcessPurchase routes a result to an energy reward (consumable) or to a
 * purchased flag (non-consumable). currentProduct is shared state: ShowDlc and BuyEnergy set it,
 * and the purchase callbacks, gift handlers and download logging read it. Startup order matters:
 * GetDlc fills the dictionary before InitializePurchasing builds the product list, and market data
 * is read only after OnInitialized stores the controller. Gift content (facts, tests, speeches,
 * images) is downloaded with polling and timed retries.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UniRx.Async;
using System.Globalization;

/// <summary>
/// Acts as a scene singleton and as the IStoreListener handed to UnityPurchasing.Initialize, so
/// Unity IAP reports initialization, purchases and failures back to this object.
/// </summary>
public class PurchaseController : MonoBehaviour, IStoreListener
{
     #region SERIALIZED FIELDS

    [SerializeField]
    private PurchaseListView purchaseListView;

    /// <summary>
    /// Main DLC picture on the detail page; ShowDlc hides it for energy packs.
    /// </summary>
    [SerializeField] 
    private ResourceImage dlcImage;
    /// <summary>
    /// Slots filled by position with one deck image per tag of the shown DLC; slots beyond the tag
    /// count are hidden.
    /// </summary>
    [SerializeField]
    private List<ResourceImage> decksForProduct;
    [SerializeField] 
    private Text descriptionDlc;
    [SerializeField] 
    private Text nameDlc;
    /// <summary>
    /// Price label container; ShowDlc hides it when the shown entry is an unclaimed gift.
    /// </summary>
    [SerializeField]
    private GameObject priceDlc;
   

     
    [SerializeField]
    private GameObject energyPurchasePage;
    /// <summary>
    /// Read by index together with baloonsSliders, so EnergyBaloonsManage needs baloonsSliders to
    /// have at least as many entries as this list.
    /// </summary>
    [SerializeField]
    private List<GameObject> energyBaloons;
    [SerializeField]
    private List<Slider> baloonsSliders;

    [SerializeField]
    private Window waitingWindow;

    [SerializeField]
    private Button purchasingButton;
    [SerializeField]
    private SwipeDetector swipeDetector;
    
    #endregion

    #region CONSTS

    /// <summary>
    /// Localization keys resolved through GetbyIndex for the three purchase-button captions picked
    /// in SetPurchasedButtonState.
    /// </summary>
    private const string PURCHASED_GOODS_INFO = "interface_label_331";
    private const string NON_PURCHASED_GOODS_INFO = "interface_label_323";
    private const string RECEIVED_DLC_ID = "interface_label_350";

    /// <summary>
    /// Server paths appended to BASE_URL; GetDlc also appends the product name to the catalog path.
    /// </summary>
    private const string DLC = "/game/dlc/";
    private const string PURCHASE_DLC_URL_ANDROID = "/game/purchase/android";
    private const string PURCHASE_DLC_URL_IOS = "/game/purchase/ios";
    private const string GET_GIFT = "/game/dlc/gift";

    private const string SPEECH = "speech";

    /// <summary>
    /// Starts with an empty handler, so the Invoke in OnSuccessBuyProduct does not throw when no
    /// subscriber has been added.
    /// </summary>
    public static event QuestController.SideQuestEventHandler SideQuestEvent = (a, b) => {};

    /// <summary>
    /// Poll interval in milliseconds while waiting for fact and test downloads.
    /// </summary>
    public const int MILLISECONDS_TIMEOUT = 3000;

    /// <summary>
    /// Number of polls before WaitLoadingContent treats a wait as timed out: 60 polls of 3000 ms is
    /// about 180 s.
    /// </summary>
    public const int TIMEOUT_COEFFICIENT = 60;

    #endregion
    
   
    #region PRIVATE FIELDS

    /// <summary>
    /// Energy pack ids mapped to the energy they grant. Membership in this map also registers the
    /// id as Consumable, picks the energy page in ShowDlc and routes a purchase to
    /// OnPurchaseConsumable.
    /// </summary>
    public readonly  Dictionary<string,int> energyPurchase  = new Dictionary<string, int> ()
    {
        { "energy_pack", 30},
        { "energy_pack_extra",  750},
        { "extra_energy_pack", 750},
    };
	/// <summary>
	/// Catalog keyed by DLC id, filled by GetDlc. GetInfoFromMarketForPurchases removes entries the
	/// store reports as unavailable. Most lookups index it directly, so ids passed to ShowDlc and
	/// BuyProductByProductID must be present.
	/// </summary>
	public readonly Dictionary<string, PurchaseData> purchaseDictionary = new Dictionary<string, PurchaseData>();
    /// <summary>
    /// Set only in OnInitialized; IsInitialized is true once both it and the extension provider are
    /// non-null.
    /// </summary>
    private static IStoreController StoreController; 
    private static IExtensionProvider StoreExtensionProvider;
    #endregion
    
    #region PROPERTIES

    public static PurchaseController Instance { get; private set; }

    public PurchaseListView PurchaseListView => purchaseListView;

    /// <summary>
    /// Id of the entry shown on the detail page and of the purchase in progress; null until ShowDlc
    /// or BuyEnergy first sets it.
    /// </summary>
    public string currentProduct { get; private set; } = null;

    public static bool IsInitialized
    {
        get { return StoreController != null && StoreExtensionProvider != null; }
    }
    
    #endregion

    #region MONOBEHAVIOUR

    /// <summary>
    /// The first instance claims Instance and later duplicates destroy their GameObject. Destroy is
    /// deferred, so DisableUnityAnalytics still runs for a duplicate.
    /// </summary>
    private void Awake()
    {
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
    /// Initializes the market now if the connectivity check passes. The AfterConnectInternet
    /// handler covers devices that start offline: it initializes once the connection appears and
    /// then reloads purchases. Once the store is up, later reconnects do nothing.
    /// </summary>
    private void Start()
    {
        SetSwipesActions();

        Statistics.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect) return;
                
                InitMarket();
            }, null);
        
        SaveController.Instance.AfterConnectInternet += () =>
        {
            if (!IsInitialized)
            {
                InitMarket(() =>
                {
                    SettingsController.Instance.LoadingUnLoadPurchases();
                });
            }
        };
    }

    #endregion
    
    #region PUBLIC METHODS
    
    /// <summary>
    /// Turns off Unity Analytics collection, device stats and performance reporting at startup.
    /// </summary>
    private void DisableUnityAnalytics()
    {
        UnityEngine.Analytics.Analytics.enabled = false;
        UnityEngine.Analytics.Analytics.deviceStatsEnabled = false;
        UnityEngine.Analytics.PerformanceReporting.enabled = false;
    }

    /// <summary>
    /// The catalog must load first, because InitializePurchasing registers products from
    /// purchaseDictionary. If GetDlc never calls back, the store is never initialized and callback
    /// never runs.
    /// </summary>
    public void InitMarket(Action callback = null)
    {
        GetDlc(()=>
           {
               InitializePurchasing();
               StartCoroutine(InitPurchases(callback));
           });
    }

    /// <summary>
    /// The predicate reports whether the store is still uninitialized, and the action reads
    /// StoreController.products, so the action needs OnInitialized to have run. The list view then
    /// gets only entries that have no store receipt and are not in MyDLCs.
    /// </summary>
    private IEnumerator InitPurchases(Action callback = null)
    {
        yield return new CustomWaitForBoolean(() =>
        {
            return !IsInitialized;
        }, () =>
        {
            
            GetInfoFromMarketForPurchases();
            purchaseListView.SetPurchaseData(purchaseDictionary.Values
                .Where(purchase => !purchase.purchasingProduct && !Statistics.statistics.MyDLCs.Contains(purchase._id))
                .ToList());
            callback?.Invoke();
        });
    }
    
    /// <summary>
    /// Queries only tier-nonzero entries, because only those were registered with the store
    /// builder. Ids are removed in a second loop because removing from a dictionary while
    /// enumerating its Values throws InvalidOperationException.
    /// </summary>
    private void GetInfoFromMarketForPurchases()
    {
        List<string> idsForRemove = new List<string>();
        
        foreach (var purchase in purchaseDictionary.Values.Where(purchase => purchase.tier != 0))
        {
            var productForPurchase = StoreController.products.WithID(purchase._id);
            // Invariant culture keeps '.' as the decimal separator whatever the device locale is.
            purchase.price = productForPurchase.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture);
            // A receipt on a non-consumable means the user already owns it, so
            // GetInfoFromMarketForPurchases marks it as purchased.
            purchase.purchasingProduct = productForPurchase.hasReceipt;
            if (!productForPurchase.availableToPurchase)
                idsForRemove.Add(purchase._id);
        }
        
        foreach (var id in idsForRemove)
        {
            purchaseDictionary.Remove(id);
        }
    }

    /// <summary>
    /// Fetches the catalog and adds only ids not seen before, so a repeated call keeps existing
    /// entries with their prices and purchase flags. successCallback runs only after a successful
    /// parse. On failure, an expired-session response triggers a refresh and a recursive retry; any
    /// other failure is only logged and the callback never fires.
    /// </summary>
    public async void GetDlc(Action successCallback)
    {
        string _url = Statistics.statistics.BASE_URL + DLC + Statistics.statistics.product;
        var serverResponse = await Statistics.statistics.SendApiCall(new Statistics.ApiCall(_url, Statistics.HttpMethod.GET, true));

        DlcResponse newObj = new DlcResponse();
        try
        {
            newObj = JsonUtility.FromJson<DlcResponse>(serverResponse);
            foreach(DlcData dlcData in newObj.items)
            {
                if (!purchaseDictionary.ContainsKey(dlcData.id))
                    purchaseDictionary.Add(dlcData.id, new PurchaseData(dlcData));
            }
			
            successCallback();
        }
        catch (Exception ex)
        {
            Debug.LogError("GetDlc exception " + ex.Message);
            if (Statistics.IsResponseWithExpired(serverResponse))
            {
                Statistics.statistics.RefreshAndCallback(() =>
                {
                    GetDlc(successCallback);
                });
            }
        }
    }
    
    /// <summary>
    /// Clears the highlight on the previously shown thumbnail, then fills the detail page for
    /// idDlc. Non-energy ids must be in purchaseDictionary or the lookups below throw
    /// KeyNotFoundException.
    /// </summary>
    public void ShowDlc(string idDlc,string nameDlc,string description, string path, string price)
    {
        if (!string.IsNullOrEmpty(currentProduct) && purchaseListView.purchaseGuis.ContainsKey(currentProduct))
        {
            purchaseListView.purchaseGuis[currentProduct].SetStateThumbNail(false);
        }

        currentProduct = idDlc;
        // Energy packs keep NonPurchased, because a consumable can be bought again.
        var state = ProductState.NonPurchased;
        if (energyPurchase.ContainsKey(idDlc))
        {
            DisableDecks();
            dlcImage.gameObject.SetActive(false);
            energyPurchasePage.SetActive(true);
            SetPurchasedButtonState(state);
            // Ids containing "extra" show every balloon full; the plain pack shows only the first
            // balloon at 0.35.
            if (idDlc.Contains("extra"))
            {
                EnergyBaloonsManage(true);
            }
            else
            {
                EnergyBaloonsManage(false);
                energyBaloons.First().SetActive(true);
                baloonsSliders.First().value = 0.35f;
            }
           
        }
        else
        {
            energyPurchasePage.SetActive(false);
            dlcImage.gameObject.SetActive(true);
            dlcImage.SetImage(path);
            EnableDeckForProduct(idDlc);
            // Gift (tier 0): Purchased if already in MyDLCs, else Gift. Paid: Purchased if the
            // store receipt flag is set, else NonPurchased. Example: a tier-0 entry not yet in
            // MyDLCs gives Gift, so the button reads the claim caption and the price is hidden.
            state = purchaseDictionary[currentProduct].tier == 0 ? ( Statistics.statistics.MyDLCs.Contains(currentProduct)  ? ProductState.Purchased : ProductState.Gift) : (purchaseDictionary[currentProduct].purchasingProduct ? ProductState.Purchased : ProductState.NonPurchased);
            SetPurchasedButtonState(state);
        }
        descriptionDlc.text = LanguageControl.languagecontrol.GetbyIndex(description);
        this.nameDlc.text = LanguageControl.languagecontrol.GetbyIndex(nameDlc);
        priceDlc.SetActive(!(state == ProductState.Gift));
        priceDlc.GetComponentInChildren<Text>().text = $"{price} р";
    }

    /// <summary>
    /// Fills deck slots from the DLC's tags in order. Example: 4 slots and 2 tags shows slots 0–1
    /// with those tags' deck images and hides slots 2–3. A null tag list hides every slot.
    /// </summary>
    private void EnableDeckForProduct(string idDlc)
    {
        var tagsListFromDlc = FactsController.Instance.AllTagsInDlc(idDlc);
        
        for(int i = 0; i < decksForProduct.Count; i++)
        {
            if (i >= decksForProduct.Count)
            {
                break;
            }
            
            if (tagsListFromDlc == null || i >= tagsListFromDlc.Count)
            {
                decksForProduct[i].gameObject.SetActive(false);
            }
            else
            {
                decksForProduct[i].gameObject.SetActive(true);
                decksForProduct[i].SetImage(DeckImage.DECK_PATH(tagsListFromDlc[i]));
            }
        }
    }

    private void DisableDecks()
    {
        foreach (var deck in decksForProduct)
        {
            deck.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Purchased disables the button. NonPurchased and Gift keep it clickable with different
    /// captions, and a click is routed to the store or to the gift request by tier.
    /// </summary>
    private void SetPurchasedButtonState(ProductState state)
    {
        switch (state)
        {
            case ProductState.Purchased:
                purchasingButton.interactable = false;
                purchasingButton.GetComponentInChildren<Text>().text = LanguageControl.languagecontrol.GetbyIndex(PURCHASED_GOODS_INFO);
                break;
            case ProductState.NonPurchased:
                purchasingButton.interactable = true;
                purchasingButton.GetComponentInChildren<Text>().text = LanguageControl.languagecontrol.GetbyIndex(NON_PURCHASED_GOODS_INFO);
                break;
            case ProductState.Gift:
                purchasingButton.interactable = true;
                purchasingButton.GetComponentInChildren<Text>().text = LanguageControl.languagecontrol.GetbyIndex(RECEIVED_DLC_ID);
                break;
        }
    }

    /// <summary>
    /// Moves forward in the key order of purchaseGuis and wraps around. Example: keys [a, b, c]
    /// with c shown gives index 3, which is past the end, so it shows a at position 0. If
    /// currentProduct is not found, FindIndex gives -1 + 1 = 0, which is the first entry.
    /// </summary>
    public void ShowNextPurchase()
    {
        AudioManager.instance.Play("Click");
        var productsIdList = purchaseListView.purchaseGuis.Keys.ToList();
        var index = productsIdList.FindIndex(key => key == currentProduct) + 1;
        if (index <= purchaseListView.purchaseGuis.Count - 1)
        {
            purchaseListView.purchaseGuis[productsIdList[index]].ShowPurchase();
            purchaseListView.MoveContentWindow(index);
        }
        else
        {
            purchaseListView.purchaseGuis[productsIdList.First()].ShowPurchase();
            purchaseListView.MoveContentWindow(0);
        }
    }

    /// <summary>
    /// Sets every balloon to the same visibility with a full slider; ShowDlc then adjusts the first
    /// one for the plain pack.
    /// </summary>
    private void  EnergyBaloonsManage(bool maximumEnergy)
    {
        for (var i = 0; i < energyBaloons.Count; i++)
        {
            energyBaloons[i].SetActive(maximumEnergy);
            baloonsSliders[i].value = 1;
        }
    }

    /// <summary>
    /// Mirror of ShowNextPurchase. Example: with a shown from [a, b, c], the index is -1, so it
    /// wraps to c at position 2. An id that is not found gives -2, which also picks the last entry.
    /// </summary>
    public void ShowPrevPurchase()
    {
        AudioManager.instance.Play("Click");
        var productsIdList = purchaseListView.purchaseGuis.Keys.ToList();
        var index = productsIdList.FindIndex(key => key == currentProduct) - 1;
        if (index >= 0)
        {
            purchaseListView.purchaseGuis[productsIdList[index]].ShowPurchase();
            purchaseListView.MoveContentWindow(index);
        }
        else
        {
            purchaseListView.purchaseGuis[productsIdList.Last()].ShowPurchase();
            purchaseListView.MoveContentWindow(purchaseListView.purchaseGuis.Count - 1);
        }
    }

    /// <summary>
    /// Binds the two swipe directions on swipeDetector to previous and next navigation.
    /// </summary>
    protected void SetSwipesActions()
    {
        SwipeDetector.SetRightLeftSwipe(swipeDetector, ShowPrevPurchase, ShowNextPurchase);
    }

    #endregion
    #region  BUY METHODS
    
    /// <summary>
    /// Gift entries (tier 0) are never registered with the store. Energy ids are Consumable so they
    /// can be bought repeatedly; every other paid id is NonConsumable. Initialization is
    /// asynchronous and ends in OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		var Products = purchaseDictionary.Values.Where(purchase => purchase.tier != 0);
        foreach (var purchase in Products)
        {
            if (energyPurchase.ContainsKey(purchase._id))
            {
                builder.AddProduct(purchase._id, ProductType.Consumable);
            }
            else
            {
                builder.AddProduct(purchase._id, ProductType.NonConsumable);
            }
        }

        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyEnergy(int energy)
    {
        // Finds the energy amount in Values and takes the key at the same position, since both are
        // enumerated in the same order. Example: BuyEnergy(30) finds index 0 and buys
        // "energy_pack".
        currentProduct = energyPurchase.Keys.ToList()[energyPurchase.Values.ToList().FindIndex(quantity => quantity == energy)];
        BuyProductByProductID(currentProduct);
    }
    
    /// <summary>
    /// Button handler that records the purchase attempt and plays the click before buying the
    /// product on the detail page.
    /// </summary>
    public void BuyProduct()
    {
        Statistics.statistics.AddEvent(UserEventType.EventType.PurchaseProduct, currentProduct);
        AudioManager.instance.Play("Click");
        BuyProductByProductID(currentProduct);
    }

    /// <summary>
    /// Shows the waiting window. Every branch hides it again except InitiatePurchase, where
    /// ProcessPurchase or OnFailedPurchase hides it later. productId must be in purchaseDictionary.
    /// </summary>
    public void BuyProductByProductID(string productId)
    {
        waitingWindow.Show();
        Statistics.CheckInternetWithCallback(internetConnect =>
        {
            if (internetConnect)
            {
                // Tier 0 means a free gift, claimed through the server instead of the store.
                if (purchaseDictionary[productId].tier == 0)
                {
                    waitingWindow.Hide();
                    GetGiftsDlc(productId);
                }
                else
                {
                    if (!IsInitialized)
                    {
                        Debug.LogError("Not init store! Impossible buy product: " + productId);
                        waitingWindow.Hide();
                        return;
                    }
                    
                    var product = StoreController.products.WithID(productId);
                    if (product != null && product.availableToPurchase)
                    {
                        Debug.Log($"Purchasing product: '{product.definition.id}'");
                        StoreController.InitiatePurchase(product);
                    }
                    else
                    {
                        waitingWindow.Hide();
                        // product may be null here; OnFailedPurchase reads it only through '?.'.
                        OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                    }
                }
            }
            else
            {
                Statistics.SignUp.NoInternetWindow.SetActive(true);
                waitingWindow.Hide();
                Statistics.statistics.AddEvent(UserEventType.EventType.UnSuccessfulPurchase, currentProduct, new FailedPurchasingEventDetails("No Internet Connect"));    
            }
        });
    }
    
    /// <summary>
    /// Unity IAP callback. Storing both references makes IsInitialized true and lets InitPurchases
    /// continue.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        StoreController = controller;
        StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Grants content only when the delivered id matches currentProduct; any other delivery is only
    /// logged. Returning Complete tells Unity IAP the transaction is finished, so in both cases it
    /// is not delivered again.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        waitingWindow.Hide();
        if (purchaseDictionary.Count > 0 && String.Equals(args.purchasedProduct.definition.id, currentProduct))
        {
            OnSuccessBuyProduct(args);
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'",
                args.purchasedProduct.definition.id));
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Ids in energyPurchase are handled as consumables; every other id is handled as a
    /// non-consumable.
    /// </summary>
    private void OnSuccessBuyProduct(PurchaseEventArgs args)
    {
        Statistics.statistics.AddEvent(UserEventType.EventType.SuccessfulPurchase, currentProduct);
        SideQuestEvent.Invoke(QuestController.EventSideQuestType.PurchaseDlc, null);
        if (energyPurchase.Keys.Any(purchase => purchase == currentProduct))
        {
            OnPurchaseConsumable(args);
        }
        else
        {
            OnPurchaseNonConsumable(args);
        }

    }

    /// <summary>
    /// The event records the expected new total as current energy plus the pack amount; for example
    /// 100 + 30 gives 130 for "energy_pack".
    /// </summary>
    private void OnPurchaseConsumable(PurchaseEventArgs args)
    {
        Rewards.Instance.EnergyRewardShow(energyPurchase[currentProduct], EnergyRewardType.OtherSources);
        Statistics.statistics.AddEvent(UserEventType.EventType.ReceiveEnergy, ManagerEnergy.Purchase.ToString(), 
            new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.BuyEnergy, currentProduct,
                energyPurchase[currentProduct], SaveController.Instance.Energy + energyPurchase[currentProduct]));
    }

    /// <summary>
    /// Marks the entry as owned so later ShowDlc calls and list filtering treat it as purchased,
    /// then disables the button.
    /// </summary>
    private void OnPurchaseNonConsumable(PurchaseEventArgs args)
    {
        Debug.Log($"Receipt: {args.purchasedProduct.receipt}");
        var receipt = JsonUtility.FromJson<ReceiptFull>(args.purchasedProduct.receipt);
        
        purchaseDictionary[currentProduct].purchasingProduct = true;
        SetPurchasedButtonState(ProductState.Purchased);
    }
    
    /// <summary>
    /// Shared failure path for store failures and local unavailability: it hides the waiting
    /// window, records the failure reason, notifies OnFailedPurchasing subscribers and logs.
    /// </summary>
    private void OnFailedPurchase(Product product, PurchaseFailureReason failureReason)
    {
        waitingWindow.Hide();
        Statistics.statistics.AddEvent(UserEventType.EventType.UnSuccessfulPurchase, currentProduct, new FailedPurchasingEventDetails(failureReason));
        OnFailedPurchasing?.Invoke(product, failureReason);
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product?.definition.storeSpecificId, failureReason));
    }

    /// <summary>
    /// Optional subscribers told about failed purchases; the call is null-checked, so none need to
    /// be attached.
    /// </summary>
    public System.Action<Product, PurchaseFailureReason> OnFailedPurchasing;

    /// <summary>
    /// Unity IAP failure callback. BuyProductByProductID also calls it directly when a product
    /// cannot be bought.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        OnFailedPurchase(product, failureReason);
    }
    
    /// <summary>
    /// Posts the request; a response with value "ok" hands its content map (DLC id to speeches and
    /// images) to callback. Otherwise it logs a localized message built from the error details.
    /// </summary>
    private void RequestDlcAfterPurchase(PurchaseRequest request, Action<Dictionary<string, PurchaseSpeechesImages>> callback)
    {
        string _url = "";
        string requestJson = JsonUtility.ToJson( request );

        Statistics.statistics.SendAndCallback(
            new Statistics.ApiCall(_url, Statistics.HttpMethod.POST, true, requestJson, response =>
            {
                Debug.Log("Purchase response: " + response);
                var res = JsonConvert.DeserializeObject<PurchaseMapResponse>(response);
                if (res.value == "ok")
                {
                    callback(res.content);
                    
                }
                else
                {
                    Debug.LogError(LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(
                        Statistics.DecodeResponse(response)["details"] as string)));
                }
            }));
    }

    /// <summary>
    /// Keeps only DLC ids not already in MyDLCs and marks known ones as purchased. It waits for
    /// fact and test loading already in progress, then for each new DLC queues its facts, tests,
    /// speeches and images and waits for them. A DLC that fails after all retries is skipped and
    /// the loop moves on.
    /// </summary>
    private async void StartDownloadDlcContent(Dictionary<string, PurchaseSpeechesImages> res)
    {
        ThemeViewController.Instance.HidePurchaseWindow();
        Rewards.Instance.EnergyRewardShow(50, EnergyRewardType.OtherSources);
        
        var dlcs = new List<string>();
        foreach (var key in res.Keys)
        {
            if (!Statistics.statistics.MyDLCs.Contains(key))
            {
                dlcs.Add(key);
                if (purchaseDictionary.ContainsKey(key))
                {
                    purchaseDictionary[key].purchasingProduct = true;
                }
            }
            else
            {
                Debug.LogError("DLC: " + key + " PURCHASED BEFORE");
            }
        }

        //Ждем, пока закончится загрузка фактов 
        while (FactsController.Instance.downloadingProcessExecuting || TestsRepository.Instance.downloadingProcessExecuting)
        {
            // Polls every 3 s until both repositories report that no download is running.
            await UniTask.Delay(MILLISECONDS_TIMEOUT);
        }
        
        Debug.Log("Purchase Dlcs Count: " + res.Keys.Count);
        PictureRepository.Instance.FillWaitingForUpdate();
        SoundResourceLoader.Instance.FillWaitingForUpdate();
        
        foreach (var dlc in dlcs)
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
            // The out counts are the queued items; their sum sets the size of the loading GUI.
            FactsController.Instance.AddFactToLoadingAsync(dlc, out var factCount);
            TestsRepository.Instance.AddTestLoadingTestsAsync(dlc, out var testsCount);
            
            var count = factCount + testsCount;
            PurchaseLoadingGUI.Instance.StartLoading(count, dlc);
            
            var language = LanguageControl.languagecontrol.Language;
            
            Debug.Log("START LOADING SPEECHES FOR DLC: " + dlc);
            Debug.Log("SPEECHES_FOR_DOWNLOAD_COUNT: "  + res[dlc].speeches.Count);
            Debug.Log("IMAGES_FOR_DOWNLOAD_COUNT: " + res[dlc].images.Count);

            
            foreach (var speech in res[dlc].speeches)
            {
                // Entries with an empty key or URL are skipped; the 300 ms delay spaces out the
                // queued sound downloads.
                if (!string.IsNullOrEmpty(speech.Key) && !string.IsNullOrEmpty(speech.Value))
                {
                    Debug.Log($"Speech: {speech.Key}" + $" Url: {speech.Value}");
                    SoundResourceLoader.Instance.DownloadWaitingForUpdateSound(speech.Key, speech.Value, 
                        SoundResourceLoader.Instance.GetExternalPathAudio(speech.Key, language), SoundResourceLoader.Instance.SaveClip,
                        LanguageControl.languagecontrol.Language, 10);
                    await UniTask.Delay(300);
                }
            }
            
            Debug.Log("FILTER PICTURES FOR DLC: " + dlc);
            // Drops images bundled in resources or already saved on disk, so only missing ones are
            // downloaded.
            var imagesListAfterFilter = res[dlc].images.Where(image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key) && !PictureRepository.Instance.PictureExistHdd(image.Key)).ToList();
                    
            Debug.Log("START LOADING IMAGES FOR DLC: " + dlc);
            PictureRepository.Instance.DownloadPicturesByList(imagesListAfterFilter);
            // false only when WaitLoadingContent uses up its retry attempts.
            var ok = await WaitLoadingContent(res[dlc].speeches, imagesListAfterFilter);
            PurchaseLoadingGUI.Instance.FinishLoading();
            if (!ok)
            {
                Debug.Log("Failed download dlc content: " + dlc);
                continue;
            }
           
            Debug.Log("Done download dlc content: " + dlc);
        }
        Debug.Log("Done download allDlc content for current purchase");
    }

    /// <summary>
    /// Sends the gift id and current language. On "ok" it marks the entry as claimed and keeps the
    /// content gift marker only if another unclaimed tier-0 entry remains. Example: with gifts A
    /// and B both unclaimed, claiming A keeps the marker because B still qualifies.
    /// </summary>
    public void GetGiftsDlc(string id)
    {
        string requestJson = JsonUtility.ToJson(new GiftRequest(id, LanguageControl.languagecontrol.Language.ToString()));
        Statistics.statistics.SendAndCallback(
            new Statistics.ApiCall(Statistics.statistics.BASE_URL + GET_GIFT, Statistics.HttpMethod.POST, true, requestJson, response =>
            {
                var res = JsonUtility.FromJson<PurchaseResponce>(response);
                if (res.value == "ok")
                {
                    SetPurchasedButtonState(ProductState.Purchased);
                    ContentController.Instance.ShowGiftMarker(purchaseDictionary.Values.Any(value => value._id != currentProduct &&
                                                                                                     value.tier == 0 && !Statistics.statistics.MyDLCs.Contains(value._id)));
                    StartDownloadGiftContent(res);
                }
                else
                {
                    Debug.LogError(LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(
                        Statistics.DecodeResponse(response)["details"] as string)));
                }
            }));
    }

    /// <summary>
    /// Returns early if the gift is already in MyDLCs. Otherwise it hides the purchase window and
    /// downloads the gift's content after loading already in progress has finished. currentProduct
    /// must have an entry in purchaseGuis.
    /// </summary>
    private async void StartDownloadGiftContent(PurchaseResponce res)
    {
        if (Statistics.statistics.MyDLCs.Contains(currentProduct))
        {
            Debug.LogError("DLC: " + currentProduct + " PURCHASED BEFORE");
            return;
        }
            
        ThemeViewController.Instance.HidePurchaseWindow();
        
        purchaseListView.purchaseGuis[currentProduct].ShowGiftMarker(false);

        //Ждем, пока закончится загрузка фактов 
        while (FactsController.Instance.downloadingProcessExecuting || TestsRepository.Instance.downloadingProcessExecuting)
        {
            await UniTask.Delay(MILLISECONDS_TIMEOUT);
            Debug.Log("Loading Process Facts Count: " + FactsController.Instance.loadingFactsCount);
            Debug.Log("Loading Process Tests Count: " + TestsRepository.Instance.loadingTestsCount);
        }
        
        FactsController.Instance.AddFactToLoadingAsync(currentProduct, out var factCount);
        TestsRepository.Instance.AddTestLoadingTestsAsync(currentProduct, out var testsCount);
            
        var count = factCount + testsCount;
        PurchaseLoadingGUI.Instance.StartLoading(count, currentProduct);
        
        var language = LanguageControl.languagecontrol.Language;
        SoundResourceLoader.Instance.FillWaitingForUpdate();
        PictureRepository.Instance.FillWaitingForUpdate();
        
        // Queues every speech in the response for download, saved under the current language's
        // external audio path.
        foreach (var speech in res.speeches)
        {
            SoundResourceLoader.Instance.DownloadWaitingForUpdateSound(speech.Key, speech.Value, 
                SoundResourceLoader.Instance.GetExternalPathAudio(speech.Key, language), SoundResourceLoader.Instance.SaveClip,
                LanguageControl.languagecontrol.Language, 10);
        }
        
        var imagesListAfterFilter = res.images.Where(image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key) && !PictureRepository.Instance.PictureExistHdd(image.Key)).ToList();
        Debug.LogWarning("resImageList " + res.images.Count);
        Debug.LogWarning("imagesListAfterFilter " + imagesListAfterFilter.Count);
        PictureRepository.Instance.DownloadPicturesByList(imagesListAfterFilter);
        await WaitLoadingContent(res.speeches, res.images);
        PurchaseLoadingGUI.Instance.FinishLoading();
        Debug.Log("Done download dlc content: " + currentProduct);
    }
    
    /// <summary>
    /// Each poll waits 3 s, and the timeout fires when timeOutCount exceeds 60, roughly every 183
    /// s. A timeout decrements limitOfAttempts from 10, triggers a re-download and resets the
    /// counter. Trace: timeouts 1–9 leave 9..1 and re-download; the 10th reaches 0 and returns
    /// false. The method returns true when the loading flags clear or when a re-download check
    /// finds them clear.
    /// </summary>
    private async UniTask<bool> WaitLoadingContent(List<Pair> speeches, List<Pair> images)
    {
        var timeOutCount = 0;
        var limitOfAttempts = 10;
        while (FactsController.Instance.downloadingProcessExecuting || TestsRepository.Instance.downloadingProcessExecuting)
        {
            timeOutCount++;
            await UniTask.Delay(MILLISECONDS_TIMEOUT);
            Debug.Log("Loading Process Facts Count: " + FactsController.Instance.loadingFactsCount);
            Debug.Log("Loading Process Tests Count: " + TestsRepository.Instance.loadingTestsCount);

            if (timeOutCount > TIMEOUT_COEFFICIENT)
            {
                limitOfAttempts--;
                if (limitOfAttempts == 0)
                {
                    Debug.LogError("Failed to load content in 10 attempts. The download will be aborted " + currentProduct);
                    return false;
                }
                
                Debug.LogError("Timeout. Try reDownLoad content: " + currentProduct);
                ReDownloadContentAfterTimeout(speeches, images, out var downloadContent);
                timeOutCount = 0;
                if (downloadContent) break;
            }
        }

        return true;
    }

    /// <summary>
    /// Rechecks fact and test loading first; if that leaves nothing running, it reports success
    /// without downloading. Otherwise it requeues only the speeches missing from resources or disk
    /// and the images missing from resources or disk.
    /// </summary>
    private void ReDownloadContentAfterTimeout(List<Pair> resSpeeches, List<Pair> resImages, out bool downloadContent)
    {
        FactsController.Instance.CheckAllLoadingFact();
        TestsRepository.Instance.CheckAllLoadingTests();
        
        if (!FactsController.Instance.downloadingProcessExecuting && !TestsRepository.Instance.downloadingProcessExecuting)
        {
            downloadContent = true;
            return;
        }

        downloadContent = false;

        var soundsListAfterFilter = resSpeeches.Where(speech =>
            !SoundResourceLoader.Instance.HasSoundInResourcesOrHdd(speech.Key, LanguageControl.languagecontrol.Language)).ToList();
        Debug.Log("resSoundsList " + resSpeeches.Count);
        Debug.Log("soundsListAfterFilter " + soundsListAfterFilter.Count);
        
        foreach (var speech in soundsListAfterFilter)
        {
            SoundResourceLoader.Instance.DownloadWaitingForUpdateSound(speech.Key, speech.Value, 
                SoundResourceLoader.Instance.GetExternalPathAudio(speech.Key, LanguageControl.languagecontrol.Language), SoundResourceLoader.Instance.SaveClip,
                LanguageControl.languagecontrol.Language, 10);
        }
        
        var imagesListAfterFilter = resImages.Where(image => !PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(image.Key) && !PictureRepository.Instance.PictureExistHdd(image.Key)).ToList();
        Debug.Log("resImageList " + resImages.Count);
        Debug.Log("imagesListAfterFilter " + imagesListAfterFilter.Count);
        PictureRepository.Instance.DownloadPicturesByList(imagesListAfterFilter);
    }
    #endregion
}
