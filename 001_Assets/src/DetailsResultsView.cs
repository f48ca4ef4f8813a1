/*
 * A variant of the classes view whose paging wraps around and whose page strip shows previous,
 * current and next labels through PagesController. The frame background appears only when there is
 * more than one page.
 */
using UnityEngine;

public class DetailsResultsView : ClassesView
{
    [Header("Details Results View")]

    [SerializeField]
    protected PagesController pagesController;
    [SerializeField]
    protected GameObject frameBackground;

    protected override void ShowBrowsingButtons()
    {
        frameBackground.SetActive(TotalPages > 1);
    }

    protected override void SetCurrentPage(int num = 0)
    {
        // A request of -1 becomes page 0, and a page past the end becomes the last page.
        if (num == -1) num = 0;
        if (num + 1 > TotalPages) num = TotalPages - 1;

        currentPage = num;

        // With 3 pages, page 0 shows "3 <<", "1", "2", and the last page shows "2", "3", ">> 1" to
        // mark the wrap.
        string prev = currentPage > 0 ? num.ToString() : TotalPages + " <<";
        string current = (num + 1).ToString();
        string next = currentPage + 1 == TotalPages
            ? ">> " + 1
            : (num + 2).ToString();

        pagesController.ChangePage(prev, current, next);
    }

    public override void NextPage()
    {
        // Next from the last page wraps to page 0, and Previous from page 0 wraps to the last
        // page; these overrides drop the base check on the browsing buttons.
        GoToPage(currentPage + 1 < TotalPages
            ? currentPage + 1
            : 0);
    }

    public override void PrevPage()
    {
        GoToPage(currentPage - 1 >= 0
            ? currentPage - 1
            : TotalPages - 1);
    }
}
