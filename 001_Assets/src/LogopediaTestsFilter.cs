/*
 * Test-only filter. It builds the test type buttons and narrows SearchTestsController with a
 * predicate on pickedType. Each filter change reported by the controller recomputes testsFiltred
 * from the available tests and refreshes the buttons and the slider.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LogopediaTestsFilter : LogopediaContentFilter
{
    [Header("Test Filter")]
    [SerializeField] 
    protected SearchTestsController searchContentController;

    protected override void Initialize()
    {
        base.Initialize();
        // Subscribes even when base.Initialize returned early for a missing license. It closes
        // this window when the controller starts its own type choice.
        searchContentController.OnStartChooseType += (active) =>
        {
            if(active && chooseTypeWindow.activeSelf)
                chooseTypeWindow.SetActive(false);
        };
    }

    /// <summary>
    /// Each finished search clears the picked type and the extra filter.
    /// </summary>
    protected override void SubscribeFinishSearch() => searchContentController.OnFinishSearch += ToReset;

    protected override void StartSearch() => searchContentController.Search();

    protected override void SetUpData()
    {
        ToReset();
        CreateTestsData();
    }

    protected override void SetAdditionalFilter() =>
        searchContentController.SetAdditionalFilterForTests(test => ContainsType(test, pickedType));

    /// <summary>
    /// An always-true predicate lets every test through.
    /// </summary>
    protected override void ResetAdditionalFilter() => searchContentController.SetAdditionalFilterForTests(_ => true);

    protected override void UpdateView()
    {
        UpdateTestButtons();
        UpdateStatusScrollView();
    }

    private void HandleFiltersChanged(System.Predicate<KeyValuePair<string, TestData>> filter)
    {
        testsFiltred = TestsRepository.Instance.AvailableTests
            .Where(pair => filter(pair)).Select(pair => pair.Value).ToList();
        UpdateView();
    }

    protected override void TurnOffFilter()
    {
        searchContentController.OnFilterChanges -= HandleFiltersChanged;
    }

    protected override void TrunOnFilter()
    {
        searchContentController.OnFilterChanges += HandleFiltersChanged;
    }

    public override void OnClickChooseType()
    {
        base.OnClickChooseType();
        // Opening this window closes the controller's type window, so only one is open at a time.
        if (chooseTypeWindow.activeSelf)
            searchContentController.ShowChooseTypeWindow(false);
    }
}
