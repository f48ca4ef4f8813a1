/*
 * Paged list of custom speeches with a not-found placeholder. Assigning DataElements redraws page
 * 0, recounts pages and updates the browsing buttons and placeholder.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CustomSpeechesRequestView : ListView
{
    [SerializeField] protected GameObject viewWindow = null;
    [SerializeField] protected GameObject notFound = null;

    public override List<object> DataElements { 
        get => _dataElements;
        set
        {
            _dataElements = value;
            SetUp();
            CountCurrentNumPages();
            ShowBrowsingButtons();
            ShowNotFound();
        }
    }

    protected override void SetUp(int num = 0)
    {
        SetCurrentPage(num);
        
        // A page starts at num times the slot count, and slots past the end get null. For example,
        // 4 slots, 10 items and page 2 show items 8 and 9, then two empty slots.
        var index = num * ViewElements.Count;
        for (int i = 0; i < ViewElements.Count; i++)
        {
            ViewElements[i].SetData(_dataElements.Count > index ? _dataElements[index] : null);
            index++;
        }
    }

    protected override void ShowBrowsingButtons()
    {
        // Buttons appear only when the items don't fit on one page.
        browsingButtons.SetActive(ViewElements.Count < _dataElements.Count);
    }

    public void ShowViewWindow(bool show)
    {
        viewWindow.SetActive(show);
    }

    private void ShowNotFound()
    {
        notFound.SetActive(_dataElements.Count == 0);
    }
}
