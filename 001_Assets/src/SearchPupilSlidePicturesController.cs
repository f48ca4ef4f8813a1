/*
 * Runs a picture search for the pupil slide once the search cooldown allows it. Non-empty input
 * collects pictures tagged with the text, adds images of available tests and fact cards whose
 * words match, and hands them with the folders to PupilSlideManager. Empty input restores the
 * default pictures view.
 */
using System.Collections.Generic;
using System.Linq;

public class SearchPupilSlidePicturesController : SearchFactsPicturesController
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
			HashSet<string> images = CustomMarkup.Instance.GetPicturesByTag(searchText);
			// Folders are taken from the tag matches only, before any word matches are added.
			List<FolderEntity> folders = GetFolders(searchText, images.ToArray());
			List<string> allWord = ContainsPartOfWordData.FindAllWordInSearchRequest(searchText, ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
			if (allWord.Any())
			{
				// Union into the HashSet drops images already found by tag.
				images.UnionWith((await TestsRepository.Instance.FilterByWordsInAvailable(allWord))
					.SelectMany((TestData test) => test.Images)
					.Distinct());
				images.UnionWith((await FactsController.Instance.FilterByWordsInAvailable(allWord))
					.Select((FactCard fact) => fact.image)
					.Distinct());
			}
			PupilSlideManager.Instance.SetUpPicturesByInputList(images, folders);
		}
		else
		{
			PupilSlideManager.Instance.SetUpPicturesView();
		}
		ManageNotFoundWindow();
	}
}
