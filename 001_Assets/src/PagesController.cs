/*
 * Shows previous, current and next page labels in three containers matched by type, and raises
 * OnChangePage after each update. An empty string hides its label; for the current page the holder
 * is also hidden and is resized by label length. The switcher buttons can be toggled together or
 * one at a time by index.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PagesController : MonoBehaviour
{
    [SerializeField]
    private PageContainer[] pagesContainer = new PageContainer[3];
    [SerializeField]
    private Button[] pageSwitcherButtons;

    [Header("Какой-то бешеный костыль")]
    [SerializeField]
    private Vector2 currentPageHolderMaxSize;
    [SerializeField]
    private Vector2 currentPageHolderMinSize;
    /// <summary>
    /// Starts with an empty delegate, so invoking it needs no null check.
    /// </summary>
    public event Action OnChangePage = () => { };

    public void ActivePageSwitcherButtons(bool active)
    {
        foreach (var button in pageSwitcherButtons)
        {
            button.interactable = active;
        }
    }

    /// <summary>
    /// Assumes index 0 is the previous-page button and index 1 is the next-page button.
    /// </summary>
    public void SetActivePrevPageButtons(bool active)
    {
        pageSwitcherButtons[0].interactable = active;
    }

    public void SetActiveNextPageButtons(bool active)
    {
        pageSwitcherButtons[1].interactable = active;
    }

    public void ChangePage(string prevPage, string curPage, string nextPage)
    {
        ShowPage(prevPage, PageType.Prev);
        ShowPage(curPage, PageType.Current);
        ShowPage(nextPage, PageType.Next);
        OnChangePage();
    }
     
    private void ShowPage(string pageString, PageType type)
    {
        // First throws if no container has the requested type, so the array must hold one
        // container of each type.
        var pageContainer = pagesContainer.First((container) => container.Type == type);
        pageContainer.PageText.enabled = !string.IsNullOrEmpty(pageString);
        pageContainer.PageText.text = pageString;

        if (type == PageType.Current)
        {
            // Holder visibility follows the label. Its size depends on length, e.g. "12" gets
            // currentPageHolderMinSize and "123" gets currentPageHolderMaxSize.
            pageContainer.PageHolder.SetActive(pageContainer.PageText.enabled);
            (pageContainer.PageHolder.transform as RectTransform).sizeDelta = pageString.Length > 2 ? currentPageHolderMaxSize : currentPageHolderMinSize;
        }
    }

    [Serializable]
    private struct PageContainer
    {
        public PageType Type;
        public GameObject PageHolder;
        public TMP_Text PageText;
    }

    private enum PageType 
    {
        Prev,
        Current,
        Next
    }
}
