/*
 * Searches pictures after a cooldown. Trimmed text collects pictures by tag, then adds pictures
 * from tests and facts that match the parsed words, and passes them with their folders to
 * FactRequestManager. Empty input restores the default picture view. The not-found message then
 * follows foundContentView's element count.
 */
using System.Linq;

public class SearchFactsPicturesController : SearchContentController
{
    public override async void Search()
    {
        if (!await WaitCoolDown())
            return;
        CooldownSearch();
        var inputString = filterInputField.text.Trim();
        if (!string.IsNullOrEmpty(inputString))
        {
            var images = CustomMarkup.Instance.GetPicturesByTag(inputString);
            // Folders come from the tag matches only, before the word matches are added.
            var listFoldersByImagesWithTag = GetFolders(inputString, images.ToArray());

            var allWords = ContainsPartOfWordData.FindAllWordInSearchRequest(inputString, ContainsPartOfWordData.LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS);
            if (allWords.Any())
            {
                // Adds the images of matching tests and the images of matching facts to the tag
                // results.
                images.UnionWith((await TestsRepository.Instance.FilterByWords(allWords))
                    .SelectMany(test => test.Images).Distinct());
                images.UnionWith((await FactsController.Instance.FilterByWords(allWords))
                    .Select(fact => fact.image).Distinct());
            }
            FactRequestManager.Instance.SetUpPicturesByInputList(images, listFoldersByImagesWithTag);
        }
        else
            FactRequestManager.Instance.SetUpPicturesView();

        ManageNotFoundWindow();
    }

    protected void ManageNotFoundWindow()
    {
        if (foundContentView.DataElements.Count == 0)
            ShowNothingFound();
        else
            SetActiveNotFoundMessage(false);
    }

    public override void ClearFilterInputField()
    {
        // With the text already empty, the clear button hides the input instead of clearing.
        if (string.IsNullOrEmpty(filterInputField.text))
            HideInputField();
        else
            base.ClearFilterInputField();
    }
}
