/*
 * Filter for the theme view that covers both tests and facts. It builds both button sets and fills
 * the filtered lists from the current theme. It then refills them on theme changes and on the
 * search controller's filter changes, hides types that match nothing, and refreshes the slider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LogopediaThemesFilter : LogopediaContentFilter
{
    [Header("Themes Filter")]
    [SerializeField] 
    protected SearchFactsController searchContentController;

    protected override void SubscribeFinishSearch() => searchContentController.OnFinishSearch += ToReset;

    protected override void StartSearch() => searchContentController.Search();

    protected override void SetUpData()
    {
        ToReset();
        CreateTestsData();
        CreateFactsData();
        // Runs during Initialize after ChangeActiveStatus, so later theme changes reach
        // HandleThemeChanged only while the filter is active.
        HandleThemeChanged(ThemeViewSchoolController.Instance.CurrentTheme);
    }

    protected override void SetAdditionalFilter() =>
        searchContentController.SetAdditionalFilter(data=>ContainsType(data, pickedType));

    protected override void ResetAdditionalFilter() => searchContentController.ResetAdditionalFilter();

    protected override void UpdateView()
    {
        UpdateTestButtons();
        UpdateFactButtons();
        UpdateStatusScrollView();
    }

    /// <summary>
    /// async void: with an empty theme, the facts list comes only after the await and UpdateView
    /// runs later. Other updates can happen in between.
    /// </summary>
    private async void HandleThemeChanged(string theme)
    {
        if (string.IsNullOrEmpty(theme))
        {
            // An empty theme means no restriction: all facts returned for an empty word list, and
            // every available test.
            factsFiltred = (await FactsController.Instance.FilterByWords(new List<string>()));
            testsFiltred = TestsRepository.Instance.AvailableTests.Values.ToList();
        }
        else
        {
            // Cast throws InvalidCastException if a tagged item is not a Fact.
            factsFiltred = FactsController.Instance.GetFactsByTag(theme).Cast<Fact>().ToList();
            testsFiltred = TestsRepository.Instance.GetTestsByTag(theme);
        }
        UpdateView();
    }

    protected override void TurnOffFilter()
    {
        ThemeViewSchoolController.Instance.OnThemeChanges -= HandleThemeChanged;
        searchContentController.OnFilterChanges -= HandleFiltersChanged;
    }

    protected override void TrunOnFilter()
    {
        ThemeViewSchoolController.Instance.OnThemeChanges += HandleThemeChanged;
        searchContentController.OnFilterChanges += HandleFiltersChanged;
    }

    private void HandleFiltersChanged(ICollection<ThemeModelData> elements)
    {
        // Clears the lists that HandleThemeChanged assigned, so they must already be set.
        testsFiltred.Clear();
        factsFiltred.Clear();
        foreach (ThemeModelData data in elements)
        {
            // Elements with card data are facts; all others go into the tests list through
            // TestData.
            if (data.CardData != null)
                factsFiltred.Add(data.CardData.Card);
            else
                testsFiltred.Add(data.TestData);
        }
        UpdateView();
    }
}
