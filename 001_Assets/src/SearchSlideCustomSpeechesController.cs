/*
 * Filters the slide's custom speeches by tag once the search cooldown allows it; empty input
 * restores the full speeches view, and the not-found window is refreshed either way.
 */
using System.Collections.Generic;

public class SearchSlideCustomSpeechesController : SearchFactCustomSpeechesController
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
			PupilSlideManager.Instance.SetUpSpeechesByInputList(speechesByTag);
		}
		else
		{
			PupilSlideManager.Instance.SetUpCustomSpeechesView();
		}
		ManageNotFoundWindow();
	}
}
