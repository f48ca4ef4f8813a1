/*
 * Picture search for tests, run once the cooldown passes. Non-empty input collects pictures tagged
 * with the text, adds images of tests and facts whose words match, screening those through an
 * optional predicate, and hands everything with matching folders to TestRequestManager. Empty
 * input restores the full pictures view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SearchTestsPicturesController : SearchFactsPicturesController
{
	/// <summary>
	/// Optional image check set by SetFilterPredicate; null means no screening.
	/// </summary>
	private Predicate<string> filterPictures;

	public override async void Search()
	{
		if (!(await WaitCoolDown()))
		{
			return;
		}
		CooldownSearch();
		string searchText = filterInputField.text.Trim();
		if (!string.IsNullOrEmpty(searchText))
		{
			HashSet<string> images = CustomMarkup.Instance.GetPicturesByTag(searchText);
			// Folders come from the tag matches alone, before word matches are merged in.
			List<FolderEntity> folders = GetFolders(searchText, images.ToArray());
			List<string> allWord = ContainsPartOfWordData.FindAllWordInSearchRequest(searchText, ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
			if (allWord.Any())
			{
				// The predicate only screens images found by words; pictures found by tag are kept
				// as they are.
				if (filterPictures != null)
				{
					images.UnionWith((await TestsRepository.Instance.FilterByWords(allWord)).SelectMany((TestData test) => test.Images).Where((string image) => filterPictures(image))
						.Distinct());
					images.UnionWith((await FactsController.Instance.FilterByWords(allWord)).Select((Fact fact) => fact.image).Where((string image) => filterPictures(image))
						.Distinct());
				}
				else
				{
                    images.UnionWith((await TestsRepository.Instance.FilterByWords(allWord)).SelectMany((TestData test) => test.Images)
                        .Distinct());
                    images.UnionWith((await FactsController.Instance.FilterByWords(allWord)).Select((Fact fact) => fact.image)
                        .Distinct());
                }
			}
			TestRequestManager.Instance.SetUpPicturesByInputList(images, folders);
		}
		else
		{
			TestRequestManager.Instance.SetUpPicturesView();
		}
		ManageNotFoundWindow();
	}

	public void SetFilterPredicate(Predicate<string> imagesPredicate)
	{
		filterPictures = imagesPredicate;
	}
}
