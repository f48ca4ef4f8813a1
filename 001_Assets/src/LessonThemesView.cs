/*
 * Horizontal list of theme cells that scrolls by shifting the grid's anchored position, not by
 * paging data. Assigning DataElements fills every view slot and shows the browsing buttons only
 * when there are more than seven items. NextPage and PrevPage then move the content one step per
 * click.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LessonThemesView : ListView
{
    [SerializeField]
    private GridLayoutGroup contentGrid;

    [SerializeField] 
    private GameObject allThemesWindow;

    private const int VISIBLE_ELEMENTS_COUNT = 7;
    
    /// <summary>
    /// Cast throws InvalidCastException if any view element is not a LessonSearchThemeGUI.
    /// </summary>
    public List<LessonSearchThemeGUI> ViewThemes => viewElements.Cast<LessonSearchThemeGUI>().ToList();

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            _dataElements = value;
            SetUp();
            ShowBrowsingButtons();
        }
    }

    protected override void SetUp(int num = 0)
    {
        // The num argument is ignored. Slot i gets data item i, or null once the data runs out.
        // For example, 3 items over 5 slots leaves slots 3 and 4 with null.
        for (var i = 0; i < ViewElements.Count; i++)
            ViewElements[i].SetData(_dataElements.Count > i ? _dataElements[i] : null);
    }

    protected override void ShowBrowsingButtons()
    {
        // With 8 items the buttons show; with exactly 7 they stay hidden.
        if (browsingButtons != null)
            browsingButtons.SetActive(_dataElements.Count > VISIBLE_ELEMENTS_COUNT);
    }

    protected void MoveContent(float moveValue)
    {
        var rectTransformContent = (RectTransform)contentGrid.transform;

        Vector2 currentPosition = rectTransformContent.anchoredPosition;
        currentPosition = new Vector2(currentPosition.x + moveValue, currentPosition.y);
        rectTransformContent.anchoredPosition = currentPosition;
    }

    /// <summary>
    /// Division binds before addition, so only the spacing is halved. A 200-wide cell with 20
    /// spacing gives a step of 210.
    /// </summary>
    private float moveContentValue =>
        contentGrid.cellSize.x + contentGrid.spacing.x / 2;

    public override void NextPage()
    {
        AudioManager.ClickSound();
        // A negative step moves content left. The position has no bounds here, so repeated clicks
        // keep shifting it.
        MoveContent(-moveContentValue);
    }

    public override void PrevPage()
    {
        AudioManager.ClickSound();
        MoveContent(moveContentValue);
    }

    public void AllThemesShow(bool show) => allThemesWindow.SetActive(show);
}
