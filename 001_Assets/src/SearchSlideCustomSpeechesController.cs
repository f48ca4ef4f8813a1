using System.Collections.Generic;

public class SearchSlideCustomSpeechesController : SearchFactCustomSpeechesController
{
	/// <summary>
	/// A non-empty request shows only speeches tagged with the trimmed text; an empty one restores
	/// the full speech list.
	/// </summary>
	public override async void Search()
	{
		if (!await WaitCoolDown())
		{
			return;
		}
		CooldownSearch();
		string text = filterInputField.text.Trim();
		if (!string.IsNullOrEmpty(text))
		{
			HashSet<string> speechesByTag = CustomMarkup.Instance.GetSpeechesByTag(text);
			PupilSlideManager.Instance.SetUpSpeechesByInputList(speechesByTag);
		}
		else
		{
			PupilSlideManager.Instance.SetUpCustomSpeechesView();
		}
		ManageNotFoundWindow();
	}
}
