/*
 * Base class for type filters over logopedia tests and facts. Awake hides the filter when no
 * logopedia license exists. Otherwise it follows ProductFilter's logopedia flag, stays subscribed
 * to its changes, and lets the subclass hook search completion and build its data. CreateData
 * makes one button per tag, sorted by localized text. A click stores the localized type as
 * pickedType, shows it in the title, closes the window, applies the subclass filter and searches.
 * Subclasses fill testsFiltred and factsFiltred, then hide buttons whose type matches nothing and
 * refresh the slider.
 */
using System.Collections.Generic;
using System.Linq;
using Authorization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class LogopediaContentFilter : MonoBehaviour
{
    [Header("General")]
    [SerializeField]
    protected TMP_Text titleText;
    [SerializeField]
    protected Transform contentButtons;
    [SerializeField]
    protected GameObject chooseTypeWindow;
    [SerializeField]
    protected int fontSizeTypeGUI = 30;
    [SerializeField]
    protected SearchTestsTypeGUI searchTestTypeGUIPrefab;
    [Header("Choose type window")]
    [SerializeField]
    protected Slider contentSlider;
    [SerializeField]
    protected RectTransform contentRectTransform;
    [SerializeField]
    protected GridLayoutGroup contentLayoutGroup;

    protected const string TAG_LOGOPEDIA_TESTS = "logopedia_test_types";
    protected const string TAG_LOGOPEDIA_FACTS = "logopedia_fact_types";
    protected const string LOCALIZATION_ALL_TYPES = "interface_label_1111";

    /// <summary>
    /// A click handler's number indexes into this list, so entries stay in creation order.
    /// </summary>
    protected readonly List<SearchTestsTypeGUI.SearchTestsTypeGUIData> testDataGUI
        = new List<SearchTestsTypeGUI.SearchTestsTypeGUIData>();
    protected readonly List<SearchTestsTypeGUI.SearchTestsTypeGUIData> factDataGUI
        = new List<SearchTestsTypeGUI.SearchTestsTypeGUIData>();
    /// <summary>
    /// Holds the buttons from both the test and the fact lists.
    /// </summary>
    protected readonly List<SearchTestsTypeGUI> buttonsGUI = new List<SearchTestsTypeGUI>();

    protected List<TestData> testsFiltred;
    protected List<Fact> factsFiltred;

    /// <summary>
    /// Holds a localized type name. Empty means every type, since Contains("") matches any label.
    /// </summary>
    protected string pickedType;

    protected abstract void SubscribeFinishSearch();

    protected abstract void ResetAdditionalFilter();

    protected abstract void SetAdditionalFilter();

    protected abstract void StartSearch();

    protected abstract void SetUpData();

    protected abstract void UpdateView();

    protected abstract void TurnOffFilter();

    protected abstract void TrunOnFilter();

    private void Awake() => Initialize();

    /// <summary>
    /// Also runs when the license check returned early. Removing a handler that was never added is
    /// harmless for a C# event.
    /// </summary>
    private void OnDestroy() => ProductFilter.OnFilterChanged -= FilterProductChangeHandler;

    protected virtual void Initialize()
    {
        bool logopediaLicenseAvailable =
            AuthorizationController.Instance.LicenseAvailable(StatisticsProduct.logopedia.ToStringEnum());
        
        if (!logopediaLicenseAvailable)
        {
            gameObject.SetActive(false);
            return;
        }
        
        // Runs before subscribing, so TrunOnFilter or TurnOffFilter fires once for the current
        // state and may deactivate the object during Awake.
        ChangeActiveStatus(ProductFilter.IsActiveProduct(StatisticsProduct.logopedia));
        ProductFilter.OnFilterChanged += FilterProductChangeHandler;

        SubscribeFinishSearch();
        SetUpData();
    }

    private void FilterProductChangeHandler(IEnumerable<KeyValuePair<StatisticsProduct, bool>> pairs) =>
        ChangeActiveStatus(pairs.First(pair => pair.Key == StatisticsProduct.logopedia).Value);

    private void ChangeActiveStatus(bool active)
    {
        gameObject.SetActive(active);

        if (active)
            TrunOnFilter();
        else
            TurnOffFilter();
    }

    protected void UpdateStatusScrollView()
    {
        // Example: padding top 10, cell height 50, 4 visible buttons and spacing 5 give 10 + 50 +
        // 200 + 20 = 280. A 300-high window then makes the slider non-interactable and resets its
        // value to 1.
        float heigthAvaible = contentRectTransform.sizeDelta.y; //heigth window
        int heigthContent = contentLayoutGroup.padding.top; //padding object in
        //ButtonGUI 
        heigthContent += Mathf.CeilToInt(contentLayoutGroup.cellSize.y);
        int countVisibleButton = buttonsGUI.Where(gui => gui.gameObject.activeSelf).ToList().Count;
        heigthContent += Mathf.CeilToInt(countVisibleButton * contentLayoutGroup.cellSize.y
                                         + countVisibleButton * contentLayoutGroup.spacing.y);
        //set slider active if some buttons is out of content
        contentSlider.interactable = heigthContent >= heigthAvaible;
        if (!contentSlider.interactable)
            contentSlider.value = 1;
    }

    protected void CreateData(string tagContent, List<SearchTestsTypeGUI.SearchTestsTypeGUIData> dataList, System.Action<int> onClickButton)
    {
        var tagsDictonary = new Dictionary<string, string>();
        // Dictionary.Add throws ArgumentException if the tag group lists the same tag twice.
        TagRepository.Instance.TagById(tagContent).tags
            .ForEach(tag => tagsDictonary.Add(tag, tag.GetLocalization()));
        //sorting for button
        tagsDictonary = tagsDictonary.OrderBy(pair => pair.Value).ToDictionary(pair => pair.Key,pair=>pair.Value);
        int orderNumber = 0;
        foreach (string type in tagsDictonary.Keys)
        {
            SearchTestsTypeGUI typeGUI = Instantiate(searchTestTypeGUIPrefab, contentButtons);
            // Copying the index gives each lambda its own number. Capturing orderNumber would give
            // every button its final value.
            int tempNumber = orderNumber;
            var typeData = new SearchTestsTypeGUI.SearchTestsTypeGUIData(type,
                type, () => onClickButton(tempNumber));
            typeGUI.SetFontSize(fontSizeTypeGUI);
            // The button's number equals its position in dataList only if the list started empty.
            // A second call for the same list would offset the numbers.
            dataList.Add(typeData);
            buttonsGUI.Add(typeGUI);
            typeGUI.SetData(typeData);
            orderNumber++;
        }
    }

    protected void CreateTestsData() => CreateData(TAG_LOGOPEDIA_TESTS, testDataGUI, OnClickTestType);
    
    protected void CreateFactsData() => CreateData(TAG_LOGOPEDIA_FACTS, factDataGUI, OnClickFactType);

    protected void UpdateButtonStatus(List<SearchTestsTypeGUI.SearchTestsTypeGUIData> typeDataGUI, System.Predicate<SearchTestsTypeGUI.SearchTestsTypeGUIData> nameFilter)
    {
        typeDataGUI.ForEach(dataGUI =>
        {
            // Finds the button by its TypeData. Data with no matching button is skipped.
            SearchTestsTypeGUI typeGUI = buttonsGUI.Find(gui => gui.TypeData == dataGUI);
            var typeMatch = nameFilter(dataGUI);
            if(typeGUI != null)
                typeGUI.gameObject.SetActive(typeMatch);
        });
    }

    protected void UpdateTestButtons() =>
        UpdateButtonStatus(testDataGUI, dataGUI => testsFiltred.Any(test => ContainsType(test, dataGUI.typeName.GetLocalization())));

    protected void UpdateFactButtons() =>
        UpdateButtonStatus(factDataGUI, dataGUI => factsFiltred.Any(fact => ContainsType(fact, dataGUI.typeName.GetLocalization())));

    /// <summary>
    /// Resets the type and filter without searching, unlike OnClickAllType.
    /// </summary>
    protected void ToReset()
    {
        pickedType = "";
        titleText.text = LOCALIZATION_ALL_TYPES.GetLocalization();
        chooseTypeWindow.SetActive(false);
        ResetAdditionalFilter();
    }

    /// <summary>
    /// Localizes the label, splits it on '#', and checks the first non-empty segment for the type,
    /// ignoring case. For example, "Sounds#Extra" matches "sound". First throws if the label has no
    /// non-empty segment.
    /// </summary>
    protected static bool ContainsType<T>(T data, string type) where T:ContainsPartOfWordData => 
        data.label.GetLocalization().Split('#', System.StringSplitOptions.RemoveEmptyEntries).First()
            .Contains(type, System.StringComparison.OrdinalIgnoreCase);

    private void OnClickTypeButton(string typeName)
    {
        pickedType = typeName;
        titleText.text = typeName;
        chooseTypeWindow.SetActive(false);
        // The filter is set before StartSearch so the search uses the new predicate.
        SetAdditionalFilter();
        StartSearch();
    }

    public virtual void OnClickChooseType()
    {
        chooseTypeWindow.SetActive(!chooseTypeWindow.activeSelf);
        CardsAppSchoolController.Instance.ClickSound();
    }
    
    public void OnClickTestType(int number)
    {
        // Localizes the stored key again at click time.
        string typeName = testDataGUI[number].typeName.GetLocalization();
        OnClickTypeButton(typeName);
    }

    public void OnClickFactType(int number)
    {
        string typeName = factDataGUI[number].typeName.GetLocalization();
        OnClickTypeButton(typeName);
    }

    public void OnClickAllType()
    {
        pickedType = string.Empty;
        titleText.text = LOCALIZATION_ALL_TYPES.GetLocalization();
        chooseTypeWindow.SetActive(false);
        ResetAdditionalFilter();
        StartSearch();
    }
}
