/*
 * Binds a list of data objects to a fixed set of DataBinded slots. It supports two ways of
 * browsing, used by different subclasses. In scrolling mode, SetUp sizes a slider and
 * OnSliderMoves sets Position, which calls Bind to show a window of the data starting at that
 * index. In paging mode, subclasses override SetUp, and CountCurrentNumPages, NextPage and
 * PrevPage track a zero-based page index, with currentPageText showing it one-based.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ListView : MonoBehaviour
{
    [SerializeField]
    protected List<DataBinded> viewElements = default;

    public List<DataBinded> ViewElements => viewElements;
    public int ViewElementsCount { get; protected set; }

    [SerializeField]
    protected int columns = 1;

    [SerializeField]
    protected Slider _slider = default;
    [SerializeField]
    protected GameObject _placeHolder = default;

    [SerializeField]
    protected GameObject browsingButtons = default;

    [SerializeField]
    protected Text currentPageText = default;

    protected int _position, maxPosition;
    protected int currentPage, totalPages;

    public int CurrentPage => currentPage;
    public int TotalPages
    { get => totalPages;
        protected set => totalPages = value;
    }

    protected List<object> _dataElements;
    public virtual List<object> DataElements
    {
        get
        {
            return _dataElements;
        }
        set
        {
            _dataElements = value;
            if (_placeHolder != null)
                _placeHolder.SetActive(_dataElements == null || _dataElements.Count == 0);
            SetUp();
        }
    }

    protected virtual void SetUp(int num = 0)
    {
        // The furthest start index: 10 items in 4 slots gives 6. When the data fits in the slots
        // it is 0, and the slider is hidden.
        maxPosition = viewElements.Count >= _dataElements.Count ?
            0 : _dataElements.Count - viewElements.Count;
        _slider.gameObject.SetActive(maxPosition > 0);
        int delta = maxPosition % columns;
        // When the maximum is not a multiple of columns, the remainder is added: with 4 columns, 6
        // becomes 8; with 2 columns, 6 stays 6.
        maxPosition = maxPosition % columns == 0 ? maxPosition : maxPosition + delta;

        if (_dataElements != null && _dataElements.Count > 0)
        {
            // Only the first slot gets a click callback, which calls its own OnClick.
            viewElements[0].SetData(_dataElements[0], () =>
            {
                viewElements[0].OnClick();
            });
        }

        Position = 0;

        if (maxPosition > 0)
        {
            _slider.value = 0;
        }
    }

    public virtual void OnSliderMoves()
    {
        if (_dataElements == null || _dataElements.Count == 0)
            return;

        // For example, a value of 0.5 with maxPosition 6 gives index 3, and with 2 columns the
        // remainder 1 is added, so Position becomes 4.
        var startIndex = (int)(_slider.value * maxPosition);
        var delta = startIndex % columns;
        Position = startIndex + delta;
    }

    public virtual int Position
    {
        get { return _position; }
        set
        {
            // Every assignment rebinds all slots, even when the value has not changed.
            _position = value;
            Bind(_position);
        }
    }

    protected virtual void ToZero()
    {
        if (_slider == null)
            return;

        _slider.value = 0;
    }

    protected virtual void ToMaxValue()
    {
        if (_slider == null)
            return;

        _slider.value = _slider.maxValue;
    }

    protected virtual void Bind(int pos)
    {
        for (int i = 0; i < viewElements.Count; i++)
        {
            // Slot i shows item pos + i, or null once that index is past the end of the data.
            viewElements[i].SetData(i + pos < _dataElements.Count ? _dataElements[i + pos] : null);
        }
    }

    protected virtual void NullifyAllViewElements() => ViewElements.ForEach(element => element.SetData(null));

    protected virtual void ShowBrowsingButtons()
    {
        // The buttons show only when there are more items than active slots.
        browsingButtons.SetActive(ViewElements.Count(obj => obj.gameObject.activeSelf) < _dataElements.Count);
    }
    protected virtual void CountCurrentNumPages()
    {
        // totalPages is stored as the last page index, not as a count: 10 items in 4 slots gives 2
        // + 1 - 1 = 2 (pages 0 to 2), 8 items gives 1, and an empty list gives -1.
        var pages = _dataElements.Count / ViewElements.Count;
        var mod = _dataElements.Count % ViewElements.Count > 0 ? 1 : 0;
        totalPages = pages + mod - 1;
    }

    protected virtual void SetCurrentPage(int num = 0)
    {
        currentPage = num;
        currentPageText.text = (currentPage + 1).ToString();
    }

    public virtual void NextPage()
    {
        AudioManager.ClickSound();
        // Wraps from the last page back to page 0.
        SetUp(currentPage + 1 > totalPages ? 0 : currentPage + 1);
    }

    public virtual void PrevPage()
    {
        AudioManager.ClickSound();
        // Wraps from page 0 to the last page.
        SetUp(currentPage - 1 < 0 ? totalPages : currentPage - 1);
    }

    public virtual void GoToFirstPage() => SetUp(0);
    public virtual void GoToLastPage() => SetUp(totalPages);
}
