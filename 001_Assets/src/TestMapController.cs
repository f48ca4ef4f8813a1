/*
 * Runs the paged theme map. On first use InitializationDatas sorts the current stage's level maps
 * by fromStage and pairs each index with the container whose serial number matches. The containers
 * and their elements then get map ids and theme names. currentMapIndex is shared by paging, the
 * page label, the browse buttons and the swipe actions. OpenMap/CloseMap hide and later restore
 * the test view or the deck window through returnToTestView. ShowMapForNorlalinStory and
 * AfterNorlalinStory move the canvas to a fixed sorting order and back, showing a single centred
 * theme in between.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestMapController : MonoBehaviour
{
    [SerializeField] private List<TestMapElementsContainer> mapElements;
    [SerializeField] private GameObject mapsWindow;
    [SerializeField] private GameObject nextMapButton;
    [SerializeField] private GameObject prevMapButton;
    [SerializeField] private GameObject backButton;
    [SerializeField] private Text pageNum;
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private SwipeDetector swipeDetector;

    public static TestMapController Instance { get; private set; }
    public bool MapShowed => mapsWindow.activeSelf;

    private const int UNDER_NORLALIN_LAYER = 18;
    private Dictionary<string, LevelMapData> testMaps;
    /// <summary>
    /// The key is the page index 0..n-1, matching SerialNumberContainer, not the map id.
    /// </summary>
    private readonly Dictionary<int, TestMapElementsContainer> mapsElementsDictionary = new Dictionary<int, TestMapElementsContainer>();
    private int startMainCanvasLayer;
    private int currentMapIndex;
    /// <summary>
    /// Set by OpenMap only when the test view was open. CloseMap then reopens the tests instead of
    /// the deck window.
    /// </summary>
    private System.Action returnToTestView;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance destroys itself unless PreloaderContent.outOfAccount is set, in
            // which case the newer one takes over Instance.
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
            }
            else
            {
                Instance = this;
            }
        }
    }

    private void Start()
    {
        // Records the inspector sorting order so SetNorlalinLayerMainCanvas can restore it.
        startMainCanvasLayer = mainCanvas.sortingOrder;
        SetSwipesActions();
    }

    private void InitializationDatas()
    {
        // Builds the data once. Running it a second time would call Add with existing keys and
        // throw.
        if (testMaps != null) return;

        testMaps = new Dictionary<string, LevelMapData>(LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId).LevelsData)
            .OrderBy(map => map.Value.fromStage).ToDictionary(map => map.Key, map => map.Value);

        for (int i = 0; i < testMaps.Count; i++)
        {
            // mapElements needs a container for every serial number from 0 to Count-1. If one is
            // missing, Find returns null and the next line throws.
            mapsElementsDictionary.Add(i, mapElements.Find(map => map.SerialNumberContainer == i));
            mapsElementsDictionary[i].SetData(testMaps.Keys.ToList()[i]);
        }
    }

    private void InitializationAllMap()
    {
        // Shows the current page, then rebinds every element of every map. Each element gets its
        // theme name back, which resets it to its home position.
        ShowMapByCurrentMapIndex();

        for (var i = 0; i < testMaps.Count; i++)
        {
            InitializationMap(i);
        }
    }

    private void InitializationMap(int mapIndex)
    {
        for (var i = 0; i < mapsElementsDictionary[mapIndex].TestMapElements.Count; i++)
        {
            // Element i of a container is bound to level i of its map, so a container must have no
            // more elements than its map has levels.
            mapsElementsDictionary[mapIndex].TestMapElements[i].SetData(testMaps[mapsElementsDictionary[mapIndex].MapId].levels[i]);
        }
    }

    public void OpenMap(int mapIndex = 0)
    {
        AudioManager.ClickSound();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "ThemeMap");
        // The index is set before the data is built and the label written, so both use the
        // requested page.
        currentMapIndex = mapIndex;
        InitializationDatas();
        SetPageNum();

        ShowMapByCurrentMapIndex();
        ShowMapsWindow(true);
        InitializationAllMap();
        BrowsingButtonsShow();

        // When tests were showing they are hidden now and reopened on close. Otherwise, with a
        // current theme set, card animation speed and the energy bar are turned down.
        if (TestView.Instance.TestsIsShowed)
        {
            returnToTestView = () =>
            {
                ThemeViewController.Instance.Test();
            };
            TestView.Instance.ShowTestView(false);
        }
        else
        {
            returnToTestView = null;

            if (!string.IsNullOrEmpty(ThemeViewController.Instance.CurrentTheme))
            {
                CardsViewBase.Instance.SetSpeedAnimationsCards(false);
                ContentController.Instance.StateEnergyBarCanvas(false);
            }
        }
    }

    public void CloseMap()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "ThemeMap");
        AudioManager.ClickSound();
        // Only the current page is hidden, since paging leaves other pages already hidden.
        HideMapByCurrentMapIndex();
        ThemeViewController.Instance.ReloadStateDecks();
        ShowMapsWindow(false);

        if (returnToTestView != null)
        {
            returnToTestView.Invoke();
        }
        else
        {
            ContentController.Instance.SetActiveDecksAndThemeWindow(true);
        }
    }

    public void ShowMapForNorlalinStory(string theme)
    {
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        InitializationDatas();
        CloseAllMap();

        // Picks the first map whose levels contain the theme. If no map has it, currentMapIndex
        // keeps its previous value.
        foreach (var map in testMaps.Where(map => map.Value.levels.Any(element => element == theme)))
        {
            currentMapIndex = testMaps.Keys.ToList().FindIndex(key => key == map.Key);
            break;
        }
        ShowBackButton(false);
        SetNorlalinLayerMainCanvas(true);
        SetPageNum();
        ShowMapByCurrentMapIndex();
        ShowMapsWindow(true);
        ShowOnlyOneTheme(theme);
        BrowsingButtonsShow(true);
    }

    public void AfterNorlalinStory()
    {
        // Does nothing unless the map window is still open.
        if (!MapShowed) return;

        ShowBackButton(true);
        SetNorlalinLayerMainCanvas(false);
        InitializationAllMap();
        BrowsingButtonsShow();
    }

    private void SetNorlalinLayerMainCanvas(bool toNorlalinLayer)
    {
        // Moves the canvas to the fixed UNDER_NORLALIN_LAYER order, or back to the order saved in
        // Start. The page background follows, and the energy bar is hidden while the canvas is in
        // that layer.
        mainCanvas.sortingOrder = !toNorlalinLayer ? startMainCanvasLayer : UNDER_NORLALIN_LAYER;
        mapsElementsDictionary[currentMapIndex].SetBackgroundLayer(mainCanvas.sortingOrder);
        ContentController.Instance.StateEnergyBarCanvas(!toNorlalinLayer);
    }

    private void BrowsingButtonsShow(bool forceHide = false)
    {
        // Example with three maps: index 0 shows only next, index 2 shows only previous, and
        // forceHide hides both.
        prevMapButton.SetActive(!forceHide && currentMapIndex > 0);
        nextMapButton.SetActive(!forceHide && currentMapIndex < mapsElementsDictionary.Count - 1);
    }

    public void ShowOnlyOneTheme(string theme)
    {
        ShowMapByCurrentMapIndex();

        for (var i = 0; i < mapsElementsDictionary[currentMapIndex].TestMapElements.Count; i++)
        {
            // Every other element is cleared with null, which sends it home. The matching element
            // is rebound and moved to the centre.
            if (testMaps[mapsElementsDictionary[currentMapIndex].MapId].levels[i] != theme)
            {
                mapsElementsDictionary[currentMapIndex].TestMapElements[i].SetData(null);
            }
            else
            {
                mapsElementsDictionary[currentMapIndex].TestMapElements[i].SetData(testMaps[mapsElementsDictionary[currentMapIndex].MapId].levels[i]);
                mapsElementsDictionary[currentMapIndex].TestMapElements[i].GoToCenter();
            }
        }
    }

    private void ShowMapsWindow(bool show)
    {
        mapsWindow.SetActive(show);
    }

    public void NextMap()
    {
        AudioManager.ClickSound();
        HideMapByCurrentMapIndex();
        // No bounds check here: paging relies on the next button being hidden on the last page,
        // and the swipe handlers check the same button.
        currentMapIndex += 1;
        BrowsingButtonsShow();
        SetPageNum();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ThemeMapBrowsing, "MapId = " + mapsElementsDictionary[currentMapIndex].MapId);
        ShowMapByCurrentMapIndex();
    }

    public void PreviousMap()
    {
        AudioManager.ClickSound();
        HideMapByCurrentMapIndex();
        currentMapIndex -= 1;
        BrowsingButtonsShow();
        SetPageNum();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.ThemeMapBrowsing, "MapId = " + mapsElementsDictionary[currentMapIndex].MapId);
        ShowMapByCurrentMapIndex();
    }

    private void SetPageNum()
    {
        // The label is 1-based, so index 0 shows "1".
        pageNum.text = $"{(currentMapIndex + 1).ToString()}";
    }

    private void ShowMapByCurrentMapIndex()
    {
        mapsElementsDictionary[currentMapIndex].gameObject.SetActive(true);
    }

    private void HideMapByCurrentMapIndex()
    {
        mapsElementsDictionary[currentMapIndex].gameObject.SetActive(false);
    }

    public void ShowBackButton(bool show)
    {
        backButton.SetActive(show);
    }

    public void CloseAllMap()
    {
        foreach (var map in mapsElementsDictionary)
        {
            map.Value.gameObject.SetActive(false);
        }
    }

    protected void SetSwipesActions()
    {
        // A swipe pages only while the matching button is active, which keeps currentMapIndex in
        // range.
        SwipeDetector.SetRightLeftSwipe(swipeDetector, () =>
        {
            if (prevMapButton.activeInHierarchy)
            {
                PreviousMap();
            }
        }, () =>
        {
            if (nextMapButton.activeInHierarchy)
            {
                NextMap();
            }
        });
    }

    public void DisableSwipeDetector(bool disable)
    {
        // Detectors without AvailableThisDetector are never toggled.
        if (swipeDetector.AvailableThisDetector)
        {
            swipeDetector.enabled = !disable;
        }
    }
}
