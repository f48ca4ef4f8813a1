/*
 * Keeps an on/off content filter for two products, persisted as JSON through the HDD savable
 * mechanism and held in a static field. ParseSavableObject restores the filter, falling back to
 * both products enabled, and announces it. SetUp reads that field, so ParseSavableObject must run
 * before Start. Start narrows the filter to the licences held, syncs the toggles and applies the
 * filter. Applying it works out the enabled decks, pushes them to the library, deck list and test
 * controllers, sets a static predicate over DLC names, and fires OnFilterChanged. A toggle click
 * flips one product, keeps at least one product enabled, reapplies the filter, logs an event and
 * saves settings.
 */
using System;
using System.Collections.Generic;
using Authorization;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;

public class ProductFilter : OnlyHddSavable
{
    /// <summary>
    /// Containers for the toggles. They are shown only when both licences are available.
    /// </summary>
    [SerializeField] private GameObject[] toggleHolders;
    [SerializeField] private UnityEngine.UI.Toggle[] lanlevanToggles;
    [SerializeField] private UnityEngine.UI.Toggle[] logopediaToggles;
    /// <summary>
    /// Serves as the filter's Name and as the substring used to find the saved entry among the
    /// parsed HDD strings.
    /// </summary>
    private const string OBJECT_NAME = "CardsAppProductFilter";
    [Serializable]
    public class FilterObject : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Ordered product/flag pairs, searched linearly by the indexer. Reading a missing product
        /// throws from First. Writing a missing product gets index -1, so the array write goes out
        /// of range.
        /// </summary>
        public KeyValuePair<StatisticsProduct, bool>[] FilterData;
        public string Name;

        [JsonIgnore]public int Count => FilterData.Length;
        
        public bool this[StatisticsProduct product]
        {
            get => FilterData.First(pair => pair.Key == product).Value;
            set
            {
                int index = Array.FindIndex(FilterData, pair => pair.Key == product);
                FilterData[index] = new KeyValuePair<StatisticsProduct, bool>(product, value);
            }
        }
        
        public static FilterObject GetDefault()
        {
            var pairs = new KeyValuePair<StatisticsProduct, bool>[]{
                new KeyValuePair<StatisticsProduct, bool>(StatisticsProduct.cards_app_school, true),
                new KeyValuePair<StatisticsProduct, bool>(StatisticsProduct.logopedia, true),
            };
            return new FilterObject(OBJECT_NAME, pairs);
        }

        public FilterObject(string name, params KeyValuePair<StatisticsProduct, bool>[] products)
        {
            // Stores the passed array itself, so a caller's array and FilterData are the same
            // instance.
            FilterData = products; 
            Name = name;
        }
        
        /// <summary>
        /// Returns a new array, so subscribers that receive it cannot change FilterData.
        /// </summary>
        public IReadOnlyCollection<KeyValuePair<StatisticsProduct, bool>> CopyData() => FilterData.ToArray();
        
        #region Serialization
        private const string NULL_INFO_OBJECT = "Null info Object";
        /// <summary>
        /// Writes the pairs as a Hashtable keyed by enum name, so their order is not kept and a
        /// duplicate product throws on Add. With null FilterData, nothing is written, not even
        /// Name.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(NULL_INFO_OBJECT);
            
            if (FilterData == null) return;
            
            System.Collections.Hashtable _tmp = new System.Collections.Hashtable();
            
            foreach (var pair in FilterData)
            {
                _tmp.Add(pair.Key.ToString(), pair.Value);
            }
            info.AddValue("FilterData", _tmp,  typeof(System.Collections.Hashtable));
            info.AddValue("Name", Name, typeof(string));
        }

        /// <summary>
        /// Rebuilds the pairs by parsing each Hashtable key back to StatisticsProduct. The
        /// Hashtable's enumeration order decides the order of the new array.
        /// </summary>
        public FilterObject(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null) 
                throw new ArgumentNullException(NULL_INFO_OBJECT);
            
            var _tmp = (info.GetValue("FilterData", typeof(System.Collections.Hashtable)) as System.Collections.Hashtable);
            this.FilterData = new KeyValuePair<StatisticsProduct, bool>[_tmp.Count];
            int i = 0;
            foreach (System.Collections.DictionaryEntry entry in _tmp)
            {
                this.FilterData[i++] = new KeyValuePair<StatisticsProduct, bool>(Enum.Parse<StatisticsProduct>(entry.Key.ToString()), (bool) entry.Value);  
            }
            this.Name = (string)info.GetValue("Name", typeof(string));
        }
        #endregion
    }

    /// <summary>
    /// Starts with an empty handler, so Invoke needs no null check.
    /// </summary>
    public static event Action<IReadOnlyCollection<KeyValuePair<StatisticsProduct, bool>>> OnFilterChanged = (_) => { };

    /// <summary>
    /// Null means every product is enabled and nothing is filtered out. Otherwise a name passes
    /// when it is in any enabled product's DLC list.
    /// </summary>
    public static Predicate<string> ProductFilterPredicate { get; private set; }

    private static FilterObject filterObject;

    private System.Collections.Generic.Dictionary<StatisticsProduct, System.Collections.Generic.List<string>> dlcs = new System.Collections.Generic.Dictionary<StatisticsProduct, System.Collections.Generic.List<string>>();

    public static bool IsActiveProduct(StatisticsProduct product) => filterObject[product];

    public override string SavableObject => JsonConvert.SerializeObject(filterObject);

    public override void ParseSavableObject()
    {
        try
        {
            // SavableObject's JSON includes Name, so an entry saved from this filter contains
            // OBJECT_NAME and is found here.
            int index = SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(OBJECT_NAME));
            filterObject = index > -1 ? JsonConvert.DeserializeObject<FilterObject>(SettingsController.Instance.OnlyHddObjectsAfterParse[index]) : FilterObject.GetDefault();
        }
        catch (Exception)
        {
            // Any failure, such as malformed JSON, falls back to the default with both products
            // enabled.
            filterObject = FilterObject.GetDefault();
        }

        OnFilterChanged.Invoke(filterObject.CopyData());
    }

    protected override void Start()
    {
        base.Start();
        SetUp();
    }

    private void SetUp()
    {
        CheckTokensAndInit();
        InitToggles();
        FilterContent();
    }

    private void CheckTokensAndInit()
    {
        bool hasLogopedialic = AuthorizationController.Instance.LicenseAvailable(StatisticsProduct.logopedia.ToStringEnum());
        bool hasSchoolLic = AuthorizationController.Instance.LicenseAvailable(StatisticsProduct.cards_app_school.ToStringEnum());
        // Toggles show only when both licences are held. With fewer, the flags are forced to match
        // the licences: holding only logopedia gives school false and logopedia true.
        bool showToggles = hasLogopedialic && hasSchoolLic;
        Array.ForEach(toggleHolders, obj => obj.SetActive(showToggles));
        if (!showToggles)
        {
            filterObject[StatisticsProduct.logopedia] = hasLogopedialic;
            filterObject[StatisticsProduct.cards_app_school] = hasSchoolLic;
        }

        enabled = showToggles;
        // With toggles shown, DLCs load for every product so later toggling finds their lists.
        // Otherwise they load only for the enabled, licensed ones. Either way, every enabled
        // product is among those loaded.
        InitDLCS(filterObject.FilterData.Where(pair => showToggles || pair.Value).Select(pair => pair.Key).ToArray());
    }

    private void InitDLCS(params StatisticsProduct[] products)
    {
        dlcs = DLCsRepository.Instance.GetDlcsForProducts(products);
        // The empty string is added to the school list, so an empty name passes
        // ProductFilterPredicate whenever school is enabled.
        if (products.Any(product => product == StatisticsProduct.cards_app_school))
            dlcs[StatisticsProduct.cards_app_school].Add("");
    }

    private void InitToggles()
    {
        SetTogglesIsOn(lanlevanToggles, StatisticsProduct.cards_app_school);
        SetTogglesIsOn(logopediaToggles, StatisticsProduct.logopedia);
    }

    private void FilterContent()
    {
        var products = filterObject.FilterData.Where(pair => pair.Value).Select(pair => pair.Key).ToList();
        // Each enabled product's facts tag expands to its child tags, keeping only those that are
        // known decks.
        var decks = products.Select(product => VersionController.Instance.GetFactsTag(product)).SelectMany(tg => TagRepository.Instance.TagById(tg).tags)
                            .Where(theme => ThemeViewSchoolController.Instance.Decks.Contains(theme)).ToList();

        var enableDlcs = products.Select(product => dlcs[product]).ToArray();
        TagRepository.Instance.SetFilteredDeckSounds(decks);
        
        LibraryFoldersImageController.IReconfigurateImageLibraryFolders.ReConfigurateFolders(decks, products.Contains(StatisticsProduct.logopedia));
        
        // If every product is enabled the predicate is cleared. So 2 of 2 enabled gives null,
        // while 1 of 2 gives a DLC membership check.
        if (products.Count == filterObject.Count)
        {
            ProductFilterPredicate = null;
        }
        else
        {
            // Captures this call's enableDlcs, so the predicate keeps the lists from the last time
            // the filter was applied.
            ProductFilterPredicate = product => enableDlcs.Any(dlc => dlc.Contains(product));
        }

        AllCardsContentController.Instance.SetDecks(decks);
        ThemeViewSchoolController.Instance.RebuildDeckListView(decks);
        CardsAppSchoolTestController.Instance.ProductFilterTests();
        CardsAppSchoolTestController.Instance.SetUpAllThemesView(decks);
        
        OnFilterChanged.Invoke(filterObject.CopyData());
    }

    /// <summary>
    /// Sets every toggle in the group to the product's current flag.
    /// </summary>
    private void SetTogglesIsOn(UnityEngine.UI.Toggle[] toggles, StatisticsProduct product) => Array.ForEach(toggles, toggle => toggle.isOn = filterObject[product]);

    public void LanlevanToggleOnClick()
    {
        filterObject[StatisticsProduct.cards_app_school] = !filterObject[StatisticsProduct.cards_app_school];
        SetTogglesIsOn(lanlevanToggles, StatisticsProduct.cards_app_school);
        // Turning off the last enabled product turns the other one back on, so at least one
        // product stays enabled.
        if(filterObject.FilterData.All(pair => !pair.Value))
        {
            filterObject[StatisticsProduct.logopedia] = true;
            SetTogglesIsOn(logopediaToggles, StatisticsProduct.logopedia);
        }
        FilterContentOnClick(StatisticsProduct.cards_app_school);
    }

    public void LogopediaToggleOnClick()
    {
        filterObject[StatisticsProduct.logopedia] = !filterObject[StatisticsProduct.logopedia];
        SetTogglesIsOn(logopediaToggles, StatisticsProduct.logopedia);
        if(filterObject.FilterData.All(pair => !pair.Value))
        {
            filterObject[StatisticsProduct.cards_app_school] = true;
            SetTogglesIsOn(lanlevanToggles, StatisticsProduct.cards_app_school);
        }
        FilterContentOnClick(StatisticsProduct.logopedia);
    }

    private void FilterContentOnClick(StatisticsProduct product)
    {
        // Reapplies the filter, logs which product's toggle changed, then saves settings.
        FilterContent();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ChangeProductFilter, product.ToStringEnum());
        SettingsController.Instance.Save();
    }
}
