/*
 * Drives the lesson search screen: it picks a search mode from the mode toggles, runs that mode's
 * search, and opens or buys the lesson that was found. User, School and History modes load lessons
 * once and then filter them locally through a predicate on AllLessonsView. World and the two
 * moderator modes send paged requests to the server instead, and RebuildSearchView replays
 * whichever mode is current. Lessons found by id are launched after their content is checked. If
 * the content needs a product the user lacks, the shared wantToBuyProduct field carries that
 * product through the purchase window, its tooltips and the buy or trial request.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

/// <summary>
/// Extends SearchLessonById with several modes, tag and player-type filters, moderator review
/// filters and the purchase flow. Instance, the offset, CurrentMode and the world-search helpers
/// come from the base class.
/// </summary>
public class SearchLessonsController : SearchLessonById
{
    /// <summary>
    /// Shown and hidden together with the search-by-id window in StateSearchByIdWindow.
    /// </summary>
    [SerializeField] protected GameObject searchByIdBackground;
    /// <summary>
    /// Every holder gets the same text from SetTooltipBackButton.
    /// </summary>
    [SerializeField] private CardToolTipHolder[] backButtonTooltips;
    /// <summary>
    /// Visible for regular users, hidden for moderators; FiltersShow always gives
    /// moderatorFieldsNames the opposite state.
    /// </summary>
    [SerializeField] private GameObject filtersHolder;
    [SerializeField] private GameObject moderatorFieldsNames;
    [SerializeField] private GameObject moderatorAuthorFieldName;
    [SerializeField] private GameObject returnToScheduleButton;
    [SerializeField] private GameObject backButton;

    [Header("Search by mode")]
    [SerializeField] private GameObject choosePlayerTypeWindow;
    [SerializeField] private Button playerButton;
    [SerializeField] private Button showCurrentLessonButton;
    /// <summary>
    /// Tag inputs, indexed in step with tagsSearchPlaceHolder through CurrentTagFieldSelected.
    /// </summary>
    [SerializeField] private List<InputField> tagsSearch;

    [Header("Toggles")]
    [SerializeField] private Toggle userModeToggle;
    [SerializeField] private Toggle schoolModeToggle;
    [SerializeField] private Toggle moderatorWorldModeToggle;
    [SerializeField] private Toggle moderatorPersonalModeToggle;

    [Header("Texts")]
    [SerializeField] private Text playerTypeText;
    [SerializeField] private List<Text> tagsSearchPlaceHolder;

    [Header("ToggleHolders")]
    [SerializeField] private GameObject modePanel;
    [SerializeField] private GameObject toolBarPanel;

    [Header("Purchasing")]
    [SerializeField] GameObject purchaseWindow;
    [SerializeField] GameObject rebootSuggestionWindow;
    [SerializeField] Button buyProductButton;
    [SerializeField] Button trialProductButton;
    [SerializeField] IncapsulateToolTipHolder buyProductToolTip;
    [SerializeField] IncapsulateToolTipHolder trialProductToolTip;
    /// <summary>
    /// Products whose buy and trial buttons are disabled in the purchase window;
    /// ChangeStatusPurchaseButtons matches them against wantToBuyProduct by their ToStringEnum
    /// text.
    /// </summary>
    [SerializeField] List<StatisticsProduct> unincludedProducts;

    [Header("Moderator search lessons")]
    [SerializeField] GameObject privateLessonSearchFiltersHolder;
    /// <summary>
    /// Filter toggles for the world moderator request; ShowModeratorPublicFilters shows them
    /// outside History and ModeratorWorldPersonal modes.
    /// </summary>
    [SerializeField] GameObject publicLessonSearchFiltersHolder;
    [SerializeField] Toggle allLessons;
    [SerializeField] Toggle initialLessons;
    [SerializeField] Toggle reviewedLessons;
    [SerializeField] Toggle updatedLessons;
    [SerializeField] Toggle allLessonsPublic;
    [SerializeField] Toggle initialLessonsPublic;
    [SerializeField] Toggle reviewedLessonsPublic;
    [SerializeField] Toggle updatedLessonsPublic;

    /// <summary>
    /// Relative API paths, both sent with PUT and a JSON GetNewProductRequest body.
    /// </summary>
    const string PURCHASE_PRODUCT = "/game/apply/buy";
    const string GET_TRIAL_PRODUCT = "/game/apply/trial";

    /// <summary>
    /// Localization keys passed to the message and tooltip helpers, not literal text.
    /// </summary>
    const string SUCCESS_SEND_BUY_REQUEST = "interface_label_883";

    const string BUY_LICENSE = "interface_label_1105";
    const string WORD_LICENSE_BUY = "interface_label_1109";

    const string LICENSE_IN_DEVELOPE = "interface_label_1106";
    const string WORD_LICENSE_DEVELOPE = "interface_label_1110";

    const string ADD_TRIAL_SUCCESS = "add_trial_success";

    /// <summary>
    /// Product the purchase window is open for; it is set in SetUpAndShowPurchasingWindow and read
    /// later by the tooltips and the buy and trial requests.
    /// </summary>
    string wantToBuyProduct;

    /// <summary>
    /// None means no player-type filter: CurrentOptionsList is then empty and the local predicate
    /// accepts every player type.
    /// </summary>
    private LessonPlayerController.LessonPlayerType currentPlayerType = LessonPlayerController.LessonPlayerType.None;

    /// <summary>
    /// Trims only trailing spaces, so a field of just spaces becomes an empty string; leading
    /// spaces stay until CurrentSearchingTags trims them.
    /// </summary>
    public List<string> TagsInputFieldTexts =>
        tagsSearch.Select(tagField => tagField.text.TrimEnd(' ')).ToList();

    /// <summary>
    /// An out-of-range selection falls back to the first field, so at least one tag field must
    /// exist, or indexing the empty list throws.
    /// </summary>
    public string SelectedTagFieldText =>
        CurrentTagFieldSelected > -1 && CurrentTagFieldSelected < TagsInputFieldTexts.Count
            ? TagsInputFieldTexts[CurrentTagFieldSelected]
            : TagsInputFieldTexts[0];

    public int CurrentTagFieldSelected { get; private set; }

    /// <summary>
    /// Only non-empty tags, fully trimmed: fields " math ", "" and "  " give the list ["math"].
    /// </summary>
    private List<string> CurrentSearchingTags =>
        TagsInputFieldTexts
            .Where(text => !string.IsNullOrEmpty(text))
            .Select(text => text.Trim())
            .ToList();

    /// <summary>
    /// None is the state before any mode was chosen; ShowAllLessonView then picks a default mode
    /// instead of rebuilding.
    /// </summary>
    public enum SearchingMode
    {
        World,
        School,
        User,
        SearchById,
        History,
        ModeratorWorld,
        ModeratorWorldPersonal,

        None
    }

    /// <summary>
    /// Body of the buy and trial requests. Its fields are public so JsonUtility writes them, giving
    /// JSON with "product" and "email" keys.
    /// </summary>
    public class GetNewProductRequest
    {
        public string product;
        public string email;

        public GetNewProductRequest(string product, string email)
        {
            this.product = product;
            this.email = email;
        }
    }

    /// <summary>
    /// The first toggle that is on wins, in the order reviewed, initial, updated; when none is on,
    /// the all-lessons request is built. This variant uses the public toggles, passes false and
    /// takes the current offset.
    /// </summary>
    private ModeratorSearchRequest ModeratorRequest => reviewedLessonsPublic.isOn
        ? ModeratorSearchRequest.ReviewedLessonsSearchRequest(false, CurrentSearchOffset)
        : initialLessonsPublic.isOn
        ? ModeratorSearchRequest.InitialLessonsSearchRequest(false, CurrentSearchOffset)
        : updatedLessonsPublic.isOn
        ? ModeratorSearchRequest.UpdatedLessonsSearchRequest(false, CurrentSearchOffset)
        : ModeratorSearchRequest.AllLessonsSearchRequest(false, CurrentSearchOffset);

    /// <summary>
    /// Same priority as ModeratorRequest, but it reads the non-public toggles and passes true.
    /// </summary>
    private ModeratorSearchRequest ModeratorRequestPersonal => reviewedLessons.isOn
        ? ModeratorSearchRequest.ReviewedLessonsSearchRequest(true, CurrentSearchOffset)
        : initialLessons.isOn
        ? ModeratorSearchRequest.InitialLessonsSearchRequest(true, CurrentSearchOffset)
        : updatedLessons.isOn
        ? ModeratorSearchRequest.UpdatedLessonsSearchRequest(true, CurrentSearchOffset)
        : ModeratorSearchRequest.AllLessonsSearchRequest(true, CurrentSearchOffset);

    /// <summary>
    /// Zero or one entry; it is sent as the options of the world request and counted in
    /// SearchParametersCount.
    /// </summary>
    public List<string> CurrentOptionsList =>
        currentPlayerType != LessonPlayerController.LessonPlayerType.None
            ? new List<string> { CardsAppLessonData.GetPlayerType(currentPlayerType) }
            : new List<string>();

    /// <summary>
    /// ShowLessonsForClassesManager hides modePanel and the restore action shows it again, so an
    /// inactive panel marks that entry path.
    /// </summary>
    public bool CameHereFromClassesManager => !modePanel.activeSelf;

    /// <summary>
    /// Null whenever the base Instance holds an object of another type.
    /// </summary>
    public new static SearchLessonsController Instance => SearchLessonById.Instance as SearchLessonsController;

    protected override void Awake()
    {
        // Registers this object as the shared base instance, which the static Instance property
        // casts back.
        SearchLessonById.Instance = this;
    }

    protected override void Start()
    {
        // The toggle set must be built for the user's role before the base start logic and
        // ResetMode run.
        TogglesModeBuild();

        base.Start();
        ResetMode();

        // Subscribed here and removed in OnDestroy, so a teacher change forces user mode while
        // this object exists.
        LinkToChangeTeacher();
    }

    protected override void OnDestroy()
    {
        TeachersController.Instance.ChangeTeacher -= HardSetUserMode;
    }

    private void LinkToChangeTeacher()
    {
        TeachersController.Instance.ChangeTeacher += HardSetUserMode;
    }

    /// <summary>
    /// The theme picker lists the school's decks as its themes.
    /// </summary>
    protected override void SetUpAllThemesView()
    {
        allThemesView.DataElements =
            ThemeViewSchoolController.Instance.Decks
            .Cast<object>()
            .ToList();
    }

    /// <summary>
    /// Repeats the current mode's search so the view shows fresh data. SearchById and None do
    /// nothing here.
    /// </summary>
    public void RebuildSearchView()
    {
        switch (CurrentMode)
        {
            case SearchingMode.User:
                StartSearchLessonsInUserLessons();
                break;
            case SearchingMode.School:
                StartSearchLessonInSchool();
                break;
            case SearchingMode.World:
                // World and History are skipped while the not-found content is shown, so an empty
                // result is not requested again.
                if (!AllLessonsView.Instance.NotFoundContentShowed)
                    CardsAppLessonsController.SearchLesson(CurrentRequest, ViewAlienLessonsWorldMode);
                break;
            case SearchingMode.ModeratorWorld:
                // The page is captured before the request, so the reply lands back on the page the
                // user was viewing rather than the first.
                int currentPageWorld = AllLessonsView.Instance.CurrentPage;
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequest,
                    response =>
                    {
                        ViewAlienLessonsWorldMode(response);
                        AllLessonsView.Instance.GoToPage(currentPageWorld);
                    });
                break;
            case SearchingMode.ModeratorWorldPersonal:
                int currentPageModeratorWorld = AllLessonsView.Instance.CurrentPage;
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequestPersonal,
                    response =>
                    {
                        ViewAlienLessonsWorldMode(response);
                        AllLessonsView.Instance.GoToPage(currentPageModeratorWorld);
                    });
                break;
            case SearchingMode.History:
                if (!AllLessonsView.Instance.NotFoundContentShowed) ShowLessonHistory();
                break;
        }
    }

    public override void ClearAllSearchFields()
    {
        base.ClearAllSearchFields();

        // Also ends tag editing and resets the player type through OnClickNewPlayerType, which
        // plays the click sound and closes the type chooser.
        tagsSearch.ForEach(field => field.text = "");
        CardsAppSchoolTagsEditor.Instance.FinishAllSearchTags();
        OnClickNewPlayerType(4);
    }

    public void SetTooltipBackButton(string toolTipText)
    {
        Array.ForEach(backButtonTooltips, tooltip => tooltip.SetCardNameToToolTip(toolTipText));
    }

    public override void ShowAllLessonView()
    {
        ClearAllSearchFields();
        // Steps run in order: reset the fields, register the window, prepare the by-id window and
        // buttons, then show the view and fill it.
        CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.SearchLessonsWindow, false);
        CardsAppSchoolController.Instance.IsOnSearchLessonModeToggle();
        ShowSearchByIdWindow();
        ShowLessonViewBut();
        ShowPlayerBut();

        AllLessonsView.Instance.ShowWindow(true);
        CardsAppLessonsController.Instance.ShowLessonBackground(true);

        // On first opening the mode follows the license: moderators start in personal moderator
        // mode and everyone else in user mode.
        if (CurrentMode == SearchingMode.None)
        {
            if (Authorization.OfflineLicenseController.IsUserModerator)
                HardSetModeratorPersonalMode();
            else
                HardSetUserMode();
        }
        else
        {
            RebuildSearchView();
        }
    }

    /// <summary>
    /// Opens the search in school mode with the mode toggles hidden and a return-to-schedule button
    /// in place of the back button.
    /// </summary>
    public void ShowLessonsForClassesManager()
    {
        ClearAllSearchFields();
        CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.SearchLessonsWindow, true);
        CardsAppLessonsController.Instance.ShowLessonBackground(true);

        SetActiveToggleHolders(false);
        ShowReturnToScheduleButton(true);
        ShowBackButton(false);
        ResetMode();
        AllLessonsView.Instance.ShowWindow(true);

        // Setting isOn to its current value raises no change in Unity, so when the school toggle
        // is already on SetSchoolMode is called directly.
        if (!schoolModeToggle.isOn)
            SchoolToggleIsOn(true);
        else
            SetSchoolMode();

        // Stored so that leaving the view puts back the back button and the toggle panels and
        // hides the return button.
        hideAllLessonView = () =>
        {
            ShowBackButton(true);
            ShowReturnToScheduleButton(false);
            SetActiveToggleHolders(true);
        };
    }

    public override void HideAllLessonView()
    {
        base.HideAllLessonView();
        CardsAppLessonsController.Instance.ShowLessonBackground(false);
        // Runs the restore action stored by ShowLessonsForClassesManager, if one was set.
        HideAllLessonAction();
    }

    private void ShowReturnToScheduleButton(bool show)
    {
        returnToScheduleButton.SetActive(show);
    }

    private void ShowBackButton(bool show)
    {
        backButton.SetActive(show);
    }

    private void ShowLessonViewBut()
    {
        // The button is usable only when the current lesson holds at least one object;
        // ShowPlayerBut applies the same rule.
        showCurrentLessonButton.interactable = CardsAppLessonsController.Instance.ObjectsInLessonCount > 0;
    }

    private void ShowPlayerBut()
    {
        playerButton.interactable = CardsAppLessonsController.Instance.ObjectsInLessonCount > 0;
    }

    private void SetActiveToggleHolders(bool active)
    {
        modePanel.SetActive(active);
        toolBarPanel.SetActive(active);
    }

    /// <summary>
    /// Moderators see only the two moderator toggles and the moderator field names; other users get
    /// the user, school and world toggles and the regular filters.
    /// </summary>
    private void TogglesModeBuild()
    {
        if (Authorization.OfflineLicenseController.IsUserModerator)
        {
            moderatorWorldModeToggle.gameObject.SetActive(true);
            moderatorPersonalModeToggle.gameObject.SetActive(true);

            schoolModeToggle.gameObject.SetActive(false);
            userModeToggle.gameObject.SetActive(false);
            worldModeToggle.gameObject.SetActive(false);
            FiltersShow(false);
        }
        else
        {
            moderatorWorldModeToggle.gameObject.SetActive(false);
            moderatorPersonalModeToggle.gameObject.SetActive(false);

            schoolModeToggle.gameObject.SetActive(true);
            userModeToggle.gameObject.SetActive(true);
            worldModeToggle.gameObject.SetActive(true);
            FiltersShow(true);
        }
    }

    private void FiltersShow(bool show)
    {
        filtersHolder.SetActive(show);
        moderatorFieldsNames.SetActive(!show);
    }

    private void ShowModeratorAuthorsFieldName()
    {
        // The author field name is hidden in History mode and shown in every other mode.
        moderatorAuthorFieldName.SetActive(CurrentMode != SearchingMode.History);
    }

    private void ShowModeratorPrivateFilters()
    {
        privateLessonSearchFiltersHolder.SetActive(
            CurrentMode != SearchingMode.History &&
            CurrentMode != SearchingMode.ModeratorWorld);
    }

    private void ShowModeratorPublicFilters()
    {
        publicLessonSearchFiltersHolder.SetActive(
            CurrentMode != SearchingMode.History &&
            CurrentMode != SearchingMode.ModeratorWorldPersonal);
    }

    #region SearchId

    public override void StateSearchByIdWindow(bool state)
    {
        base.StateSearchByIdWindow(state);
        searchByIdBackground.SetActive(state);
    }

    /// <summary>
    /// Does nothing outside SearchById mode. Otherwise it swaps the world window for the by-id
    /// window, clears the id field and disables the start button.
    /// </summary>
    public override void ShowSearchByIdWindow()
    {
        if (CurrentMode != SearchingMode.SearchById)
        {
            return;
        }

        StateSearchByIdWindow(true);
        StateWorldSearchWindow(false);
        ClearSearchByIdInputField();
        SetStateStartLessonButton(false);
    }

    /// <summary>
    /// Order matters: missing products stop the launch first. Fully loaded content is launched at
    /// once; otherwise DownloadLessonContent is called with -1 and the callback.
    /// </summary>
    public override void SuccessGetLessonWithMedia(MediaLessonResponseData lesson, long student,
        Action successDownloadLessonContent)
    {
        if (TryShowMissingProductWindow(lesson)) return;

        if (!lesson.content.IsNotLoadedDataCustomAll())
        {
            LoadingProgress.isOn = false;
            CardsAppLessonsController.Instance.CreateAndLaunchLessonFromSearch(new LessonResponseData(lesson));
            return;
        }

        DownloadLessonContent(lesson, -1, successDownloadLessonContent);
    }

    /// <summary>
    /// Only the first missing product is offered for purchase. Loading is turned off and the start
    /// button re-enabled, so the user can try again after buying.
    /// </summary>
    private bool TryShowMissingProductWindow(MediaLessonResponseData lesson)
    {
        var (missionProduct, missingProducts) = lesson.content.ContainsMissingProducts();
        if (missionProduct)
        {
            SetUpAndShowPurchasingWindow(missingProducts[0]);
            LoadingProgress.isOn = false;
            SetStateStartLessonButton(true);
        }

        return missionProduct;
    }

    /// <summary>
    /// Hides the search, builds the alien lesson and makes it current. Moderators go to the player
    /// window with their state buttons, others to the lesson view. The after-save action is then
    /// cleared and a LessonLoaded event is logged with the lesson id.
    /// </summary>
    public override void PrepareAndStartLessonAfterLoad(MediaLessonResponseData lesson,
        List<LessonPlayerController.PassedElementData> progress, long student)
    {
        HideAllLessonView();
        SetStateStartLessonButton(true);
        CreateAlienLesson(lesson);
        CardsAppLessonsController.Instance.CreateCurrentLesson(AlienLesson);

        if (Authorization.OfflineLicenseController.IsUserModerator)
        {
            CardsAppSchoolController.Instance.GoToPlayerWindow();
            CardsAppSchoolController.Instance.BuildStatesModeratorsButtons();
        }
        else
            CardsAppLessonsController.Instance.ShowCurrentLessonView();

        CardsAppLessonsController.Instance.SetAfterSaveAction(null);

        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonLoaded, AlienLesson.id.ToString());
    }

    //Вызывается при клике по кнопке LoadLessonById
    public void LoadLessonByIdOnClick()
    {
        GetAndStartMediaLessonById();
    }

    public override void GetAndStartMediaLessonById()
    {
        // Convert.ToInt64 throws on empty, non-numeric or out-of-range text, so the field must
        // hold a valid whole number.
        long studentId = Convert.ToInt64(fieldForId.text);
        GetLessonWithMedia(studentId, null, lesson =>
        {
            SuccessGetLessonWithMedia(lesson, -1, () => { PrepareAndStartLessonAfterLoad(lesson, null, -1); });
        });
    }
    #endregion

    /// <summary>
    /// Counts active filters, one for each non-empty text field and one for each theme, tag and
    /// player type. Example: a name, no author, two themes, one tag and a chosen player type give
    /// 1+0+2+1+1 = 5.
    /// </summary>
    public override int SearchParametersCount
    {
        get
        {
            int paramsCount = 0;

            if (!string.IsNullOrEmpty(CurrentSearchingLessonName)) paramsCount++;
            if (!string.IsNullOrEmpty(CurrentSearchingAuthor)) paramsCount++;
            paramsCount += CurrentSearchingThemes.Count;
            paramsCount += CurrentSearchingTags.Count;
            paramsCount += CurrentOptionsList.Count;

            return paramsCount;
        }
    }
    /// <summary>
    /// The world request combines every field, including tags and player-type options, at the
    /// current offset.
    /// </summary>
    protected override SearchLessonsRequest CurrentRequest => SearchLessonsRequest.SearchByRecommendedLimit(
        CurrentSearchingLessonName, CurrentSearchingAuthor, CurrentSearchingThemes, CurrentSearchingTags, CurrentOptionsList, CurrentSearchOffset);

    public void StartSearchLessonsInUserLessons()
    {
        // The reply is dropped if the mode was switched while the request was pending, so a late
        // response cannot overwrite another mode's view.
        CardsAppLessonsController.Instance.GetAllLessonForCurrentAuthor(response =>
        {
            if (CurrentMode != SearchingMode.User) return;

            ViewPersonalLessonsFromResponse(response);
            Search();
        });
    }

    public void StartSearchLessonInSchool()
    {
        CardsAppLessonsController.Instance.GetAllLessonForCurrentSchool(response =>
        {
            if (CurrentMode != SearchingMode.School) return;

            ViewAlienLessonsFromResponse(response);
            Search();
        });
    }

    public override void Search()
    {
        // Nothing happens while the lesson view is hidden.
        if (!AllLessonsView.Instance.ViewShowed) return;

        switch (CurrentMode)
        {
            case SearchingMode.User:
            case SearchingMode.School:
            case SearchingMode.History:
                // Tags are read once into this local list, while themes, name and author are read
                // live each time the predicate runs.
                var searchingTags = CurrentSearchingTags;
                // An element passes only if every active filter matches. Example: themes {A}, name
                // "alg" and author "Smith" accept a lesson with themes {A,B}, label "Algebra" and
                // school "Smith School", since text matches ignore case and the author may match
                // either the author or the school.
                AllLessonsView.Instance.Predicate = element =>
                {
                    if ((CurrentSearchingThemes.Count == 0 ||
                         CurrentSearchingThemes.All(theme => element.content.Themes.Contains(theme))) &&
                        (string
                             .IsNullOrEmpty(CurrentSearchingLessonName)
                         || element.content.Label.ContainsIgnoreCase(CurrentSearchingLessonName)) &&
                        (string.IsNullOrEmpty(CurrentSearchingAuthor) ||
                         element.author.ContainsIgnoreCase(CurrentSearchingAuthor) ||
                         element.school.ContainsIgnoreCase(CurrentSearchingAuthor)) &&
                        (searchingTags.Count == 0 || searchingTags.All(theme => element.content.Tags.Contains(theme)))
                        &&
                        (currentPlayerType == LessonPlayerController.LessonPlayerType.None ||
                         element.content.PlayerType == CardsAppLessonData.GetPlayerType(currentPlayerType)))
                    {
                        return true;
                    }

                    return false;
                };
                break;
            default:
                // Server modes restart from the base offset before searching again.
                ResetCurrentOffset();
                WorldSearchByFields();
                break;
        }
    }

    public override void WorldSearchByFields()
    {
        // The base offset step is applied before the request that fits the mode; SearchById, User,
        // School, History and None send nothing.
        OffsetAddCustomOffset();

        switch (CurrentMode)
        {
            case SearchingMode.World:
                WorldSearchByFields(CurrentRequest);
                break;
            case SearchingMode.ModeratorWorld:
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequest, ViewAlienLessonsWorldMode);
                break;
            case SearchingMode.ModeratorWorldPersonal:
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequestPersonal, ViewAlienLessonsWorldMode);
                break;
        }
    }

    public override void SearchPreviousLessonsInWorld()
    {
        // Moves the offset back by 99 and requests again. World mode shows the result through
        // ViewAlienLessonsFromResponse, while the moderator modes use ViewAlienLessonsWorldMode.
        SetCurrentOffset(CurrentSearchOffset - 99);
        switch (CurrentMode)
        {
            case SearchingMode.World:
                CardsAppLessonsController.SearchLesson(CurrentRequest, ViewAlienLessonsFromResponse);
                break;
            case SearchingMode.ModeratorWorld:
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequest, ViewAlienLessonsWorldMode);
                break;
            case SearchingMode.ModeratorWorldPersonal:
                CardsAppLessonsController.GetAllLessonsInWorld(ModeratorRequestPersonal, ViewAlienLessonsWorldMode);
                break;
        }
    }

    public override void AddThemeToSearch(string theme)
    {
        // Empty and duplicate themes are ignored.
        if (string.IsNullOrEmpty(theme) || CurrentSearchingThemes.Contains(theme)) return;

        CurrentSearchingThemes.Add(theme);

        // Fills the first empty theme slot; First throws when every slot is taken, so a free slot
        // must exist.
        selectedThemes
            .First(dataBinded => dataBinded.guiData == null)
            .SetData(new SearchDeckGUI.SearchDeckGUIData(theme));
    }

    public void SetTagsPlaceHolderText(string customTag)
    {
        // CurrentTagFieldSelected must be a valid index into both tag lists; these setters do not
        // check it.
        tagsSearchPlaceHolder[CurrentTagFieldSelected].text = customTag;
    }

    public void SetUserTagFromPlaceHolder()
    {
        tagsSearch[CurrentTagFieldSelected].text = tagsSearchPlaceHolder[CurrentTagFieldSelected].text;
    }

    public void SetCurrentSelectedTagField(int index)
    {
        CurrentTagFieldSelected = index;
    }
    
    public void FinishSearchTags()
    {
        StartCoroutine(FinishSearchTagsIE());
    }

    private IEnumerator FinishSearchTagsIE()
    {
        // Waits until the end of the frame before ending tag editing for the selected field and
        // clearing its placeholder.
        yield return new WaitForEndOfFrame();
        CardsAppSchoolTagsEditor.Instance.FinishSearchTags(CurrentTagFieldSelected);
        SetTagsPlaceHolderText("");
    }

    public void ShowChooseTypeWindow(bool show)
    {
        choosePlayerTypeWindow.SetActive(show);
        // Stopping by name cancels only coroutines started by name, which is why the start below
        // also uses nameof.
        StopCoroutine(nameof(HideTypeWindowClickCallback));
        if (show)
        {
            StartCoroutine(nameof(HideTypeWindowClickCallback));
        }
    }

    #region Player types window

    private IEnumerator HideTypeWindowClickCallback()
    {
        // Waits 0.3 s of unscaled time, then registers a callback that closes the window on the
        // next click. The delay keeps registration from happening at the same moment as the
        // opening click.
        yield return new WaitForSecondsRealtime(0.3f);
        QuestSceneClickController.Instance.SetCallbackAfterClick(() => ShowChooseTypeWindow(false));
    }

    public void OnClickChoosePlayerType()
    {
        AudioManager.ClickSound();
        ShowChooseTypeWindow(!choosePlayerTypeWindow.activeSelf);
    }

    public void OnClickNewPlayerType(int type)
    {
        AudioManager.ClickSound();
        // The int is mapped to a player type by CardsAppSchoolController.TypeByInt.
        SetCurrentPlayerType(CardsAppSchoolController.TypeByInt(type));
        ShowChooseTypeWindow(false);
    }

    private void SetCurrentPlayerType(LessonPlayerController.LessonPlayerType type)
    {
        currentPlayerType = type;
        // The label shows the translated name of the selected type.
        playerTypeText.text = CardsAppLessonData.TranslatePlayerType(currentPlayerType);
    }

    #endregion
    /// <summary>
    /// Rebuilds the alien container from the reply. Lessons already stored in the personal
    /// container are updated with the server copy, and new ones are not added there.
    /// </summary>
    protected override void ViewAlienLessonsFromResponse(List<LessonResponseData> lessons)
    {
        ClearAlienContainer();

        foreach (LessonResponseData lesson in lessons)
        {
            AddLessonToAlienContainer(lesson);

            if (CardsAppLessonsController.Instance.LessonsContainer.ContainsLesson(lesson.id))
                CardsAppLessonsController.Instance.LessonsContainer.AddOrUpdateLesson(lesson);
        }

        ViewSearchingAlienLessons();
    }

    public void ViewPersonalLessonsFromHdd() =>
        AllLessonsView.Instance.DataElements =
            CardsAppLessonsController.Instance.LessonsContainer.Lessons.Values.Cast<object>().ToList();

    /// <summary>
    /// Replaces the personal container with the reply and saves it, so the view then shows exactly
    /// what was stored.
    /// </summary>
    private void ViewPersonalLessonsFromResponse(List<LessonResponseData> lessons)
    {
        CardsAppLessonsController.Instance.ClearLessonContainer();
        CardsAppLessonsController.Instance.AddLessons(lessons);
        CardsAppLessonsController.Instance.SaveObject();

        ViewPersonalLessonsFromHdd();
    }

    public override void SetSearchByIdMode()
    {
        // Acts only when the by-id toggle is on; the by-id window replaces the list view.
        if (!searchByIdModeToggle.isOn) return;

        SetSearchingMode(SearchingMode.SearchById);
        ShowSearchByIdWindow();
        ClearAllLessonView();
    }

    public override void SetWorldMode()
    {
        // Each SetXMode method returns early when its mode is already active or its toggle is off,
        // so a toggle's off event or a repeated on event changes nothing.
        if (CurrentMode == SearchingMode.World // Если этот режим активен, не прерывать
            || !worldModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        SetSearchingMode(SearchingMode.World);
        ClearAllLessonView();

        // An empty request is not sent; the not-found view is shown instead.
        if (!SearchRequestEmpty(out var request))
            WorldSearchByFields(request);
        else
            AllLessonsView.Instance.ShowNotFoundContent(true, true);

        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanWorldSearch, "DEMO_TEST_SPEAKER");
    }

    public void SetUserMode()
    {
        if (CurrentMode == SearchingMode.User // Если этот режим активен, не прерывать
            || !userModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        // The fetch starts here and fills the view when its callback runs.
        StartSearchLessonsInUserLessons();
        SetSearchingMode(SearchingMode.User);
    }

    public void SetSchoolMode()
    {
        if (CurrentMode == SearchingMode.School // Если этот режим активен, не прерывать
            || !schoolModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        StartSearchLessonInSchool();
        SetSearchingMode(SearchingMode.School);
    }

    public void SetModeratorWorldMode()
    {
        if (CurrentMode == SearchingMode.ModeratorWorld // Если этот режим активен, не прерывать
            || !moderatorWorldModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        SetSearchingMode(SearchingMode.ModeratorWorld);
        ClearAllLessonView();
        WorldSearchByFields();

        // After the switch the author name and both filter holders are updated for the new mode;
        // SetModeratorWorldMode and SetHistoryMode do the same.
        ShowModeratorAuthorsFieldName();
        ShowModeratorPrivateFilters();
        ShowModeratorPublicFilters();
    }

    public void SetPersonalModeratorWorldMode()
    {
        if (CurrentMode == SearchingMode.ModeratorWorldPersonal // Если этот режим активен, не прерывать
            || !moderatorPersonalModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        SetSearchingMode(SearchingMode.ModeratorWorldPersonal);
        ClearAllLessonView();
        WorldSearchByFields();

        ShowModeratorAuthorsFieldName();
        ShowModeratorPrivateFilters();
        ShowModeratorPublicFilters();
    }

    public void SetHistoryMode()
    {
        if (CurrentMode == SearchingMode.History // Если этот режим активен, не прерывать
            || !historyModeToggle.isOn) // Если Toggle не включен, не прерывать
            return;

        DefaultSetMode();
        SetSearchingMode(SearchingMode.History);
        ClearAllLessonView();

        ShowLessonHistory();

        ShowModeratorAuthorsFieldName();
        ShowModeratorPrivateFilters();
        ShowModeratorPublicFilters();
    }

    public void UserToggleIsOn(bool isOn)
    {
        userModeToggle.isOn = isOn;
    }
    public void SchoolToggleIsOn(bool isOn)
    {
        schoolModeToggle.isOn = isOn;
    }

    public void HistoryToggleIsOn(bool isOn)
    {
        historyModeToggle.isOn = isOn;
    }

    public void ModeratorPersonalToggleIsOn(bool isOn)
    {
        moderatorPersonalModeToggle.isOn = isOn;
    }

    public void ModeratorWorldToggleIsOn(bool isOn)
    {
        moderatorWorldModeToggle.isOn = isOn;
    }

    /// <summary>
    /// Turns every other mode toggle off and the user toggle on, then calls SetUserMode directly.
    /// It also runs whenever the teacher changes.
    /// </summary>
    private void HardSetUserMode()
    {
        SchoolToggleIsOn(false);
        HistoryToggleIsOn(false);
        WorldToggleIsOn(false);
        ByIdToggleIsOn(false);
        ModeratorPersonalToggleIsOn(false);
        ModeratorWorldToggleIsOn(false);

        UserToggleIsOn(true);

        SetUserMode();
    }

    private void HardSetModeratorPersonalMode()
    {
        SchoolToggleIsOn(false);
        HistoryToggleIsOn(false);
        WorldToggleIsOn(false);
        ByIdToggleIsOn(false);
        UserToggleIsOn(false);
        ModeratorPersonalToggleIsOn(false);

        // Setting the personal toggle off and then on means Unity sees a change even if the toggle
        // was already on. SetPersonalModeratorWorldMode is then called directly.
        ModeratorPersonalToggleIsOn(true);

        SetPersonalModeratorWorldMode();
    }

    public void ShowLessonHistory()
    {
        // History entries are wrapped as LessonResponseData, so the view shows them like search
        // results.
        AllLessonsView.Instance.DataElements =
            CardsAppLessonsController
                .Instance
                .LessonsHistory
                .Select(lesson => new LessonResponseData(lesson))
                .Cast<object>()
                .ToList();
    }

    /// <summary>
    /// Removes the lesson, reloads the history and steps back one page when the current page has
    /// emptied. Example: with 10 items per page, page 2 and 20 items left, the remainder is 0 and
    /// 20/10 = 2 &lt; 3, so page 1 is shown; with 21 items the remainder is 1 and page 2 stays.
    /// </summary>
    public void DeleteLessonFromHistory(CardsAppLessonData lesson)
    {
        var currentPage = AllLessonsView.Instance.CurrentPage;

        CardsAppLessonsController.Instance.LessonHistoryManager.DeleteFromHistory(lesson);
        var lessonToResponseMapped = CardsAppLessonsController.Instance
            .LessonsHistory
            .Select(_lesson => new LessonResponseData(_lesson))
            .ToList();

        bool existsAnotherPageElements =
            lessonToResponseMapped.Count % AllLessonsView.Instance.ViewElements.Count > 0;
        var pageIsLast = lessonToResponseMapped.Count / AllLessonsView.Instance.ViewElements.Count;

        AllLessonsView.Instance.UpdateDataElements(lessonToResponseMapped,
            currentPage > 0 && pageIsLast < currentPage + 1 && (!existsAnotherPageElements) ? currentPage - 1 : currentPage);

        // Refreshes the unsaved-lesson button after the history change.
        CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
    }

    public void GoToFirstUnSaveLesson()
    {
        // Page index is the unsaved lesson's index divided by items per page, so index 23 with 10
        // per page opens page 2; an empty view goes to page 0.
        AllLessonsView.Instance.GoToPage(
            AllLessonsView.Instance.DataElements.Count > 0 ?
            CardsAppLessonsController.Instance.FirstUnSaveLesson / AllLessonsView.Instance.ViewElements.Count
            : 0
            );
    }

    public void SetUpAndShowPurchasingWindow(string product)
    {
        // The product must be stored before the button state and tooltips are computed from it.
        wantToBuyProduct = product;
        ChangeStatusPurchaseButtons();

        purchaseWindow.SetActive(true);
    }

    public void HidePurchasingWindow()
    {
        purchaseWindow.SetActive(false);
    }

    public void ShowReboot(bool show)
    {
        rebootSuggestionWindow.SetActive(show);
    }

    private void ChangeStatusPurchaseButtons()
    {
        // Buttons are enabled only when the product is not in unincludedProducts.
        bool activeButton = unincludedProducts.All(product => product.ToStringEnum() != wantToBuyProduct);

        InitToolTips();

        buyProductButton.interactable = activeButton;
        trialProductButton.interactable = activeButton;
    }

    private void InitToolTips()
    {
        // The converted product name is inserted after a localized keyword in each template. Both
        // buttons share the same enabled and disabled texts, and the getters return strings
        // computed once here.
        var ruProduct = LanguageControl.languagecontrol.ConvertStatisticsProduct(wantToBuyProduct);

        var canBuyLicenseText = StringExtension.GetLocalization(BUY_LICENSE)
            .InsertWordInTextAfterWord(StringExtension.GetLocalization(WORD_LICENSE_BUY), ruProduct);

        var cantBuyLicenseText = StringExtension.GetLocalization(LICENSE_IN_DEVELOPE)
            .InsertWordInTextAfterWord(StringExtension.GetLocalization(WORD_LICENSE_DEVELOPE), ruProduct);

        Func<string> canBuyLicenseTextGetter = () => canBuyLicenseText;
        Func<string> cantBuyLicenseTextGetter = () => cantBuyLicenseText;

        buyProductToolTip.SetHighlightedText(canBuyLicenseTextGetter);
        buyProductToolTip.SetDisableText(cantBuyLicenseTextGetter);

        trialProductToolTip.SetHighlightedText(canBuyLicenseTextGetter);
        trialProductToolTip.SetDisableText(cantBuyLicenseTextGetter);
    }

    private bool CheckValidSchoolEmail()
    {
        // The loading flag is raised and lowered around a synchronous check of the school email's
        // format.
        LoadingProgress.isOn = true;
        bool isValidEmail = SchoolDataController.Instance.SchoolData.email.IsEmailValid();
        LoadingProgress.isOn = false;

        return isValidEmail;
    }

    /// <summary>
    /// With a valid email the request is sent at once. Otherwise a retry is registered for after
    /// the school data form succeeds, and the form is shown; the retry sends only if the email is
    /// then valid.
    /// </summary>
    public void PurchaseProductOnClick()
    {
        if (CheckValidSchoolEmail())
        {
            PurchaseProductRequest(wantToBuyProduct);
            return;
        }

        SchoolDataController.Instance.SetSuccessSendAction(async () =>
        {
            if (CheckValidSchoolEmail())
            {
                PurchaseProductRequest(wantToBuyProduct);
            }
        });

        SchoolDataController.Instance.SimpleShow();
    }

    /// <summary>
    /// Same flow as PurchaseProductOnClick, but it requests a trial.
    /// </summary>
    public void GetTrialProductOnClick()
    {
        if (CheckValidSchoolEmail())
        {
            GetTrialProductRequest(wantToBuyProduct);
            return;
        }

        SchoolDataController.Instance.SetSuccessSendAction(async () =>
        {
            if (CheckValidSchoolEmail())
            {
                GetTrialProductRequest(wantToBuyProduct);
            }
        });

        SchoolDataController.Instance.SimpleShow();
    }

    //Запрос на покупку (получения конпликации) продукта
    private void PurchaseProductRequest(string product)
    {
        LoadingProgress.isOn = true;

        // The internet check runs first, and nothing is sent without a connection.
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            //Если нет интернета
            if (!internetConnect)
            {
                Debug.LogError("Not purchased product. Not internet connection. Product: " + product);
                LoadingProgress.instance.RedProgramMessageShow(
                    ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            // The loading flag is set again before the request is built from the product and the
            // school email.
            LoadingProgress.isOn = true;

            string data = JsonUtility.ToJson(new GetNewProductRequest(product, SchoolDataController.Instance.SchoolData.email));

            // Sent as a PUT to PURCHASE_PRODUCT. On success a confirmation is shown, the window is
            // closed and the buy button is disabled.
            Statistics.statistics.SendInThreadPool<BaseResponse>(new Statistics.ApiCall<BaseResponse>(
                PURCHASE_PRODUCT, Statistics.HttpMethod.PUT, data,
                response =>
                {
                    LoadingProgress.isOn = false;

                    Debug.Log("Purchased mail success sent. Product: " + product);

                    LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_SEND_BUY_REQUEST);

                    HidePurchasingWindow();
                    buyProductButton.interactable = false;
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;

                    // A server refusal (ResponseCorrect) carries details to show. Any other failure is treated as
                    // the server being unreachable.
                    if (status is ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        Debug.LogError("Not success purchased mail sent. Product: " + product + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(
                            ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                    else
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                })
            );
        }, null);
    }

    //Запрос на получения (активации) триал-продукта
    private void GetTrialProductRequest(string product)
    {
        LoadingProgress.isOn = true;

        // Follows the same connectivity check, body and error handling as PurchaseProductRequest.
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            //Если нет интернета
            if (!internetConnect)
            {
                Debug.LogError("Did not receive trial product. Not internet connection. Product: " + product);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;

            string data = JsonUtility.ToJson(new GetNewProductRequest(product, SchoolDataController.Instance.SchoolData.email));

            // Sent as a PUT to GET_TRIAL_PRODUCT. On success the window is replaced by the reboot
            // suggestion window.
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(
                GET_TRIAL_PRODUCT, Statistics.HttpMethod.PUT, data,
                response =>
                {
                    LoadingProgress.isOn = false;

                    Debug.Log("Receive trial product. Product: " + product);

                    LoadingProgress.instance.GreenProgramMessageShow(ADD_TRIAL_SUCCESS);

                    HidePurchasingWindow();
                    ShowReboot(true);
                },
                (responseObj, status) =>
                {
                    LoadingProgress.isOn = false;

                    // A server refusal carries details to show; any other failure is reported as
                    // the server being unreachable.
                    if (status is ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        Debug.LogError("Did not receive trial. Product: " + product + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(
                            ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                    else
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                    }
                })
            );
        }, null);
    }
}
