/*
 * A paged list view for classes. Assigning DataElements recomputes the pages, fills the visible
 * rows, updates the browsing buttons and toggles a not-found panel. Each view element shows one
 * item of the current page, or null once the list runs out. Showing and hiding switch the window
 * and its background together.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClassesView : ListView
{
    [Header("Classes View")]

    [SerializeField]
    private GameObject viewWindow;
    [SerializeField]
    private GameObject viewBackground;
    [SerializeField]
    private GameObject notFoundContent;

    protected int TotalPages { get; set; }

    public bool ShowedClassesView => viewWindow.activeSelf;

    private void SetActiveClasses(bool active)
    {
        viewWindow.SetActive(active);
        viewBackground.SetActive(active);
    }

    public virtual void ShowClasses() => SetActiveClasses(true);

    public virtual void HideClasses() => SetActiveClasses(false);

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;
            SetUp();
            CountCurrentNumPages();
            ShowBrowsingButtons();
            ShowNotFoundContent();
        }
    }

    protected override void SetUp(int num = 0)
    {
        // The page count is rounded up: 7 items over 3 rows give 3 pages, and an empty list gives
        // 0.
        TotalPages = Mathf.CeilToInt((float)_dataElements.Count / viewElements.Count);

        SetCurrentPage(num);

        // count is the index of the page's first item; for example, page 2 with 3 rows starts at
        // item 6. Rows past the end of the list get null.
        int count = num * ViewElements.Count;

        for (int i = 0; i < ViewElements.Count; i++)
        {
            ViewElements[i].SetData(_dataElements.Count > count ? _dataElements[count] : null);

            count++;
        }
    }

    public void GoToPage(int page)
    {
        // Pages outside the range are ignored, so with zero pages every request is ignored.
        if (page < 0 || page >= TotalPages)
        {
            return;
        }

        SetUp(page);
    }


    public void ShowNotFoundContent()
    {
        if (notFoundContent != null)
        {
            // Shown only when the list is empty.
            notFoundContent.SetActive(DataElements.Count < 1);
        }
    }

    public override void NextPage()
    {
        // Paging is blocked while the browsing buttons are hidden.
        if (!browsingButtons.activeSelf)
        {
            return;
        }
        base.NextPage();
    }

    public override void PrevPage()
    {
        if (!browsingButtons.activeSelf)
        {
            return;
        }
        base.PrevPage();
    }

}
