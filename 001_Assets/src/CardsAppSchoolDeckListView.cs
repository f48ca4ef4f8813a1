/*
 * Loads the school's decks from ThemeViewSchoolController on Start if none were assigned, and
 * closes the editor toolbox whenever the page changes. The page labels wrap around.
 */
using System.Linq;
using UnityEngine;

public class CardsAppSchoolDeckListView : BaseCardsAppDeckListView<CardsAppSchoolDeckSelector>
{
    private void Start()
    {
        // Assigning through the property reruns the grid and paging even when the existing
        // _dataElements are reused.
        DataElements = DataElements == null ? ThemeViewSchoolController.Instance.Decks.Cast<object>().ToList() : _dataElements;

        pagesController.OnChangePage += () =>
                                        {
                                            CardsAppSchoolController.Instance.CloseRequestEditorToolBoxForced();
                                        };
    }
    protected override void SetTextPages()
    {
        // currentPage is clamped to the last page before the wrapped labels are built.
        if (currentPage + 1 > TotalPages)
        {
            currentPage = TotalPages - 1;
        }

        var prevPageText = currentPage > 0 ? currentPage.ToString() : $"{TotalPages} <<";
        var currentPageText = (currentPage + 1).ToString();
        var nextPageText = (currentPage +1) == TotalPages ? ">> 1" : (currentPage + 2).ToString();
        pagesController.ChangePage(prevPageText, currentPageText, nextPageText);
    }
}
