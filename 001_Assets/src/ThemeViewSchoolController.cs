/*
 * Drives the school theme view. On Awake it registers itself as the shared CardsViewBase instance,
 * builds the deck list from the current stage's level maps, and makes page changes close the
 * request editor tool box. Selecting a theme shows a loading window, loads the theme's facts and
 * tests filtered by product, and shows the return-to-parent button when the theme's node has a
 * grandparent in the theme tree. Assigning DataElements pages the data and notifies OnDataChanges
 * listeners. SetUp then clamps the page, updates the page labels and lets a nested displayer
 * decide which models fill the view elements: facts only, tests only, or all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Scripts.CL.UI;

public class ThemeViewSchoolController : ThemeViewController
{
    [Header("Theme View School Controller")]
    [SerializeField] private DeckImage deckMarker = default;
    [SerializeField] private DelegateToolTipHolder deckToolTipHolder = default;
    [SerializeField] private GameObject returnToMotherTheme = default;
    [SerializeField] private CardToolTipHolder returnToMotherThemeToolTip = default;
    [SerializeField] private PagesController pagesController = default;

    private const string THEME_RODIT_PADEJ = "interface_label_525";
    private const string DECK_TOOL_TIP = "interface_label_986";
    private const string DEFAULT_THEME = "default";
    /// <summary>
    /// Milliseconds SelectTheme waits after starting the data load, before it chooses the content
    /// filter and hides the loading window.
    /// </summary>
    private const int ENTRANCE_THEME_DELAY = 1000; 
    
    /// <summary>
    /// Receives the new elements cast to ThemeModelData each time DataElements is assigned; Cast
    /// throws if any element is not a ThemeModelData.
    /// </summary>
    public UnityEvent<IReadOnlyList<ThemeModelData>> OnDataChanges = new();

    /// <summary>
    /// Uses an as cast, so this is null when the shared CardsViewBase instance is some other view
    /// type.
    /// </summary>
    public static ThemeViewSchoolController Instance =>
        CardsViewBase.Instance as ThemeViewSchoolController;

    protected override void Awake()
    {
        // Set first so that Instance resolves to this controller for anything that runs
        // afterwards.
        CardsViewBase.Instance = this;
        InitThemes();
        pagesController.OnChangePage += () => 
                                         CardsAppSchoolController.Instance.CloseRequestEditorToolBoxForced();
        
        // Starts with no theme selected.
        SetCurrentTheme(String.Empty);
    }

    protected override void InitThemes()
    {
        var totalDecks = TagRepository.Instance.GetDecks();
        
        // The decks are the levels of the current stage's level maps, ordered by each map's
        // fromStage, flattened, and kept only if the tag repository lists them among its decks. A
        // level that appears in two maps appears twice.
        decks = LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId)
                                           .LevelsData.Values
                                           .OrderBy(map => map.fromStage)
                                           .SelectMany(value => value.levels)
                                           .Where(theme => totalDecks.Contains(theme))
                                           .ToList();
    }

    public override List<object> DataElements
    {
        get => _dataElements;
        set
        {
            // The setter does not store value itself; it hands it to SetPages and then gives
            // listeners a typed list.
            SetPages(value);
            OnDataChanges.Invoke(value.Cast<ThemeModelData>().ToList());
        }
    }

    /// <summary>
    /// Clears the view elements before filling them, so a theme with no models leaves every slot
    /// blank. page defaults to 0 and is clamped by SetCurrentPage.
    /// </summary>
    protected override void SetUp(int page = 0)
    {
        CardsInView.Clear();
        TestsInView.Clear();

        CalculateTotalPages();
        SetCurrentPage(page);
        ShowBrowsingButtons();

        foreach (var b in ViewElements)
        {
            b.SetData(null);
        }

        if (ModelsInTheme.Count < 1)
        {
            return;
        }

        // The displayer fills the view elements for currentPage and adds the shown card and test
        // GUIs to CardsInView and TestsInView. The deck list's element count is passed as the page
        // size.
        showDataLogic.GetDisplaiedDataElements(ModelsInTheme, currentPage,
                                               ViewElements, CardsInView, TestsInView, _deckListView.ViewElementsCount);

        SetUpContentMarker();
    }

    protected override void SetUpContentMarker()
    {
    }

    /// <summary>
    /// Clamps num so that -1 becomes 0 and anything past the end becomes TotalPages - 1; with
    /// TotalPages 0 this leaves currentPage at -1. Example with TotalPages 3: num 2 gives current
    /// "3", next "&gt;&gt; 1" (it wraps to the first page) and previous "2". num 0 gives previous
    /// "3 &lt;&lt;" and next "2".
    /// </summary>
    protected override void SetCurrentPage(int num = 0)
    {
        if (num == -1)
            num = 0;
        if (num + 1 > TotalPages)
            num = TotalPages - 1;
        currentPage = num;

        var current = (num + 1).ToString();
        string previous;
        string next;
        
        // True only when there is exactly one page; the side labels are then blank and the
        // switcher buttons are hidden.
        var isShowPages = TotalPages == 1;
        
        if (!isShowPages)
        {
            next = currentPage + 1 == TotalPages ? ">> 1" : (num + 2).ToString();
            previous = currentPage > 0 ? num.ToString() : $"{TotalPages} <<";
        }
        else
        {
            previous = string.Empty;
            next = string.Empty;
        }

        pagesController.ActivePageSwitcherButtons(!isShowPages);
        pagesController.ChangePage(previous, current, next);
    }

    protected override void ShowBrowsingButtons()
    {
        // The frame is visible whenever there is at least one page.
        frameBackground.SetActive(TotalPages > 0);
    }

    public override void NextPage()
    {
        // Wraps past the end: with TotalPages 4, currentPage 3 goes to page 0.
        GoToPage(currentPage + 1 < TotalPages ? currentPage + 1 : 0);
    }

    public override void PrevPage()
    {
        // Wraps before the start: with TotalPages 4, currentPage 0 goes to page 3.
        GoToPage(currentPage - 1 >= 0 ? currentPage - 1 : TotalPages - 1);
    }

    public void RebuildDeckListView(List<string> themes)
    {
        // Replaces the deck list contents, one element per theme string.
        _deckListView.DataElements = themes.Cast<object>().ToList();
    }

    /// <summary>
    /// Facts and tests whose dlc fails the product filter are dropped; with no filter set, all are
    /// kept. Because this method is async void, SelectTheme's call to it does not wait for the
    /// data.
    /// </summary>
    protected override async void SetUpByTagAsync(string theme, Sprite spriteShadowDeck)
    {
        var factCards = FactsController.Instance.GetFactsByTagAndFilteredByOrder(theme).ToList();
        var testDatas = TestsRepository.Instance.GetTestsByTagAndFilteredByOrder(theme).ToList();

        if (ProductFilter.ProductFilterPredicate != null)
        {
            factCards.RemoveAll(fact => !ProductFilter.ProductFilterPredicate(fact.dlc));
            testDatas.RemoveAll(test => !ProductFilter.ProductFilterPredicate(test.dlc));
        }

        var newDataElements = await GetDataElements(factCards, testDatas, GetNestedThemes(theme), spriteShadowDeck, false);

        // Assigning through the property pages the elements and raises OnDataChanges.
        DataElements = newDataElements;

        ContentController.Instance.TestsButtonsControl();
    }

    public override void Test()
    {
        // NPCs are silenced and the test view is shown before the test starts.
        QuestController.ShutUpEveryoneNPC();

        TestView.Instance.ShowTestView(true);

        StartTest();
    }

    protected override void SetSwipesActions()
    {
        // Swipes on the deck area page the deck list, while swipes on the theme area page this
        // view.
        SwipeDetector.SetRightLeftSwipe(decksSwipeDetector, _deckListView.PrevPage, _deckListView.NextPage);
        SwipeDetector.SetRightLeftSwipe(themeSwipeDetector, PrevPage, NextPage);
    }

    public void SelectTheme(string theme)
    {
        // Selects a theme without a shadow sprite or callback.
        SelectTheme(theme, null, null);
    }
    
    /// <summary>
    /// The current theme is set before the data load starts and before Show, so both use the new
    /// theme. The load is not awaited, so after the fixed 1000 ms delay the loading window is
    /// hidden whether or not the data has arrived.
    /// </summary>
    public override async void SelectTheme(string theme, Sprite spriteShadowDeck, Action callbackAfterSay = null)
    {
        CardsAppSchoolController.Instance.FinishSearch();

        SceneLoadController.Instance.SetLoadingText(StringExtension.GetLocalization(("interface_label_351")));
        ShowLoadingWindow(true);
        
        SetCurrentTheme(theme);
        SetUpByTagAsync(theme, spriteShadowDeck);

        Show(true);

        CardsAppSchoolController.Instance.SayTheme(theme);

        await Task.Delay(ENTRANCE_THEME_DELAY);
        ChooseContentFilter();
        ShowLoadingWindow(false);

        CardsAppLessonsController.Instance.HideLessonPreview();

        // The return button appears only when the theme's parent node itself has a parent.
        ShowReturnToMotherTheme(TagRepository.Instance.ThemesTree.Nodes[CurrentTheme].Parent.Parent != null);
    }

    private void ShowLoadingWindow(bool show)
    {
        // The lesson preview is hidden while the loading window is shown and is shown again when
        // the loading window hides.
        CardsAppLessonsController.Instance.LessonPreview.SetActiveLessonPreview(!show);
        SceneLoadController.Instance.Show(show);
    }

    /// <summary>
    /// Showing registers the themes window with the app controller, refreshes the search field and
    /// deck marker, and tells ContentController which theme is shown. Hiding only deactivates the
    /// window.
    /// </summary>
    public override void Show(bool state)
    {
        if (state)
        {
            SetActiveThemeWindow(true);
            CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.ThemesWindow, false, CurrentTheme);
            CardsAppSchoolController.Instance.IsOnRecordModeToggle();
            CardsAppSchoolController.Instance.SetActiveSearchField();
            SetDeckMarker();
            ContentController.Instance.ShowTheme(CurrentTheme);
        }
        else
        {
            SetActiveThemeWindow(false);
        }
    }

    public override void Hide()
    {
        // The return button is hidden before the base hide runs, and any search is ended
        // afterwards.
        ShowReturnToMotherTheme(false);
        BaseHide();
        CardsAppSchoolController.Instance.FinishSearch();
    }

    public void ReturnToMotherTheme()
    {
        // Logs an Out event for the theme being left, then selects the theme stored in the parent
        // node.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Theme_" + CurrentTheme);
        CardsAppSchoolController.Instance.FinishSearch();
        SelectTheme(TagRepository.Instance.ThemesTree.Nodes[CurrentTheme].Parent.Data);
    }

    private void SetToolTipReturnToMotherTheme()
    {
        // Joins localized parts: a label, the THEME_RODIT_PADEJ label, and the current theme's
        // name, looked up through its DeckSounds key, in guillemets.
        var toolTiptext = LanguageControl.languagecontrol.GetbyIndex("interface_label_509") + " " + LanguageControl.languagecontrol.GetbyIndex(THEME_RODIT_PADEJ) + " «" + LanguageControl.languagecontrol.GetbyIndex(TagRepository.Instance.DeckSounds[CurrentTheme]) + "»";
        returnToMotherThemeToolTip.SetCardNameToToolTip(toolTiptext);
    }

    private void SetDeckMarker()
    {
        // The text is passed as a lambda, so it reads CurrentTheme when the holder calls it, not
        // when it is linked.
        deckToolTipHolder.LinkToolTip(() => LanguageControl.languagecontrol.GetbyIndex(DECK_TOOL_TIP) + " «" + LanguageControl.languagecontrol.GetbyIndex(TagRepository.Instance.DeckSounds[CurrentTheme]) + "»");

        // If no sprite is found for the current theme, the marker falls back to the image of the
        // default theme key.
        deckMarker.SetImage(CurrentTheme, (sprite, spriteId) =>
        {
            if (sprite == null)
                SetDefaultDeckImage(deckMarker);
        });
    }

    public void SetDefaultDeckImage(DeckImage image)
    {
        image.SetImage(DEFAULT_THEME);
    }

    private void ShowReturnToMotherTheme(bool show)
    {
        returnToMotherTheme.SetActive(show);

        if (show)
            SetToolTipReturnToMotherTheme();
    }

    /// <summary>
    /// This override and the ones below it are empty except SetSpeedAnimationsCards, so filter
    /// choice, deck and card state reloads, deck loading UI, click animations, counters and
    /// notifications do nothing in this view.
    /// </summary>
    protected override void ChooseContentFilter()
    {
    }

    public override void ReloadStateDecks(int energy, int amount)
    {
    }

    public override void ReloadStateCards(int energy, int amount)
    {
    }

    public override void EnableLoadingUIOnDecks(List<string> decks)
    {
    }

    public override void DisableLoadingUIOnDecks(List<string> decks)
    {
    }

    public override void SetSpeedAnimationsCards(bool showAnimations)
    {
        ContentController.Instance.StateEnergyBarCanvas(showAnimations, -100);
    }

    public override void DisableClickAnimationForAllCards()
    {
    }

    public override void UpdateUnListenCounter(List<string> tags)
    {
    }

    public override void ShowNotificationDeck(bool notification)
    {
    }

    public override void ShowNotificationCards(bool notification)
    {
    }

   
    /// <summary>
    /// Base for the strategies that decide which models of a page go into the view elements. The
    /// theme filter is fixed at construction and used both for counting and for rebuilding pages.
    /// </summary>
    public abstract class DisplayerDataElments
    {
        protected Func<ThemeModelData, bool> filterThemeData;

        public abstract void GetDisplaiedDataElements(Dictionary<int, List<ThemeModelData>> modelsInTheme, int page,
                                                      List<DataBinded> viewElements, List<CardGUI> cardsInView,
                                                      List<TestGUI> testsInView, int countElementsOnPage);

        public DisplayerDataElments(DisplayThemeTypes displayType)
        {
            filterThemeData = SetFilterDisplayTheme(displayType);
        }

        /// <summary>
        /// Counts, across all pages, the non-empty models that match the available content types,
        /// minus the non-empty themed models the filter flags. Example with only facts available: a
        /// page with 3 non-empty models whose TestData is null, plus 1 flagged themed model, gives
        /// 3 - 1 = 2. Flagged models are subtracted whatever their content type.
        /// </summary>
        public int CountCorrectElements(Dictionary<int, List<ThemeModelData>> modelsInTheme, List<ContentType> avaiablesContent)
        {
            int result = 0;
            var avaibleFacts = avaiablesContent.Contains(ContentType.Facts);
            var avaibleTest = avaiablesContent.Contains(ContentType.Tests);
            var avaibleAll = avaibleTest && avaibleFacts;

            var count = 0;

            if (avaibleFacts || avaibleTest)
            {
                foreach (var pageModels in modelsInTheme.Values)
                {
                    // With both types available, every non-empty model counts. With only tests,
                    // models with null CardData count; with only facts, models with null TestData
                    // count.
                    count = pageModels.Count(model => !model.EmptyModel && (avaibleAll ||
                                                                       (model.CardData == null && avaibleTest) ||
                                                                       (model.TestData == null && avaibleFacts)));
                    count -= pageModels.Count(model => !model.EmptyModel && !string.IsNullOrEmpty(model.Theme) &&
                                                 filterThemeData(model));
                    result += count;
                }
            }
            else
            {
                // With neither type available, every non-empty model on every page counts and the
                // theme filter is not applied.
                foreach (var pageModels in modelsInTheme.Values)
                {
                    count = pageModels.Count(model => !model.EmptyModel);
                    result += count;
                }
            }

            return result;
        }

        protected Func<ThemeModelData, bool> SetFilterDisplayTheme(DisplayThemeTypes displayType)
        {
            // Flags a model when HasAnyDataNestedThemes returns false for its theme; any other
            // display type flags nothing.
            if (displayType == DisplayThemeTypes.HideDataWithoutTheme)
                return modelData => !CheckerDataThemeService.HasAnyDataNestedThemes(modelData.Theme);

            return _ => false;
        }

        /// <summary>
        /// Repages every model in source dictionary order. It keeps non-empty models with null
        /// CardData when excludedCards is true, or with null TestData when it is false, drops
        /// themed models the filter flags, and fills pages of countElementsInOrder. Example: 5 kept
        /// models with a count of 2 give pages 0:[a,b], 1:[c,d], 2:[e].
        /// </summary>
        protected Dictionary<int, List<ThemeModelData>> RebuildModelsInTheme(Dictionary<int, List<ThemeModelData>> modelsInTheme, 
                                                                             bool excludedCards,  int countElementsInOrder)
        {
            var currentPage = 0;

            var result = new Dictionary<int, List<ThemeModelData>>();

            var countElements = countElementsInOrder;

            foreach (var modelsInPage in modelsInTheme)
            {
                var filteredModels = modelsInPage.Value.FindAll(model => !model.EmptyModel &&
                                                                          ((model.CardData == null && excludedCards) ||
                                                                           (model.TestData == null && !excludedCards)))
                                                 .ToList();
                filteredModels.RemoveAll(model => !string.IsNullOrEmpty(model.Theme) && filterThemeData(model));

                for (int i = 0; i < filteredModels.Count; i++)
                {
                    // A page key is created only when a model is placed on it, so no kept models
                    // gives an empty dictionary.
                    if (!result.ContainsKey(currentPage))
                        result.Add(currentPage, new List<ThemeModelData>());

                    result[currentPage].Add(filteredModels[i]);
                    countElements -= 1;

                    // With a count of 0 or less, countElements never reaches exactly zero and
                    // every model lands on page 0.
                    if (countElements == 0)
                    {
                        currentPage += 1;
                        countElements = countElementsInOrder;
                    }
                }
            }

            return result;
        }
    }

    public class DisplayerOnlyFacts : DisplayerDataElments
    {
        public DisplayerOnlyFacts(DisplayThemeTypes displayType) : base(displayType){}

        public override void GetDisplaiedDataElements(Dictionary<int, List<ThemeModelData>> modelsInTheme, int page,
                                                      List<DataBinded> viewElements,
                                                      List<CardGUI> cardsInView, List<TestGUI> testsInView, int countElementsOnPage)
        {
            // excludedCards false keeps the models without test data, which is the facts view.
            var rebuiltModelsInTheme = RebuildModelsInTheme(modelsInTheme, false, countElementsOnPage);
            
            // A page past the rebuilt range leaves the already cleared view elements empty.
            if (!rebuiltModelsInTheme.ContainsKey(page))
                return;
            
            // Stops at the smaller of the page size and the page's model count; viewElements must
            // hold at least that many entries.
            for (int i = 0; i < countElementsOnPage; i++)
            {
                if (i >= rebuiltModelsInTheme[page].Count)
                    break;

                viewElements[i].SetData(rebuiltModelsInTheme[page][i]);

                // Only ModelInThemeGUI elements contribute a card GUI.
                if (viewElements[i] is ModelInThemeGUI gui)
                    cardsInView.Add(gui.CardGUI);
            }
        }
    }

    public class DisplayerOnlyTests : DisplayerDataElments
    {
        public DisplayerOnlyTests(DisplayThemeTypes displayType) : base(displayType){}

        public override void GetDisplaiedDataElements(Dictionary<int, List<ThemeModelData>> modelsInTheme, int page,
                                                      List<DataBinded> viewElements, List<CardGUI> cardsInView,
                                                      List<TestGUI> testsInView, int countElementsOnPage)
        {
            // excludedCards true keeps the models without card data, and each shown element adds
            // its test GUI instead.
            var rebuiltModelsInTheme = RebuildModelsInTheme(modelsInTheme, true, countElementsOnPage);
            
            if (!rebuiltModelsInTheme.ContainsKey(page))
                return;

            for (int i = 0; i < countElementsOnPage; i++)
            {
                if (i >= rebuiltModelsInTheme[page].Count)
                    break;

                viewElements[i].SetData(rebuiltModelsInTheme[page][i]);
                
                if (viewElements[i] is ModelInThemeGUI gui)
                    testsInView.Add(gui.TestGUI);
            }
        }
    }

    public class DisplayerAllElements : DisplayerDataElments
    {
        public DisplayerAllElements(DisplayThemeTypes displayType):base(displayType){}

        public override void GetDisplaiedDataElements(Dictionary<int, List<ThemeModelData>> modelsInTheme, int page,
                                                      List<DataBinded> viewElements,
                                                      List<CardGUI> cardsInView, List<TestGUI> testsInView, int countElementsOnPage)
        {
            // Uses the page exactly as given, with no content-type or theme filtering.
            if (!modelsInTheme.ContainsKey(page))
                return;

            for (int i = 0; i < countElementsOnPage; i++)
            {
                if (i >= modelsInTheme[page].Count)
                    break;

                viewElements[i].SetData(modelsInTheme[page][i]);

                // Each shown ModelInThemeGUI adds both its card GUI and its test GUI.
                if (viewElements[i] is ModelInThemeGUI gui)
                {
                    cardsInView.Add(gui.CardGUI);
                    testsInView.Add(gui.TestGUI);
                }
            }
        }
    }
    
    /// <summary>
    /// Selects the theme filter a displayer is built with.
    /// </summary>
    public enum DisplayThemeTypes
    {
        None,
        HideDataWithoutTheme
    }
}
