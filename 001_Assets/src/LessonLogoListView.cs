/*
 * Shows lesson logos a page at a time in the ListView's fixed slots. Setting DataElements binds
 * page 0, works out the page count and updates the browsing buttons. Page turns are ignored for
 * 500 ms after each accepted turn, so quick clicks cannot stack.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class LessonLogoListView : ListView
{
    protected bool cooldownBuildingView = false;

    protected List<LessonLogoGUI> downCastViewElements;
    /// <summary>
    /// Cast once on first use and cached, so later changes to ViewElements are not reflected.
    /// </summary>
    protected List<LessonLogoGUI> DownCastViewElements =>
        downCastViewElements ?? (downCastViewElements = ViewElements.Cast<LessonLogoGUI>().ToList());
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

    protected override void SetUp(int num = 0)
    {
        SetCurrentPage(num);

        // Page num covers data indices from num times the slot count onward: with 4 slots, page 2
        // binds items 8 to 11. Slots past the end of the data get null.
        int dataIndex = num * ViewElements.Count;
        for (int i = 0; i < ViewElements.Count; i++)
        {
            object elementToBind = _dataElements.Count > dataIndex ? _dataElements[dataIndex] : null;
            ViewElements[i].SetData(elementToBind);

            dataIndex++;
        }
    }

    public override void NextPage()
    {
        if (cooldownBuildingView) return;

        CoolDownClick();
        base.NextPage();
    }

    public override void PrevPage()
    {
        if (cooldownBuildingView) return;

        CoolDownClick();
        base.PrevPage();
    }

    /// <summary>
    /// Sets the cooldown flag, waits 500 ms on UniTask and clears it; NextPage and PrevPage return
    /// early while it is set.
    /// </summary>
    protected async void CoolDownClick()
    {
        cooldownBuildingView = true;
        await UniTask.Delay(500);
        cooldownBuildingView = false;
    }
}
