/*
 * Filters custom speeches for tests by tag once the search cooldown passes; empty input restores
 * the full speeches view, and the not-found window is updated in both cases.
 */
using System.Collections.Generic;

public class SearchTestCustomSpeechesController : SearchFactCustomSpeechesController
{
	public override async void Search()
	{
		if (!await WaitCoolDown())
		{
			return;
		}
		CooldownSearch();
		string searchText = filterInputField.text.Trim();
		if (!string.IsNullOrEmpty(searchText))
		{
			HashSet<string> speechesByTag = CustomMarkup.Instance.GetSpeechesByTag(searchText);
			TestRequestManager.Instance.SetUpSpeechesByInputList(speechesByTag);
		}
		else
		{
			TestRequestManager.Instance.SetUpCustomSpeechesView();
		}
		ManageNotFoundWindow();
	}
}
