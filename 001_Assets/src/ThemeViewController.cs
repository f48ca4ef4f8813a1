/*
 * Drives a paged browser for the decks of the current game stage and for the cards and tests
 * inside a selected theme, and switches between that deck view and a lesson-history view.
 * Assigning DataElements runs SetPages, which splits the elements into ModelsInTheme pages keyed
 * from 0 and records in firstEmptyPage the first page that begins with an empty model. SetUp then
 * fills the view elements for one page, and page numbering, content toggles, warning messages and
 * forgotten-fact arrows all read ModelsInTheme together with currentPage. The cooldownBuildingView
 * flag serialises this work: page builds wait for it, and page turns are dropped while it is set.
 * Awake must run first because it sets the shared Instance, the display logic, the swipe bindings
 * and the deck list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class ThemeViewController : CardsViewFabric<CardGUI>
{
    [SerializeField]
    private GameObject purchaseWindow;
    [SerializeField]
    private ResourceImage purchaseKitImage;
    [SerializeField]
    private Text kitPrice;
    [SerializeField]
    private LessonsInDecksView lessonsInDecksView;
    [SerializeField]
    private Toggle themeToggle;
    [SerializeField]
    private Toggle lessonToggle;
    [SerializeField]
    private Toggle bigThemeToggle;
    [SerializeField]
    private GameObject themesContentHolder;

    [Header("Browsing different types elements in view message")]
    [SerializeField]
    private GameObject cardsTestsMessage;
    [SerializeField]
    private GameObject testsCardsMessage;

    [SerializeField]
    private Toggle cardsToggle;
    [SerializeField]
    private Toggle testsToggle;
    [SerializeField]
    private GameObject intoThemesContentHolder;
    [SerializeField]
    protected GameObject frameBackground;

    [Header("Messages between themes and lessonHistory")]
    [SerializeField]
    private GameObject themesLessonsMessage;
    [SerializeField]
    private GameObject lessonsThemesMessage;
    
    [Header("Swipe detectors")]
    [SerializeField]
    protected SwipeDetector decksSwipeDetector;
    [SerializeField]
    private SwipeDetector lessonHistorySwipeDetector;
    [SerializeField]
    private SwipeDetector tlMessageSwipeDetector;
    [SerializeField]
    private SwipeDetector ltMessageSwipeDetector;
    [SerializeField]
    protected SwipeDetector themeSwipeDetector;

    [Header("Display Themes")]
    [SerializeField]
    private ThemeViewSchoolController.DisplayThemeTypes displayThemeType;

    /// <summary>
    /// Location argument for the ChangeContentFilter event logged in SetUpContentMarker.
    /// </summary>
    private const string THEME_LOCATION = "themes";
    public const string CARDS = "interface_label_757";
    public const string TESTS = "interface_label_758";
    
    /// <summary>
    /// The `as` cast yields null when the list view is another type, and every caller here
    /// dereferences it directly, so the assigned list view must be a CardsAppDeckListView.
    /// </summary>
    public CardsAppDeckListView deckViewDownCast {
        get {
        return _deckListView as CardsAppDeckListView;
        }
    }

    /// <summary>
    /// Key passed to QuestController.GetNPC to reach the speaking character.
    /// </summary>
    public const string NORLALIN = "norlalin";

    public bool PurchaseWindowShow
    {
        get {
            return purchaseWindow.activeSelf;
        }
    }
    
    protected int TotalPages { get; set; }

    /// <summary>
    /// Refilled by SetUp next to CardsInView, one CardGUI and one TestGUI per ModelInThemeGUI slot,
    /// so both lists share indexes.
    /// </summary>
    public readonly List<TestGUI> TestsInView = new List<TestGUI>();  
    /// <summary>
    /// Page index to that page's models. SetPages adds keys 0 to n-1 without gaps, which NextPage,
    /// PrevPage and the page-count checks rely on.
    /// </summary>
    public readonly Dictionary<int, List<ThemeModelData>> ModelsInTheme = new Dictionary<int, List<ThemeModelData>>();  
    /// <summary>
    /// True while SetPages builds pages and for 500 ms after each page turn. SetPages waits for it
    /// to clear, and GoToPage ignores requests while it is set.
    /// </summary>
    protected bool cooldownBuildingView = false;
    protected List<string> decks;

    /// <summary>
    /// Returns with only a log when the theme has no sound. Otherwise the current speech is stopped
    /// before the theme's sound plays, so the two do not overlap.
    /// </summary>
    public void NorlalinSayTheme(string theme)
    {
        if(!TagRepository.Instance.DeckSounds.ContainsKey(theme)) {
            Debug.Log("Norlalin can't say this theme: "+theme);
            return;
        }
        QuestController.GetNPC(NORLALIN).ShutUp();
        QuestController.GetNPC(NORLALIN).Say(TagRepository.Instance.DeckSounds[theme]);
    }
    
    /// <summary>
    /// Casts the shared base instance set in Awake, so it is null while that instance is a view of
    /// another type.
    /// </summary>
    public static ThemeViewController Instance
    {
        get
        {
            return CardsViewBase.Instance as ThemeViewController;
        }
    }

    /// <summary>
    /// CurrentTheme is set to "" in Hide, so an empty or null theme means the deck list is showing.
    /// </summary>
    private bool IsIntoTheme
    {
        get
        {
            return !string.IsNullOrEmpty(CurrentTheme);
        }
    }

    public override List<string> Decks => decks;

    /// <summary>
    /// Searches each page for a model whose card id matches. page is assigned before the search, so
    /// after the break it still names the page that matched. When no page matches, the saved game
    /// data is asked, and a card missing there too reports Unavailable.
    /// </summary>
    public override CardsState StateById(string id)
    {
        List<List<ThemeModelData>> models = ModelsInTheme.Values.ToList();
        
        int page = -1;
        int cardIndexInView = -1;
        for(int i = 0; i < models.Count; i++) {
            page = i;
            cardIndexInView = models[page].FindIndex((model) => { return model.CardData?.Card._id == id; });
            if(cardIndexInView > -1) break;
        }

        // Also taken when ModelsInTheme is empty, because cardIndexInView then keeps its starting
        // value of -1.
        if(cardIndexInView < 0) 
            return SaveController.Instance.GameDataContainer.GetCard(id)?.state ?? CardsState.Unavailable;
        
        return models[page][cardIndexInView].CardData.Card.state;
    }

    /// <summary>
    /// Instance is set before anything else so the later steps, and other code they reach, can
    /// resolve ThemeViewController.Instance.
    /// </summary>
    protected override void Awake()
    {
        CardsViewBase.Instance = this;
        
        showDataLogic = new ThemeViewSchoolController.DisplayerAllElements(displayThemeType);
        SetSwipesActions();
        InitDeckListView();
        ChooseContentFilter();
        // OnDestroy removes this handler, so the static event keeps no reference to a destroyed
        // view.
        TimeChecker.UpdatedTime += NoInternetMarkersDisable;        
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        TimeChecker.UpdatedTime -= NoInternetMarkersDisable;
    }

    /// <summary>
    /// Takes the level-data entries of the current stage's controller, orders them by fromStage and
    /// flattens their levels into one list of deck names.
    /// </summary>
    protected virtual void InitThemes()
    {
        decks =
            LevelMapRepositoryContainer.Instance.CurrentController(QuestController.Instance.CurrentGameStagesId).
                LevelsData.Values.OrderBy(map => map.fromStage).SelectMany(value => value.levels).ToList();
    }
    
    /// <summary>
    /// The deck list stores elements as objects, hence the Cast. Unlisten counters are then
    /// refreshed for the completed tags, and the lesson toggles are rechecked.
    /// </summary>
    protected void InitDeckListView()
    {
        InitThemes();
        _deckListView.DataElements = decks.Cast<object>().ToList();
        UpdateUnListenCounter(SaveController.Instance.CompleteTags.ToList());
        ShowLessonToggle();

    }
    
    protected virtual void ChooseContentFilter()
    {
        intoThemesContentHolder.SetActive(IsIntoTheme);
        ShowLessonToggle();
    }
    
    /// <summary>
    /// The setter does not store the value directly. It hands it to the async SetPages, so the
    /// getter keeps returning the previous list until that build has passed its wait loop.
    /// </summary>
    public override List<object> DataElements {
        get {
            return _dataElements;
        } 
        set {
            SetPages(value);
        }
    }
    
    /// <summary>
    /// async void, so callers do not wait for it. It polls every 500 ms while another build or a
    /// page-turn cooldown is running, and only then takes over the flag.
    /// </summary>
    protected virtual async void SetPages(List<object> value)
    {
        while (cooldownBuildingView)
            await UniTask.Delay(500);

        ModelsInTheme.Clear();
        cooldownBuildingView = true;
        // Resets firstEmptyPage to -1 before the new pages are scanned, so a boundary from the
        // previous theme cannot carry over.
        SetFirstEmptyPage(-1);

        _dataElements = value;

        // Full pages and the leftover count. For example, 14 elements with 6 per view give
        // fullPages = 2 and leftover = 2, so a third page holds elements 12 and 13.
        var fullPages = _dataElements.Count / _deckListView.ViewElementsCount;
        var leftover = _dataElements.Count % _deckListView.ViewElementsCount;

        for(int i = 0; i < fullPages; i++) {
            ModelsInTheme.Add(i, _dataElements.GetRange(i * _deckListView.ViewElementsCount, _deckListView.ViewElementsCount).ConvertAll(ObjectToThemeModelData));
            SetFirstEmptyPage(i);
        }

        if(leftover > 0) {
            // The leftover page takes the last leftover elements. When fullPages is 0 the whole
            // list is shorter than one view and starts at index 0.
            ModelsInTheme.Add(fullPages, _dataElements.GetRange(fullPages > 0 ? _dataElements.Count - leftover : 0, leftover).ConvertAll(ObjectToThemeModelData));
            SetFirstEmptyPage(fullPages);
        }

        // Shows page 0 of the new pages.
        SetUp();
        
        ShowBrowsingButtons();
        // Cleared only after SetUp, so a page turn cannot interleave with a half-built page set.
        cooldownBuildingView = false;
    }
    


    /// <summary>
    /// Collects the tag's facts, its tests and its nested themes, and builds the element list from
    /// them. Assigning DataElements then starts paging.
    /// </summary>
    protected override async void SetUpByTagAsync(string tag, Sprite spriteShadowDeck)
    {
        var dataElements = await GetDataElements(FactsController.Instance.GetFactsByTagAndFilteredByOrder(tag).ToList(),
            TestsRepository.Instance.GetTestsByTagAndFilteredByOrder(tag).ToList(),
            GetNestedThemes(tag), spriteShadowDeck, true);
        
        DataElements = dataElements;
    }

    /// <summary>
    /// Stores a copy of the list. Facts and tests together select the all-elements displayer, facts
    /// alone the facts-only displayer, and anything else, including an empty list, the tests-only
    /// displayer. The current page is then redrawn.
    /// </summary>
    public void SwitchDisplayerDataLogic(List<ContentType> avaiablesContent)
    {
        this.avaiablesContent = avaiablesContent.ToList();
        bool containsFacts = avaiablesContent.Contains(ContentType.Facts);
        if(avaiablesContent.Contains(ContentType.Tests) && containsFacts) {
            showDataLogic = new ThemeViewSchoolController.DisplayerAllElements(displayThemeType);
        }
        else if(containsFacts) {
            showDataLogic = new ThemeViewSchoolController.DisplayerOnlyFacts(displayThemeType);
        }
        else {
            showDataLogic = new ThemeViewSchoolController.DisplayerOnlyTests(displayThemeType);
        }
        SetUp(CurrentPage);
    }

    protected void CalculateTotalPages()
    {
        // Rounds up so a partial page still counts. For example, 13 matching elements with 6 per
        // view give 13/6 = 2.17, so 3 pages.
        TotalPages = Mathf.CeilToInt((float)showDataLogic.CountCorrectElements(ModelsInTheme, avaiablesContent)/_deckListView.ViewElementsCount);
    }

    protected ThemeViewSchoolController.DisplayerDataElments showDataLogic;
    /// <summary>
    /// Null until SwitchDisplayerDataLogic has been called.
    /// </summary>
    protected List<ContentType> avaiablesContent;

    /// <summary>
    /// An element that is not ThemeModelData becomes null.
    /// </summary>
    protected static ThemeModelData ObjectToThemeModelData(object obj) => obj as ThemeModelData;
    /// <summary>
    /// -1 means no page begins with an empty model. Otherwise it holds the index of the first such
    /// page, used for numbering and for the cards and tests jumps.
    /// </summary>
    protected int firstEmptyPage = -1;

    protected void SetFirstEmptyPage(int page)
    {
        // && binds tighter than ||. -1 always resets. Any other page is recorded only while
        // nothing is recorded yet and its first model is empty. For example, if pages 2 and 4 both
        // start empty, the value stays 2.
        if(page == -1 || firstEmptyPage == -1 && ModelsInTheme[page].First().EmptyModel)
            firstEmptyPage = page;

    }

    /// <summary>
    /// Clears every view element first, so slots beyond a short page stay blank. A leftover page of
    /// 2 on a 6-slot view leaves four empty slots. num must be an existing page key.
    /// </summary>
    protected override void SetUp(int num = 0)
    {
        CardsInView.Clear();
        TestsInView.Clear();

        SetCurrentPage(num);
        foreach (var element in ViewElements)
        {
            element.SetData(null);
        }

        // Returns before the warning and marker updates, which index ModelsInTheme[currentPage]
        // and would fail with no pages.
        if(ModelsInTheme.Count < 1)
            return;

        for (int i = 0; i < ModelsInTheme[num].Count; i++)
        {
            ViewElements[i].SetData(ModelsInTheme[num][i]);
            // Only ModelInThemeGUI slots add to the card and test lists, and each adds both,
            // keeping the two lists aligned.
            if(ViewElements[i] is ModelInThemeGUI modelInTheme) {
                CardsInView.Add(modelInTheme.CardGUI);
                TestsInView.Add(modelInTheme.TestGUI);
            }
        }

        WarningChangeContentInView();
        SetUpContentMarker();
    }

    public void LessonHistorySetUp() {
        // Pairs each lesson with the result at the same index. The Where filter stops at the
        // number of results, so 5 lessons with 3 results give 3 entries and the indexer stays in
        // range.
        lessonsInDecksView.DataElements =  PupilLessonPlayerController.Instance.LessonsHistory.
            Where((lesson, i) => i < PupilLessonPlayerController.Instance.LessonsResults.Count).
            Select((lesson, i) => new LessonInDecksGUI.LessonInDecksData(
                lesson, PupilLessonPlayerController.Instance.LessonsResults[i])).
            Cast<object>().ToList();
        ShowLessonToggle();
    }

    /// <summary>
    /// Showing the message hides both viewports. Hiding it restores neither;
    /// ChangeThemesLessonsView does that.
    /// </summary>
    public void ShowThemesLessonsMessage(bool show)
    {
        if(show)
        {
            ShowDecksViewport(false);
            ShowLessonsViewport(false);
        }
        themesLessonsMessage.SetActive(show);
    }

    public void ShowLessonsThemesMessage(bool show)
    {
        if(show)
        {
            ShowDecksViewport(false);
            ShowLessonsViewport(false);
        }
        lessonsThemesMessage.SetActive(show);
    }

    /// <summary>
    /// Both messages are cleared before exactly one viewport is shown, so at most one of the four
    /// panels stays visible.
    /// </summary>
    protected void ChangeThemesLessonsView(bool toThemes)
    {
        ShowThemesLessonsMessage(false);
        ShowLessonsThemesMessage(false);
        ShowDecksViewport(toThemes);
        ShowLessonsViewport(!toThemes);
    }

    public void ShowDecksViewport(bool show) => deckViewDownCast.ShowDecksView(show);

    public void ShowLessonsViewport(bool show) => lessonsInDecksView.ShowLessonsView(show);

    /// <summary>
    /// The Go methods open the target view at its first page and the Return methods at its last
    /// page. On the message screens this lets a swipe back land next to where the user left.
    /// </summary>
    public void GoToLessonsHistory()
    {
        ChangeThemesLessonsView(false);
        lessonsInDecksView.GoToFirstPage();
        SetUpThemeToggles(false);
    }
    
    public void GoToThemes()
    {
        ChangeThemesLessonsView(true);
        deckViewDownCast.GoToFirstPage();
        SetUpThemeToggles(true);
    }

    public void ReturnToLessonsHistory()
    { 
        ChangeThemesLessonsView(false);
        lessonsInDecksView.GoToLastPage();
        SetUpThemeToggles(false);
    }

    public void ReturnToThemes()
    { 
        ChangeThemesLessonsView(true);
        deckViewDownCast.GoToLastPage();
        SetUpThemeToggles(true);
    }

    /// <summary>
    /// Keeps the two toggles opposite each other.
    /// </summary>
    private void SetUpThemeToggles(bool themeOn)
    {
        themeToggle.isOn = themeOn;
        lessonToggle.isOn = !themeOn;
    }

    /// <summary>
    /// Switches away from the view whose toggle is currently on.
    /// </summary>
    public void SwitchLessonToggle()
    {
        if(lessonToggle.isOn)
            GoToThemes();        
        else 
            GoToLessonsHistory();
    }
    /// <summary>
    /// Ignored while the lesson toggle is hidden, which ShowLessonToggle does inside a theme or
    /// when there is no lesson history.
    /// </summary>
    public void SwitchDeckToggle() {
        if(!lessonToggle.gameObject.activeSelf) 
            return;
        if(themeToggle.isOn)
            GoToLessonsHistory();        
        else 
            GoToThemes();
    }

    private void ShowLessonToggle()
    {
        // null?.Count compared with > 0 is false, so a null lesson list counts as no lessons.
        var lessonsExist = !IsIntoTheme && lessonsInDecksView.DataElements?.Count > 0;
        lessonToggle.gameObject.SetActive(lessonsExist);
        themeToggle.gameObject.SetActive(lessonsExist);

        // With no lessons, or inside a theme, the paired toggles and the themes holder are hidden
        // and the single big toggle is shown instead.
        bigThemeToggle.gameObject.SetActive(!lessonsExist);

        themesContentHolder.SetActive(lessonsExist);
    }

    protected override void ShowBrowsingButtons() {
        // Page arrows appear only when there is more than one page.
        browsingButtons.SetActive(ModelsInTheme.Count > 1);
    }

    /// <summary>
    /// Wraps around both ways. With 3 pages, Next from page 2 goes to 0, and Prev from page 0 goes
    /// to ModelsInTheme.Count - 1 = 2.
    /// </summary>
    public override void NextPage() {
        GoToPage(ModelsInTheme.ContainsKey(currentPage + 1) ? currentPage + 1 : 0);
    }

    public override void PrevPage() {
        GoToPage(ModelsInTheme.ContainsKey(currentPage - 1) ? currentPage - 1 : ModelsInTheme.Count - 1);
    }

    /// <summary>
    /// A turn requested during a build or within 500 ms of the previous turn is dropped. Card grey
    /// and click animations are reset before SetUp replaces the cards they belong to.
    /// </summary>
    protected void GoToPage(int page) {
        if(cooldownBuildingView)
            return;
        CooldownListingPages();
        AudioManager.ClickSound();

        ResetStateGreyAnimationCards();

        DisableClickAnimationForAllCards();

        SetUp(page);
        ShowNotificationCards(false);
    }

    /// <summary>
    /// Fire-and-forget. The flag it sets also makes a SetPages started in this window wait.
    /// </summary>
    protected async void CooldownListingPages() {
        cooldownBuildingView = true;
        await UniTask.Delay(500);
        cooldownBuildingView = false;
    }

    protected virtual void SetUpContentMarker()
    {
        // A page counts as a cards page when any of its models has card data. Otherwise the tests
        // toggle is lit.
        bool showCards = ModelsInTheme[CurrentPage].Any((model) => { return model.CardData != null; });
        // The filter-change event is logged only when the toggle state actually changes, not on
        // every redraw.
        if(cardsToggle.isOn != showCards) {
            ContentType contentType = showCards ? ContentType.Facts : ContentType.Tests;
            EventDetails newEventDetailsCMF = new EventDetails("Change content at: " + contentType.ToString());
            EventProcessor.Instance.AddEvent(UserEventType.EventType.ChangeContentFilter, THEME_LOCATION, newEventDetailsCMF);
        }

        cardsToggle.isOn = showCards;
        testsToggle.isOn = !showCards;
    }

    /// <summary>
    /// The jump target depends on the toggle state when this runs: either page 0 or the page just
    /// after firstEmptyPage. With firstEmptyPage = 2 that is page 3, and with -1 it is page 0.
    /// </summary>
    public void GoToCards() {
        if(cardsToggle.isOn)
            GoToPage(firstEmptyPage+1);
        else
            GoToPage(0);
    }
    public void GoToTests() {
        if(testsToggle.isOn)
            GoToPage(0);
        else
            GoToPage(firstEmptyPage+1);
    }

    /// <summary>
    /// Shows a warning only when a boundary exists and the current page begins with an empty model.
    /// The cards-to-tests message appears on any page but the last, and the tests-to-cards message
    /// on the last page.
    /// </summary>
    protected virtual void WarningChangeContentInView()
    {
        var data = ModelsInTheme[currentPage].First();

        bool containsempty = firstEmptyPage > -1 && data.EmptyModel;
        bool notlast = currentPage != ModelsInTheme.Keys.Last();

        ShowCardsTestsMessage(containsempty && notlast);
        ShowTestsCardsMessage(containsempty && !notlast);
    }

    protected void ShowCardsTestsMessage(bool show)
    {
        cardsTestsMessage.SetActive(show);
    }

    protected void ShowTestsCardsMessage(bool show)
    {
        testsCardsMessage.SetActive(show);
    }

    /// <summary>
    /// The shown number restarts after the boundary page. With firstEmptyPage = 2, page 1 shows
    /// "2", page 3 shows 3-3+1 = "1" and page 4 shows "2". The boundary page and the last page show
    /// no number. With -1, page n shows n+1.
    /// </summary>
    protected override void SetCurrentPage(int num = 0)
    {
        currentPage = num;
        num = num > firstEmptyPage ? num - (firstEmptyPage+1) : num;
        currentPageText.text = (firstEmptyPage > -1 && (currentPage == firstEmptyPage || currentPage == ModelsInTheme.Keys.Last())) ? "" : (num + 1).ToString();
    }

    /// <summary>
    /// Shows the loading overlay before the base selection, and passes null to the base so the
    /// caller's callback runs only after the theme's sound finishes.
    /// </summary>
    public override void SelectTheme (string theme, Sprite spriteShadowDeck, Action callbackAfterSay)
    {
        SceneLoadController.Instance.SetLoadingText(LanguageControl.languagecontrol.GetbyIndex("interface_label_351"));
        SceneLoadController.Instance.Show(true);
        
        base.SelectTheme(theme, spriteShadowDeck, null);

        Show(true);

        ContentController.Instance.TestsButtonsControl();
        
        // Ends the speech in progress and receives its callback, which is invoked with true once
        // the theme's sound ends, so its owner still gets notified.
        QuestController.Instance.SkipCurrentSayWithCallback(out Action<bool> sayCallback, true);
        // The completion handler ignores fullListening, so the content filter refresh, the overlay
        // hiding and both callbacks run the same way whether or not the sound was heard fully.
        QuestController.GetNPC(NORLALIN).Say(TagRepository.Instance.DeckSounds[theme], delegate(bool fullListening) {
            ChooseContentFilter();
            SceneLoadController.Instance.Show(false);
            sayCallback?.Invoke(true);
            callbackAfterSay?.Invoke();
        });
    }

    /// <summary>
    /// In each pair the first action goes back (previous page, or return to the other view's last
    /// page) and the second goes forward.
    /// </summary>
    protected virtual void SetSwipesActions()
    {
        SwipeDetector.SetRightLeftSwipe(decksSwipeDetector, _deckListView.PrevPage, _deckListView.NextPage);
        SwipeDetector.SetRightLeftSwipe(lessonHistorySwipeDetector, lessonsInDecksView.PrevPage, lessonsInDecksView.NextPage);
        SwipeDetector.SetRightLeftSwipe(ltMessageSwipeDetector, ReturnToLessonsHistory, GoToThemes);
        SwipeDetector.SetRightLeftSwipe(tlMessageSwipeDetector, ReturnToThemes ,GoToLessonsHistory);
        SwipeDetector.SetRightLeftSwipe(themeSwipeDetector, PrevPage, NextPage);
    }

    /// <summary>
    /// Leaves the detector untouched when it is not marked available.
    /// </summary>
    public void DisableDecksSwipeDetector(bool disable)
    {
        if(decksSwipeDetector.AvailableThisDetector)
            decksSwipeDetector.enabled = !disable;
    }

    public void DisableThemesSwipeDetector(bool disable)
    {
        if(themeSwipeDetector.AvailableThisDetector)
            themeSwipeDetector.enabled = !disable;
    }

    /// <summary>
    /// Silences all NPCs and reshuffles the test dictionary before the test view opens, so each run
    /// draws tests in a new order.
    /// </summary>
    public virtual void Test()
    {
        QuestController.ShutUpEveryoneNPC();
        TestsRepository.Instance.RandomizeSortAllTestDictionary();
        TestView.Instance.ShowTestView(true);
        StartTest();
    }

    /// <summary>
    /// Outside a theme, tests come from all available tests. Inside one, they come only from that
    /// theme's tag.
    /// </summary>
    public void StartTest()
    {
        if(string.IsNullOrEmpty(CurrentTheme))
        {
            TestController.Instance.TestByAvailableTests();
        }
        else
        {
            TestController.Instance.TestByAvailableTestsByTag(CurrentTheme);
        }        
    }

    /// <summary>
    /// Logs entry with the product id before filling the window, and hides the content buttons
    /// while it is open.
    /// </summary>
    public override void ShowPurchaseWindow(PurchaseGUI data)
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "MiniMarket " + data.PurchaseData._id);

        purchaseKitImage.SetImage(PurchaseGUI.GetPathDescriptionImage(data.PurchaseData.contentDlcData.image));
        kitPrice.text = data.PurchaseData.price + " р";
        purchaseWindow.SetActive(true);
        ContentController.Instance.ShowButtons(false);
    }

    public void HidePurchaseWindow()
    {
        // Returns early when the window is already hidden, so no extra click or exit event is
        // produced.
        if(!purchaseWindow.activeSelf)
            return;
        AudioManager.ClickSound();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "MiniMarket " + CardsAppPurchaseController.Instance.currentProduct);
        purchaseWindow.SetActive(false);
        ContentController.Instance.ShowButtons(true);
    }

    /// <summary>
    /// When hiding, the card animations are reset and ShowTheme is skipped.
    /// </summary>
    public override void Show(bool state)
    {
        SetActiveThemeWindow(state);

        if(!state)
        {
            ResetStateGreyAnimationCards();
            DisableClickAnimationForAllCards();
            return; 
        }

        ContentController.Instance.ShowTheme(CurrentTheme);
    }

    protected void BaseHide()
    {
        AudioManager.ClickSound();
        // The exit event is logged only while a theme is set.
        if(!string.IsNullOrEmpty(CurrentTheme))
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Theme_" + CurrentTheme);
        Show(false);
        ContentController.Instance.ExitTheme();
        // Asks Unity to release assets no longer referenced after the theme content is hidden.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Refused while any card is playing its open effect. Otherwise the theme is cleared before
    /// ChooseContentFilter, so IsIntoTheme is false and the lesson toggles can return.
    /// </summary>
    public virtual void Hide()
    {
        if(CardsInView.Any(card => card.openCardEffectShowing))
            return;

        BaseHide();  
        SetCurrentTheme("");
        ReloadStateDecks(0, 0);
        ShowNotificationDeck(false);
        ChooseContentFilter();  
        deckViewDownCast.CheckAndShowGoldEffects();
    }

    public virtual void DisableClickAnimationForAllCards()
    {
        foreach(var card in CardsInView) {
            card.StartGreyAnimation(false);
        } 
    }

    /// <summary>
    /// Does nothing while window is active. Otherwise it relocks only the decks on the current deck
    /// page.
    /// </summary>
    public virtual void ReloadStateDecks(int energy = 0, int amount = 0)
    {
        if(window.activeSelf)
        { 
            return;
        } 

        foreach(var deck in deckViewDownCast.CurrentViewDecks) {
            deck.SetUpLock();
        }
    }

    /// <summary>
    /// Does nothing while window is inactive, the reverse of ReloadStateDecks, and reloads only
    /// cards that hold a fact.
    /// </summary>
    public override void ReloadStateCards(int energy, int amount)
    {
        if(!window.activeSelf) 
            return;

        foreach (var card in CardsInView.Where(card => card._factCard != null))
        {
            card.ReloadCard();
        }
    }

    /// <summary>
    /// Reloads only the first card in view whose fact id matches. A fact not in view is skipped.
    /// </summary>
    public override void ReloadCard(FactCard fact) {
        int index = CardsInView.FindIndex((card) => { return card._factCard != null && card._factCard._id == fact._id; });
        if(index > -1) {
            CardsInView[index].ReloadCard(fact);
        }
    }

    /// <summary>
    /// An empty list returns at once. Only decks on the current deck page whose theme is in tags
    /// are checked.
    /// </summary>
    public override void UpdateUnListenCounter(List<string> tags)
    {
        if(!tags.Any())
            return;
        foreach (var deck in deckViewDownCast.CurrentViewDecks.Where(deck => tags.Contains(deck.Theme)))
        {
            deck.CheckUnListenCard();
        }
    }

    /// <summary>
    /// Runs on every TimeChecker update and passes whether the time is correct to each card with a
    /// fact and each test with data.
    /// </summary>
    public void NoInternetMarkersDisable()
    {
        bool hasInternet = TimeChecker.CurrentTimeCorrect;
        foreach(var card in CardsInView.Where(card => card._factCard != null)) {
            card.NoInternetMarkerDisable(hasInternet);
        }
        foreach(var card in TestsInView.Where(test => test.TestData != null)) {
            card.NoInternetMarkerDisable(hasInternet);
        }
        
    }

    public override void SetImageForCurrentViewCards()
    {
        foreach(var card in CardsInView.Where(card => card._factCard != null))
        {
            card.SetImage();
        }
        foreach(var test in TestsInView.Where(test => test.TestData != null)) {
            test.SetImages();
        }
    }

    public override void EnableLoadingUIOnDecks(List<string> decks)
    {
        foreach (var deck in deckViewDownCast.CurrentViewDecks.Where(obj => decks.Contains(obj.Theme)))
        {
            deck.LoadingFactsInDeck = true;
        }
    }

    public override void DisableLoadingUIOnDecks(List<string> decks)
    {
        foreach (var deck in deckViewDownCast.CurrentViewDecks.Where(obj => decks.Contains(obj.Theme)))
        {
            deck.LoadingFactsInDeck = false;
        }
    }

    /// <summary>
    /// Also reports an image as used when an open test with data lists it.
    /// </summary>
    public override bool ExistImageInCurrentView(string imageId) {
        return base.ExistImageInCurrentView(imageId) ||
            TestsInView.Any((test) => { return test.WindowShowed && test.TestData != null && test.TestData.Images.Contains(imageId); });
    }

    /// <summary>
    /// A deck counts as dangerous when it has saved progress and lost facts. If the current page
    /// has one, both arrows are cleared. Otherwise only the arrow pointing past an end is cleared.
    /// The loop below can turn arrows back on.
    /// </summary>
    public override void ShowNotificationDeck (bool notification)
	{
        if(deckViewDownCast.DecksByPages[deckViewDownCast.CurrentPage].Any((deck) => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == deck) &&  
            FactsController.Instance.HasLostFactFromTag(deck)))
        {
            ContentController.Instance.NextDeckPageNotification(false, false);
            ContentController.Instance.PrevDeckPageNotification(false, false);
        }
        else
        {
            if(deckViewDownCast.CurrentPage >= deckViewDownCast.DecksByPages.Count - 1)
            {
                ContentController.Instance.NextDeckPageNotification(false, false);
            }

            if(deckViewDownCast.CurrentPage == 0)
            {
                ContentController.Instance.PrevDeckPageNotification(false, false);
            }
        }

        bool nextPageDangerous = false;
        bool prevPageDangerous = false;

		// Decks on the current page get their effect by index, so DecksByPages entries must match
		// the order of CurrentViewDecks.
		foreach (var links in deckViewDownCast.DecksByPages)
		{
			if(links.Key == deckViewDownCast.CurrentPage)
			{
                for (int i = 0; i < links.Value.Count; i++)
		        {
                    bool fact = FactsController.Instance.HasLostFactFromTag(links.Value[i]);
			        deckViewDownCast.CurrentViewDecks[i].NotificationEffectShow(fact, notification);        
                }
            }

            // Pages after the current one are checked until one is dangerous, and each check sends
            // its result. For example, from page 1, page 2 sends false and page 3 sends true, and
            // later pages are skipped.
            if(!nextPageDangerous && links.Key > deckViewDownCast.CurrentPage)
			{
                nextPageDangerous = links.Value.Any(obj => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == obj) && 
                    FactsController.Instance.HasLostFactFromTag(obj));
                ContentController.Instance.NextDeckPageNotification(nextPageDangerous, notification);
            }

            if(!prevPageDangerous && links.Key < deckViewDownCast.CurrentPage)
			{
                prevPageDangerous = links.Value.Any(obj => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == obj) && 
                    FactsController.Instance.HasLostFactFromTag(obj));
                ContentController.Instance.PrevDeckPageNotification(prevPageDangerous, notification);
            }
        }
    }

	/// <summary>
	/// Does nothing unless the cards window is shown. The exit arrow is lit when some deck has lost
	/// facts and this theme has no forgotten fact on any page.
	/// </summary>
	public override void ShowNotificationCards (bool notification)
	{
        if(!cardsWindowIsShowed)
            return;

        bool hasFreezewTheme = ModelsInTheme.Values.Any((pageModels) => { return pageModels.Any((data) => { return data.CardData != null && FactsController.Instance.CheckForgottenFact(CurrentTheme, data.CardData.Card._id); }); });
        bool containsTagInDecks = deckViewDownCast.DecksByPages.Values.Any(pageDecks => pageDecks.Any(deck => SaveController.Instance.GetGameDataFromSave.themsProgress.Any(theme => theme.itemId == deck) && 
            FactsController.Instance.HasLostFactFromTag(deck))) && !hasFreezewTheme;
        ContentController.Instance.ExitThemeNotification(containsTagInDecks, false);
        // A forgotten fact on the current page clears both page arrows. Otherwise the arrows
        // follow the same first-match scan as ShowNotificationDeck, checking later and earlier
        // pages for forgotten facts.
        if(ModelsInTheme[currentPage].Any((obj) => { return obj.CardData != null && FactsController.Instance.CheckForgottenFact(CurrentTheme, obj.CardData.Card._id); })) {
            ContentController.Instance.NextCardsPageNotification(false, false);
            ContentController.Instance.PrevCardsPageNotification(false, false);
        } 
        else {
            bool nextPageNotification = false;
            bool prevPageNotification = false;
            if(currentPage >= ModelsInTheme.Count - 1) {
                ContentController.Instance.NextCardsPageNotification(false, false);
            }

            if(currentPage == 0) {
                ContentController.Instance.PrevCardsPageNotification(false, false);
            }

            foreach (var cards in ModelsInTheme) {

                if(!nextPageNotification && cards.Key > currentPage) {
                    nextPageNotification = cards.Value.Any((obj) => { return obj.CardData != null && FactsController.Instance.CheckForgottenFact(CurrentTheme, obj.CardData.Card._id); });
                    ContentController.Instance.NextCardsPageNotification(nextPageNotification, notification);
                }

                if(!prevPageNotification && cards.Key < currentPage) {
                    prevPageNotification = cards.Value.Any((obj) => { return obj.CardData != null && FactsController.Instance.CheckForgottenFact(CurrentTheme, obj.CardData.Card._id); });
                    ContentController.Instance.PrevCardsPageNotification(prevPageNotification, notification);
                }
            }
        }
    }
}
