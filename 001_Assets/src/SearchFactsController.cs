/*
 * Filters fact themes by the typed text and an optional predicate. The matches are stored in
 * ThemeViewSchoolController's DataElements and sent to OnFilterChanges subscribers. When no theme
 * is selected, Search first opens the theme view or steps back out of the themes window, and only
 * then waits for the cooldown. The clear toggle stays on while there is text or an additional
 * filter. Setting or resetting the predicate refreshes that toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public class SearchFactsController : SearchContentController
{
    /// <summary>
    /// Starts with a no-op handler, so raising the event with no subscribers does not throw.
    /// </summary>
    public event Action<ICollection<ThemeModelData>> OnFilterChanges = _ => { };

    private bool hasAdditionalFilter;
    /// <summary>
    /// Accepts every item by default, and ResetAdditionalFilter puts this back.
    /// </summary>
    Predicate<ContainsPartOfWordData> additionalFilter = _ => true;

    /// <summary>
    /// True when there is text or an additional filter, so with empty text and a predicate set it
    /// is still true.
    /// </summary>
    bool IsActiveClearField => !string.IsNullOrEmpty(filterInputField.text) || hasAdditionalFilter;

    void Start()
    {
        filterInputField.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    public void SetAdditionalFilter(Predicate<ContainsPartOfWordData> filter)
    {
        additionalFilter = filter;
        ActiveFilter(true);
    }

    public void ResetAdditionalFilter()
    {
        additionalFilter = _ => true;
        ActiveFilter(false);
    }

    private void ActiveFilter(bool active)
    {
        // The flag is set before the toggle refresh because IsActiveClearField reads it.
        hasAdditionalFilter = active;
        FieldClearToggleIsOn(IsActiveClearField);
    }

    public override async void Search()
    {
        var mainWindow = CardsAppSchoolController.Instance.CurrentWindow;
        // With no current theme, the theme view is shown if there is anything to filter;
        // otherwise, from the themes window, it goes back and reopens the input.
        if (string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
        {
            if (IsActiveClearField)
                ThemeViewSchoolController.Instance.Show(true);
            else if (mainWindow == CardsAppSchoolController.Windows.ThemesWindow)
            {
                CardsAppSchoolController.Instance.BackButtonOnClick();
                ShowInputField();
            }
        }
        // A false result from the cooldown wait ends this call without filtering.
        if (!await WaitCoolDown())
            return;
        CooldownSearch();
        await CallOnFilterChanges();
        ShowNothingFound();
    }

    public override void ShowInputField()
    {
        base.ShowInputField();
        // Reruns the search only for leftover text that is not just whitespace.
        if (!string.IsNullOrEmpty(filterInputField.text.Trim()))
            Search();
    }

    public override void FinishSearch()
    {
        base.FinishSearch();
        FinishSearchByCurrentTag();
    }

    private void FinishSearchByCurrentTag()
    {
        if (string.IsNullOrEmpty(ThemeViewSchoolController.Instance.CurrentTheme))
            if (ThemeViewSchoolController.Instance.cardsWindowIsShowed)
                CardsAppSchoolController.Instance.BackButtonOnClick();
    }

    public override void OnClickShowInputField()
    {
        if (FilterFieldShowed)
        {
            HideInputField();
            // Closing the field ends the search only when neither text nor a predicate is active.
            if (!IsActiveClearField)
                FinishSearch();
        }
        else
            StartSearch();

        FieldOpenToggleIsOn(FilterFieldShowed);
        FieldClearToggleIsOn(IsActiveClearField);
    }

    public override void OnValueFilterFieldChanged()
    {
        FieldClearToggleIsOn(IsActiveClearField);
        Search();
    }

    async Task CallOnFilterChanges()
    {
        var allWord = ContainsPartOfWordData.FindAllWordInSearchRequest(filterInputField.text.Trim(), ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
        var listThemeModelsByPartsOfWords = await ThemeViewSchoolController.Instance.GetThemeModelsByPartsOfWords(allWord, ThemeViewSchoolController.Instance.CurrentTheme, additionalFilter);
        // With no matches, DataElements gets a fresh empty list and subscribers get an empty list,
        // not the result object.
        if (listThemeModelsByPartsOfWords.Count == 0)
        {
            ThemeViewSchoolController.Instance.DataElements = new List<object>();
            OnFilterChanges(new List<ThemeModelData>());
        }
        else
        {
            ThemeViewSchoolController.Instance.DataElements = listThemeModelsByPartsOfWords;
            OnFilterChanges(listThemeModelsByPartsOfWords.Cast<ThemeModelData>().ToArray());
        }
    }

    public override void ClearFilterInputField()
    {
        // Captured before the clearing steps run, so the check below uses the earlier state.
        var wasShowedAdditionalFilter = hasAdditionalFilter;
        if (IsActiveClearField)
        {
            onFinishSearch();
            base.ClearFilterInputField();
            // After the text is cleared while a predicate was set, the search runs again so the
            // results reflect the predicate alone.
            if (wasShowedAdditionalFilter && string.IsNullOrEmpty(filterInputField.text))
                Search();
        }
        else
        {
            // When there is nothing to clear, the button hides the input and leaves the cards
            // window if no theme is selected.
            HideInputField();
            FinishSearchByCurrentTag();
        }
    }
}
