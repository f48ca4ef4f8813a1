using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The window of found lessons (own, school, world, history), a page of lesson views at a time,
/// filtered by the search fields through Predicate, with a "nothing found" panel.
/// </summary>
public class AllLessonsView : FilteredListView<LessonResponseData>
{
    public static AllLessonsView Instance { get; private set; }

    [SerializeField] private GameObject viewWindow;
    [SerializeField] private GameObject notFoundContent;

    public bool ViewShowed => viewWindow.activeSelf;

    public bool NotFoundContentShowed => notFoundContent != null && notFoundContent.activeSelf;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ShowWindow(bool show)
    {
        viewWindow.SetActive(show);
    }

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            base.DataElements = value;
            ShowNotFoundContent(_dataElements.Count < 1, false);
        }
    }

    public override System.Predicate<LessonResponseData> Predicate
    {
        get => _predicate;
        set
        {
            base.Predicate = value;
            ShowNotFoundContent(_dataElements != null && _dataElements.Count < 1, false);
        }
    }

    public void ResetFilter()
    {
        Predicate = null;
    }

    /// <summary>
    /// Shows or hides the "nothing found" panel; hideLessons also empties the page, for a search
    /// that was not sent.
    /// </summary>
    public void ShowNotFoundContent(bool show, bool hideLessons)
    {
        if (notFoundContent != null)
            notFoundContent.SetActive(show);
        if (hideLessons)
            NullifyAllViewElements();
    }

    /// <summary>
    /// Page num of the filtered lessons; slots past the end stay empty.
    /// </summary>
    protected override void SetUp(int num = 0)
    {
        if (_dataElements == null)
            return;
        CountCurrentNumPages();
        SetCurrentPage(num);
        int first = num * ViewElements.Count;
        for (int i = 0; i < ViewElements.Count; i++)
        {
            ViewElements[i].SetData(first + i < _dataElements.Count ? _dataElements[first + i] : null);
        }
        if (browsingButtons != null)
            ShowBrowsingButtons();
    }

    /// <summary>
    /// Out-of-range pages are ignored.
    /// </summary>
    public void GoToPage(int page)
    {
        if (_dataElements == null || page < 0 || page > Mathf.Max(totalPages, 0))
            return;
        SetUp(page);
    }

    public void UpdateDataElements(List<LessonResponseData> lessons, int page)
    {
        DataElements = lessons.ConvertAll(lesson => (object)lesson);
        GoToPage(page);
    }
}
