/*
 * Shows lessons in a deck a page at a time, in a viewport that can be shown or hidden. Paging
 * works like LessonLogoListView, but turning past either end does not wrap. Instead it asks
 * ThemeViewController to show a message that moves between lessons and themes. The browsing
 * buttons follow the viewport's visibility, not the amount of data.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class LessonsInDecksView : ListView
{
    [SerializeField]
    private GameObject viewPort = default;

    public bool ShowedView => viewPort.activeSelf;
    /// <summary>
    /// Builds a new cast list on every read.
    /// </summary>
    public List<LessonInDecksGUI> LessonsInView => ViewElements.Cast<LessonInDecksGUI>().ToList();

    public override List<object> DataElements
    {
        get { return _dataElements; }
        set
        {
            _dataElements = value;
            SetUp();
            CountCurrentNumPages();
            ShowBrowsingButtons();
        }
    }

    /// <summary>
    /// Binds page num to the slots in order: with 5 slots, page 1 shows items 5 to 9, and slots
    /// past the data get null.
    /// </summary>
    protected override void SetUp(int num = 0)
    {
        SetCurrentPage(num);

        int dataIndex = num * ViewElements.Count;
        for (int i = 0; i < ViewElements.Count; i++)
        {
            object elementToBind = _dataElements.Count > dataIndex ? _dataElements[dataIndex] : null;
            ViewElements[i].SetData(elementToBind);

            dataIndex++;
        }
    }
    public void ShowLessonsView(bool show) => viewPort.SetActive(show);

    public override void NextPage()
    {
        AudioManager.ClickSound();
        // totalPages is the last page's zero-based index, so going forward is allowed up to and
        // including it.
        if (currentPage + 1 <= totalPages)
            SetUp(currentPage + 1);
        else
            ThemeViewController.Instance.ShowLessonsThemesMessage(true);
        ShowBrowsingButtons();
    }

    public override void PrevPage()
    {
        AudioManager.ClickSound();
        if (currentPage > 0)
            SetUp(currentPage - 1);
        else
            ThemeViewController.Instance.ShowThemesLessonsMessage(true);
        ShowBrowsingButtons();
    }

    public override void GoToFirstPage()
    {
        base.GoToFirstPage();
        ShowBrowsingButtons();
    }

    public override void GoToLastPage()
    {
        base.GoToLastPage();
        ShowBrowsingButtons();
    }

    protected override void ShowBrowsingButtons()
    {
        // Overrides the base rule, so the buttons show whenever the viewport does, however many
        // items there are.
        browsingButtons.SetActive(viewPort.activeSelf);
    }
}
