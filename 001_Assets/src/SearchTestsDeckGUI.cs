/// <summary>
/// Test-search theme slot whose remove button hides for the open theme; removal empties the slot
/// and reruns the search.
/// </summary>
public class SearchTestsDeckGUI : SearchDeckGUI
{
	protected override void SetButtonsState()
	{
		removeThemeButton.SetActive(ThemeViewController.Instance.CurrentTheme != guiData.Theme);
	}

	public override void RemoveThemeFromSearch()
	{
		ContentController.Instance.ClickSound();
		SetData(null);
		CardsAppSchoolTestController.Instance.SearchTests();
	}
}
