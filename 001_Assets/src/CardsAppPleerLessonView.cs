/*
 * Pages lesson elements for the player and shows a counter in the form "reached/total". It marks
 * elements as completed or unlocked, and a completion mark can come with a delayed effect. Pending
 * completion marks use a shared CancellationTokenSource. NextPage and PrevPage cancel and replace
 * it, so a delayed mark cannot land on views that have been rebound to another page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UniRx.Async;

public class CardsAppPleerLessonView : CardsAppCurrentLessonView
{
    public List<LessonElementPlayerGUI> ViewElementsDownCast => ViewElements.Cast<LessonElementPlayerGUI>().ToList();
    protected CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

    /// <summary>
    /// The empty override means the base setup never runs: the drop canvas order is not recorded,
    /// and the page and picked index are not reset.
    /// </summary>
    protected override void Awake()
    {
    }

    #region DataBinded

    public override List<object> DataElements
    {
        get { return _dataElements; }
        set
        {
            _dataElements = value;
            TotalPages = Mathf.CeilToInt((float) value.Count / viewElements.Count);
            SetUp();
            ShowBrowsingButtons();
        }
    }
    #endregion
    
    protected override void SetUp(int num = 0)
    {
        var views = ViewElementsDownCast;
        var currentIndex = num * ViewElements.Count;
        for (var i = 0; i < ViewElements.Count; i++)
        {
            // Each slot is bound to its global index, and slots past the end of the data get null.
            // The completion marker is refreshed for the same index.
            views[i].SetPositionElement(currentIndex);
            ViewElements[i].SetData(_dataElements.Count > currentIndex ? _dataElements[currentIndex] : null);
            ShowCompleteMarkerElement(currentIndex, num);
            currentIndex++;
        }

        SetCurrentPage(num);
    }

    public override void ShowCurrentLessonView(bool show)
    {
        base.ShowCurrentLessonView(show);
        if (!show)
        {
            SetCurrentPage(0);
        }
    }

    protected override void SetCurrentPage(int num = 0)
    {
        currentPage = num;
        // The count is the last filled slot (1-based) plus the page offset. With 10 views on page
        // 2 and slots 0 to 3 filled, that is 3 + 1 + 20, giving "24/24".
        currentPageText.text =
            (ViewElementsDownCast.FindLastIndex(dataBinded => dataBinded.elementData != null) + 1 + (currentPage * ViewElements.Count)).ToString() + "/" + DataElements.Count.ToString();
    }
    
    protected override void ShowBrowsingButtons()
    {
        browsingButtons.SetActive(_dataElements.Count > ViewElements.Count);
    }

    public override void NextPage()
    {
        AudioManager.ClickSound();
        CancelTokenizeTasks();
        // If the items left from this page on fit in one page, the view wraps to 0. For example,
        // 25 items on 10 views at page 2 leave 5, which fits, so it goes to page 0.
        SetUp((_dataElements.Count - ViewElements.Count * currentPage) <= ViewElements.Count ? 0 : currentPage + 1);
    }

    public override void PrevPage()
    {
        AudioManager.ClickSound();
        CancelTokenizeTasks();
        // From page 0 this wraps to the last page. 25 items on 10 views have a remainder, so 25/10
        // gives page 2. 20 items give 20/10 - 1, which is page 1.
        SetUp(currentPage - 1 >= 0 ? currentPage - 1 : _dataElements.Count % ViewElements.Count > 0 ? _dataElements.Count/ViewElements.Count : _dataElements.Count/ViewElements.Count - 1);
    }

    public void ShowElement(SerializablePicturesData data)
    {
        // Items are matched by _id, and items that are not SerializablePicturesData compare as
        // null. An item that is not found leaves the page as it is.
        var elementIndex = DataElements.FindIndex(element => (element as SerializablePicturesData)?._id == data._id);

        if (elementIndex == -1)
        {
            return;
        }

        var pageIndex = elementIndex / ViewElements.Count;

        if (pageIndex != currentPage)
        {
            SetUp(pageIndex);
        }
    }

    public async void ShowCompleteMarkerElement(int index, int page, bool showEffect = false)
    {
        // Converts the global index to a slot on the given page. Indices that fall outside that
        // page are ignored.
        var modifIndex = index - (page * ViewElements.Count);
        if (index < 0 || modifIndex < 0 || ViewElements.Count <= modifIndex)
        {
            return;
        }
        if (showEffect)
        {
            ViewElementsDownCast[modifIndex].ShowCompleteEffect();
            // The marker is skipped when this call returns false. CancelTokenizeTasks cancels the
            // source that the call receives.
            if (!await UniTaskExtension.DelayOrCancelling(250, cancellationTokenSource))
            {
                return;
            }
        }
        ViewElementsDownCast[modifIndex].ShowCompleteThisElement(index);
    }

    public void CancelTokenizeTasks()
    {
        if(cancellationTokenSource!=null)
            cancellationTokenSource.Cancel();
        // A new source is created after the old one is cancelled, so calls made later get a token
        // that has not been cancelled.
        cancellationTokenSource = new CancellationTokenSource();
    }

    public async void ShowLockedElement(int index)
    {
        // The slot is worked out after the 1 second wait using CurrentPage at that moment, and
        // this delay is not tied to the cancellation source.
        await UniTask.Delay(1000);
        var modifIndex = index - (CurrentPage * ViewElements.Count);
        if (index < 0 || modifIndex < 0 || ViewElements.Count <= modifIndex)
        {
            return;
        }
        ViewElementsDownCast[modifIndex].ShowUnlockEffect();
        ViewElementsDownCast[modifIndex].SetVisibleElement(true, true);
    }
}
