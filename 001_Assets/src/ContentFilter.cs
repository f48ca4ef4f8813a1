/*
 * Tracks which of two content types, facts or tests, is shown. It keeps that choice in a small
 * persistent FilterObject and mirrors it in two UI toggles. ParseSavableObject loads the object
 * from strings SettingsController has already read, or uses a default. Start then copies it into
 * the toggles and sends the enabled types to ThemeViewSchoolController. Clicks and data updates
 * change filterObject first, then the toggles, then refresh the content, log a ChangeContentFilter
 * event and save settings. filterObject is assigned only in ParseSavableObject, so that call must
 * come before Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using ISerializable = System.Runtime.Serialization.ISerializable;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;

public class ContentFilter : OnlyHddSavable
{
    /// <summary>
    /// Used both as the default object's Name and as the search key in ParseSavableObject, so a
    /// saved filter string is recognised because it contains this text.
    /// </summary>
    private const string OBJECT_NAME = "CardsAppContentFilter";
    
    [Serializable]
    public class FilterObject : ISerializable
    {
        private const string NULL_INFO_OBJECT = "Null info Object";
        
        [JsonIgnore]
        public int Count => FilterData.Length;
        public KeyValuePair<ContentType, bool>[] FilterData;
        public string Name;

        public bool this[ContentType product]
        {
            // The key must be present: First throws InvalidOperationException when no pair
            // matches.
            get => FilterData.First(pair => pair.Key == product).Value;
            set
            {
                // FindIndex returns -1 for an absent key, and writing at -1 throws. KeyValuePair
                // is immutable, so the whole pair is replaced.
                var index = Array.FindIndex(FilterData, pair => pair.Key == product);
                FilterData[index] = new KeyValuePair<ContentType, bool>(product, value);
            }
        }
        
        public static FilterObject GetDefault()
        {
            // Facts on and tests off is the starting state.
            var products = new KeyValuePair<ContentType, bool>[]
            {
                new KeyValuePair<ContentType, bool>(ContentType.Facts, true),
                new KeyValuePair<ContentType, bool>(ContentType.Tests, false)
            };
            return new FilterObject(OBJECT_NAME, products);
        }

        public FilterObject(string name, params KeyValuePair<ContentType, bool>[] products)
        {
            FilterData = products;
            Name = name;
        }

        public void SwitchEnabledType(ContentType type)
        {
            // The other type is then set to the opposite of the new value, so after switching
            // Facts or Tests the two flags always differ. For example, with Facts=true and
            // Tests=false, switching Facts makes Facts false and then Tests true.
            this[type] = !this[type];
            switch (type)
            {
                case ContentType.Facts:
                    this[ContentType.Tests] = !this[type];
                    break;
                case ContentType.Tests:
                    this[ContentType.Facts] = !this[type];
                    break;
            }
        }

        public IReadOnlyCollection<KeyValuePair<ContentType, bool>> CopyData()
        {
            // ToArray gives a separate array, so callers that filter it can't change FilterData.
            return FilterData.ToArray();
        }
        
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(NULL_INFO_OBJECT);
            }

            // With no data nothing is written, not even Name.
            if (FilterData == null)
            {
                return;
            }
            
            var filterTable = new Hashtable();
            foreach (var data in FilterData)
            {
                // Keys are stored as enum names, so a duplicate ContentType in FilterData would
                // make Hashtable.Add throw ArgumentException.
                filterTable.Add(data.Key.ToString(), data.Value);
            }
            info.AddValue("FilterData", filterTable, typeof(Hashtable));
            info.AddValue("Name", Name, typeof(string));
        }
        
        public FilterObject(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(NULL_INFO_OBJECT);
            }
            
            var filterTable = info.GetValue("FilterData", typeof(Hashtable)) as Hashtable;
            // The array is rebuilt from the table, so pair order follows Hashtable enumeration,
            // not the saved order. The indexer looks up by key, so order doesn't affect it.
            FilterData = new KeyValuePair<ContentType, bool>[filterTable.Count];
            var i = 0;
            foreach (DictionaryEntry data in filterTable)
            {
                // Enum.Parse throws for a stored name that is not a ContentType member.
                FilterData[i++] = new KeyValuePair<ContentType, bool>(Enum.Parse<ContentType>(data.Key.ToString()),
                    (bool) data.Value);
            }
            Name = (string) info.GetValue("Name", typeof(string));
        }
    }

    [SerializeField] private GameObject toggleHolder;
    [SerializeField] private Toggle factsToggle;
    [SerializeField] private Toggle testsToggle;

    private FilterObject filterObject;

    public override string SavableObject => JsonConvert.SerializeObject(filterObject);

    public override void ParseSavableObject()
    {
        try
        {
            // Takes the first stored string that contains OBJECT_NAME.
            var index =
                SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(OBJECT_NAME));
            filterObject = index > -1
                ? JsonConvert.DeserializeObject<FilterObject>(SettingsController.Instance.OnlyHddObjectsAfterParse[index])
                : FilterObject.GetDefault();
        }
        catch (Exception)
        {
            // Any failure, including bad JSON or a missing settings instance, falls back to the
            // default rather than leaving filterObject null.
            filterObject = FilterObject.GetDefault();
        }
    }
    
    #region Monobehaviour Callbacks

    protected override void Start()
    {
        base.Start();
        SetUp();
    }

    #endregion
    
    private void SetUp()
    {
        InitToggles();
        FilterContent();
    }

    private void FilterContent()
    {
        // Only enabled types are passed on; with both flags off the list is empty.
        var activeProducts = filterObject.CopyData().Where(pair => pair.Value).Select(pair => pair.Key).ToList();
        ThemeViewSchoolController.Instance.SwitchDisplayerDataLogic(activeProducts);
    }

    private void InitToggles()
    {
        factsToggle.isOn = filterObject[ContentType.Facts];
        testsToggle.isOn = filterObject[ContentType.Tests];
    }

    /// <summary>
    /// Adapts the filter to what the current themes contain. A type with no data gets its toggle
    /// locked. If only one type has data it is selected. If both do, the current selection stays
    /// unless neither toggle is on. If none do, both are cleared. For example, 3 models with
    /// CardData and none with TestData give filter [Facts], lock tests and select facts.
    /// </summary>
    public void HandleDataChanges(IReadOnlyList<ThemeModelData> data)
    {
        var countGameData = data.Where(model => model.CardData != null).Count();
        var countTestData = data.Where(model => model.TestData != null).Count();

        var filter = new List<ContentType>();
        if(countGameData > 0) filter.Add(ContentType.Facts);
        if(countTestData > 0) filter.Add(ContentType.Tests);
        
        // Блокирование переключателей контента
        LockToggle(ContentType.Facts, countGameData == 0);
        LockToggle(ContentType.Tests, countTestData == 0);

        if (filter.Count == 1)
        {
            SetContentType(filter.First());
        }
        else if (filter.Count > 1)
        {
            // GetCurrentContentType returns None when both toggles are off, which forces the first
            // entry, Facts.
            if (!filter.Contains(GetCurrentContentType()))
            {
                SetContentType(filter.First());
            }
        }
        else
        {
            SetContentType(ContentType.None);
        }
    }

    ContentType GetCurrentContentType()
    {
        // Facts wins when both toggles are on.
        if (factsToggle.isOn)
        {
            return ContentType.Facts;
        }
        if (testsToggle.isOn)
        {
            return ContentType.Tests;
        }
        return ContentType.None;
    }

    /// <summary>
    /// Sets the other type's toggle from filterObject so both toggles match the model; None changes
    /// nothing.
    /// </summary>
    private void CheckOneToggleActive(ContentType type)
    {
        switch (type)
        {
            case ContentType.Facts:
                testsToggle.isOn = filterObject[ContentType.Tests];
                break;
            case ContentType.Tests:
                factsToggle.isOn = filterObject[ContentType.Facts];
                break;
        }
    }

    private void LockToggle(ContentType type, bool locking)
    {
        switch (type)
        {
            case ContentType.Facts:
                factsToggle.interactable = !locking;
                break;
            case ContentType.Tests:
                testsToggle.interactable = !locking;
                break;
        }
    }

    private void Switch(ContentType type)
    {
        var factLocked = !factsToggle.interactable;
        var testLocked = !testsToggle.interactable;
        // Clicks on a locked toggle are rejected earlier, so the locked one is the other toggle.
        // The toggles are reset to show only the available type, and nothing is changed or saved.
        // For example, with tests locked, a click on facts leaves facts on and tests off.
        if (factLocked || testLocked)
        {
            factsToggle.isOn = !factLocked;
            testsToggle.isOn = !testLocked;
            return;
        }
        
        // Flips the model first; the toggles are then read back from it.
        filterObject.SwitchEnabledType(type);
        
        switch (type)
        {
            case ContentType.Facts:
                factsToggle.isOn = filterObject[type];
                break;
            case ContentType.Tests:
                testsToggle.isOn = filterObject[type];
                break;
        }
        CheckOneToggleActive(type);
        FilterContentOnClick(type);
    }
    
    private void SetContentType(ContentType type)
    {
        switch (type)
        {
            // None returns before the refresh, so the content list, event log and save are not
            // touched.
            case ContentType.None:
                filterObject[ContentType.Facts] = false;
                filterObject[ContentType.Tests] = false;
                factsToggle.isOn = false;
                testsToggle.isOn = false;
                return;
            case ContentType.Facts:
                filterObject[ContentType.Facts] = true;
                filterObject[ContentType.Tests] = false;
                factsToggle.isOn = filterObject[type];
                break;
            case ContentType.Tests:
                filterObject[ContentType.Facts] = false;
                filterObject[ContentType.Tests] = true;
                testsToggle.isOn = filterObject[type];
                break;
        }
        
        CheckOneToggleActive(type);
        FilterContentOnClick(type);
    }

    #region Inspector Callbacks

    public void OnClickFactsFilter_Inspector()
    {
        // Rejects clicks on a locked toggle before Switch runs.
        if (!factsToggle.interactable) {
            return;
        }
        Switch(ContentType.Facts);
    }

    public void OnClickTestsFilter_Inspector()
    {
        if (!testsToggle.interactable) {
            return;
        }
        Switch(ContentType.Tests);
    }

    #endregion

    /// <summary>
    /// Refreshes the displayed content, records the event with the type's string form, then saves
    /// settings, in that order.
    /// </summary>
    private void FilterContentOnClick(ContentType content)
    {
        FilterContent();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ChangeContentFilter, content.ToStringEnum());
        SettingsController.Instance.Save();
    }
}
