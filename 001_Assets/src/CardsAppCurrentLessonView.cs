/*
 * Pages the lesson's elements over pooled LessonElementGUI views and supports drag-to-reorder.
 * Each SetUp binds one slice of the data, points the drop targets at the same global indices and
 * shows the add button when a slot is free. During a swipe, the picked element's slot is blanked
 * and a dummy element stays visible. While isSwaping is set, hovering does not move the dummy.
 * StartSwipeElements and EndSwipeElements work as a pair, and a pickedElelementIndex of -1 means
 * no element is picked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CardsAppCurrentLessonView : ListView
{
    [Header("CardsAppCurrentLessonView")]
    [SerializeField]
    protected GameObject viewWindow;
    [SerializeField]
    private GameObject lessonsViewsBackground;
    [SerializeField]
    private GameObject addNewLessonElementButton;
    [SerializeField]
    private PlaceForDropLessonElement fakeAddButtonForDrops;
    [SerializeField]
    private PlaceForDropLessonElement[] placesForDropsLessonElements;
    [SerializeField]
    private PlaceForDropLessonElement[] placesForNewPositionElements;
    [SerializeField]
    private Canvas placesForDropsCanvas;
    [SerializeField]
    protected PagesController pagesController;
    [SerializeField]
    protected int elementsPerPage = 10;
    [SerializeField]
    protected GameObject frameBackground;

    [Header("Switcher Pages Panel")]
    [SerializeField]
    protected GameObject switcherPagesPanel;
    
    [SerializeField] protected DummyLessonElementGUI dummyLessonElementGUI;
    
    /// <summary>
    /// The starting sorting order is saved so that ChangePlacesForDropsLayer can raise the canvas
    /// by 3 and later put it back exactly.
    /// </summary>
    private int startForDropsLayer;
    private int pickedElelementIndex = -1;
    private bool isSwaping;

    public IReadOnlyList<LessonElementGUI> LessonElementGuis => ViewElements.Cast<LessonElementGUI>().ToList();
    public bool ViewShowed => viewWindow.activeSelf && viewWindow.activeInHierarchy;

    protected virtual void Awake()
    {
        startForDropsLayer = placesForDropsCanvas.sortingOrder;
        currentPage = 0;
        pickedElelementIndex = -1;
    }

    public void PlayElement(int elementIndex)
    {
        // Turns a global index into a page and slot. For element 23 with 10 per page, that is page
        // 2, slot 3. The page is rebuilt only if it is not already showing.
        var pageIndex = CalculateElementPage(elementIndex);
        if (currentPage != pageIndex)
        {
            SetUp(pageIndex);
        }
        
        var indexElement = elementIndex % elementsPerPage;
        LessonElementGuis[indexElement].OnClick();
    }

    public virtual void ShowCurrentLessonView(bool show)
    {
        ShowViewAndBackground(show);
    }

    public void ShowViewAndBackground(bool show)
    {
        viewWindow.SetActive(show);
        LessonsBackgroundShow(show);
    }

    public void LessonsBackgroundShow(bool show)
    {
        lessonsViewsBackground.SetActive(show);
    }

    public void HandlePointerEnter(LessonElementGUI target)
    {
        // The dummy is left where it is during a swipe so that it keeps showing the picked
        // element.
        if (isSwaping)
        {
            return;
        }
            
        var indexToSet = target.currentPositionInLesson;
            
        dummyLessonElementGUI.SetPositionElement(indexToSet);
            
        // The dummy takes the hovered element's global position, its screen position and its data,
        // so it sits over that element.
        dummyLessonElementGUI.transform.position = target.transform.position;
            
        dummyLessonElementGUI.SetData(_dataElements[indexToSet]);
            
        dummyLessonElementGUI.gameObject.SetActive(true);
    }

    #region DataBinded

    public override List<object> DataElements
    {
        get { return _dataElements; }
        set
        {
            _dataElements = value;
            // Rounds up. For example, 25 items over 10 views gives 3 pages.
            TotalPages = Mathf.CeilToInt((float) value.Count / viewElements.Count);
            SetUp(currentPage);
        }
    }
    #endregion
    protected override void SetUp(int page = 0)
    {
        // This checks the stored currentPage, not the requested page. If the stored page is now
        // out of range, for example because the data shrank, the request is replaced with 0.
        if (!IsCurrentPageInRangeOfPages)
        {
            page = 0;
        }

        SetCurrentPage(page);
        ShowBrowsingButtons();
        // This is the global index of the first slot. Page 2 with 10 views starts at 20.
        var currentPageIndex = page * ViewElements.Count;
        for (var i = 0; i < ViewElements.Count; i++)
        {
            SetUpElementGUI(ViewElements[i] as LessonElementGUI, currentPageIndex);
            currentPageIndex++;
        }
        ShowAddNewElementButton();
        BuildPlacesForDrops();

        // During a swipe the dummy stays active, so changing page while dragging keeps it on
        // screen.
        if (!isSwaping)
        {
            dummyLessonElementGUI.gameObject.SetActive(false);
        }
    }

    private void SetUpElementGUI(LessonElementGUI lessonElement, int elementIndex)
    {
        lessonElement.SetPositionElement(elementIndex);

        // The picked element's own slot stays blank while it is being dragged.
        if (elementIndex == pickedElelementIndex)
        {
            lessonElement.SetNullData();
            return;
        }

        // Slots past the end of the data get null.
        var elementData = _dataElements.Count > elementIndex
            ? _dataElements[elementIndex]
            : null;
        
        lessonElement.SetData(elementData);

        lessonElement.SetChangingElementInteract(true);
    }

    public void UpdatePictureInLesson()
    {
        foreach (var lessonElement in LessonElementGuis.Where(element => element.elementData != null))
        {
            lessonElement.UpdatePictures();
        }
    }

    private void ShowAddNewElementButton()
    {
        // The add button and the fake drop target appear when any view element's GameObject is
        // inactive. The fake target takes the index equal to the data count, which is one past the
        // last element.
        var resultFind = ViewElements.Any(element => !element.gameObject.activeSelf);
        addNewLessonElementButton.SetActive(resultFind);
        
        fakeAddButtonForDrops.gameObject.SetActive(resultFind);
        fakeAddButtonForDrops.SetPlacePosition(_dataElements.Count);
        fakeAddButtonForDrops.HidePointer();
    }
    
    public void InteractChangingElements(bool interact)
    {
        if (LessonElementGuis == null)
        {
            return;
        }
        
        foreach (LessonElementGUI lessonElement in LessonElementGuis)
        {
            lessonElement.SetChangingElementInteract(interact);
        }
    }

    #region DraggableElements
    
    private void BuildPlacesForDrops()
    {
        for (var i = 0; i < placesForDropsLessonElements.Length; i++)
        {
            // Drop targets use global indices for the current page. They are active only for
            // indices inside the current lesson's ObjectsInLesson. The new-position targets are
            // repositioned but their active state is not changed.
            var placeIndex = i + currentPage * elementsPerPage;

            var placeForDrop = placesForDropsLessonElements[i];
            placeForDrop.gameObject.SetActive(placeIndex < CardsAppLessonsController.Instance.CurrentLesson.ObjectsInLesson.Count);
            placeForDrop.SetPlacePosition(placeIndex);
            placeForDrop.HidePointer();

            var placeElement = placesForNewPositionElements[i];
            placeElement.SetPlacePosition(placeIndex);
            placeElement.HidePointer();
        }
    }

    public void ChangePlacesForDropsLayer(bool up)
    {
        placesForDropsCanvas.sortingOrder = up ? startForDropsLayer + 3 : startForDropsLayer;
    }

    public void StartSwipeElements(int elementIndex)
    {
        // isSwaping is set before UpdateDraggableElementGUI, so that call blanks the picked slot
        // instead of restoring it. The index is stored afterwards.
        isSwaping = true;
        UpdateDraggableElementGUI(elementIndex);
        SetActiveSwipeGUI(true);
        pickedElelementIndex = elementIndex;
    }

    public void EndSwipeElements()
    {
        // isSwaping is cleared first so that UpdateDraggableElementGUI puts the element's data
        // back instead of resetting it.
        isSwaping = false;
        
        if(pickedElelementIndex != -1)
            UpdateDraggableElementGUI(pickedElelementIndex);
        
        SetActiveSwipeGUI(false);
        dummyLessonElementGUI.EndDragForced();
        pickedElelementIndex = -1;
    }

    private void SetActiveSwipeGUI(bool active)
    {
        dummyLessonElementGUI.gameObject.SetActive(active);
        SetActiveSwitcherPagesPanel(active);
    }

    private void UpdateDraggableElementGUI(int elementIndex)
    {
        if (isSwaping)
        {
            (ViewElements[elementIndex % elementsPerPage] as LessonElementGUI).ResetData();
            return;
        }

        // Data is restored only when the element is on the current page. For example, element 23
        // with 10 per page fills slot 3 of page 2.
        if (currentPage == elementIndex / elementsPerPage)
        {
            ViewElements[elementIndex % elementsPerPage].SetData(_dataElements[elementIndex]);
        }
    }
    
    #endregion

    private bool IsCurrentPageInRangeOfPages => currentPage >= 0 && currentPage < TotalPages;
    
    protected int CalculateElementPage(int indexElement)
    {
        return Mathf.FloorToInt((float) indexElement / elementsPerPage);
    }

    protected override void ShowBrowsingButtons()
    {
        frameBackground.SetActive(TotalPages > 1);
    }

    protected override void SetCurrentPage(int num = 0)
    {
        if (num == -1)
        {
            num = 0;
        }

        // A page past the end is clamped to the last one. Asking for 5 with 3 pages gives 2.
        if (num + 1 > TotalPages)
        {
            num = TotalPages - 1;
        }

        currentPage = num;

        // The labels wrap around. On page 0 of 3 they read "3 <<", "1", "2". On the last page the
        // next label reads ">> 1". Otherwise the previous label is num itself, which is the
        // 1-based number of the page before.
        var prevPageText = currentPage > 0 ? num.ToString() : $"{TotalPages} <<";
        var currentPageText = (num + 1).ToString();
        var nextPageText = (currentPage +1) == TotalPages ? ">> 1" : (num + 2).ToString();
        pagesController.ChangePage(prevPageText, currentPageText, nextPageText);
    }
    
    public override void NextPage()
    {
        // Past the last page this wraps to 0, and before page 0 it wraps to TotalPages - 1.
        GoToPage(currentPage + 1 < TotalPages ? currentPage + 1 : 0);
    }

    public override void PrevPage()
    {
        GoToPage(currentPage - 1 >= 0 ? currentPage - 1 : TotalPages - 1);
    }

    protected void SetActiveSwitcherPagesPanel(bool active)
    {
        // The page switcher appears only when swiping is active and there is more than one page.
        switcherPagesPanel.SetActive(active && TotalPages > 1);
    }
    
    protected void GoToPage(int page)
    {
        AudioManager.ClickSound();
        SetUp(page);
    }
}
