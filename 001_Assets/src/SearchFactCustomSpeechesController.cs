/*
 * Searches fact custom speeches by tag once the cooldown has passed. A trimmed, non-empty query
 * loads the speeches with that tag, and an empty one restores the full custom-speech view. The
 * not-found message then follows the list count.
 */
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class SearchFactCustomSpeechesController : SearchContentController
{
	public override async void Search()
	{
		if (await WaitCoolDown())
		{
			// Starts a new cooldown before searching, so calls in the next 350 ms wait.
			CooldownSearch();
			string searchedString = filterInputField.text.Trim();
			if (!string.IsNullOrEmpty(searchedString))
			{
				HashSet<string> speeches = CustomMarkup.Instance.GetSpeechesByTag(searchedString);
				FactRequestManager.Instance.SetUpSpeechesByInputList(speeches);
			}
			else
			{
				FactRequestManager.Instance.SetUpCustomSpeechesView();
			}
			ManageNotFoundWindow();
		}
	}

	protected void ManageNotFoundWindow()
	{
		if (foundContentView.DataElements.Count == 0)
		{
			ShowNothingFound();
		}
		else
		{
			SetActiveNotFoundMessage(show: false);
		}
	}

	/// <summary>
	/// Clearing an already empty field closes it; otherwise only the text is cleared.
	/// </summary>
	public override void ClearFilterInputField()
	{
		if (string.IsNullOrEmpty(filterInputField.text))
		{
			HideInputField();
		}
		else
		{
			base.ClearFilterInputField();
		}
	}
}
