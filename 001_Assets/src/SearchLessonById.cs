/*
 * Drives a lesson browser with two modes: search by typed lesson id and a paged "world" search by
 * label, author and theme. A single static Instance owns the search state: the current offset, the
 * chosen themes and the mode. Results from CardsAppLessonsController are copied into a private
 * lesson container and then shown in AllLessonsView. By-id loading fetches the lesson, downloads
 * any pictures and sounds not yet stored locally, then loads unknown facts and tests before the
 * lesson player starts. A fixed-delay coroutine stops the download from blocking forever.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class SearchLessonById : MonoBehaviour
{
    /// <summary>
    /// Starts at -99 so that the first OffsetAddCustomOffset call moves it to 0. Every search step
    /// after that moves it by 99.
    /// </summary>
    public long CurrentSearchOffset { get; protected set; } = -99;

    /// <summary>
    /// One-shot callback set by BeforeNorlalinSayNewLesson and run, then cleared, by
    /// HideAllLessonAction.
    /// </summary>
    public Action hideAllLessonView { get; protected set; }

    /// <summary>
    /// AddThemeToSearch replaces this list rather than appending, so it holds at most one theme
    /// after that call.
    /// </summary>
    protected List<string> CurrentSearchingThemes = new List<string>();

    public LessonResponseData AlienLesson { get; protected set; }

    public CardsAppLessonsContainer AlienLessonsContainer { get; protected set; }

    public SearchLessonsController.SearchingMode CurrentMode { get; protected set; }

    [Header("Search by id")]
    [SerializeField] protected GameObject searchByIdWindow;
    [SerializeField] protected InputField fieldForId;
    [SerializeField] protected Button loadLessonButton;
    [SerializeField] protected Button startLessonButton;
    [SerializeField] protected Button continueLessonButton;
    [SerializeField] protected ShduchenLessonLoadingContentGUI lessonLoadingContentGUI;

    [Header("Search by mode Base")]
    [SerializeField] protected LessonThemesView allThemesView;
    [SerializeField] protected LessonThemesView notFoundThemesView;
    /// <summary>
    /// Only the first entry is filled by AddThemeToSearch and read by SetFiltersToSettings;
    /// ClearThemesSearch empties all of them.
    /// </summary>
    [SerializeField] protected List<SearchDeckGUI> selectedThemes;

    [SerializeField] protected Toggle worldModeToggle;
    [SerializeField] protected Toggle searchByIdModeToggle;
    [SerializeField] protected Toggle historyModeToggle;
    [SerializeField] private PupilLessonSearchSettings searchSettings;

    [Header("Base World Search")]
    [SerializeField] protected GameObject worldSearchWindow;
    [SerializeField] protected InputField lessonSearch;
    [SerializeField] protected InputField authorsSearch;

    [Header("Swipe detectors")]
    [SerializeField] protected SwipeDetector worldSwipeDetector;

    [Header("Choose pupil")]
    [SerializeField] protected StudentsView choosePupilView;

    public string CurrentSearchingLessonName => lessonSearch.text.Trim();
    public string CurrentSearchingAuthor => authorsSearch.text.Trim();

    public bool ShowedSearchByIdWindow => searchByIdWindow.activeSelf;

    /// <summary>
    /// True when the offset has moved past the first block (offset at least 99) and the user is a
    /// moderator or world mode is active. ViewAlienLessonsWorldMode uses it to restart from the
    /// first block when a later block comes back empty.
    /// </summary>
    public bool WorldModePrevContentContains
        => (Authorization.OfflineLicenseController.IsUserModerator
        || CurrentMode == SearchLessonsController.SearchingMode.World) && CurrentSearchOffset >= 99;

    /// <summary>
    /// Integer division gives 1-based block numbers: offset 0 gives 1, 99 gives 2, 198 gives 3, and
    /// the initial -99 gives 0.
    /// </summary>
    public int CurrentOffsetMultiplier => (int)(CurrentSearchOffset / 99 + 1);

    /// <summary>
    /// Seconds of real time before UnBlockAfterBadDownloadLesson gives up on a content download.
    /// </summary>
    public const float WAIT_LESSON_DOWNLOAD = 1200f;

    public const string UNSUCCESS_DOWNLOAD_LESSON_CONTENT = "interface_label_508";
    public const string LESSON = "interface_label_657";
    public const string READY_TO_START = "interface_label_939";

    private const string SEARCH_LESSON_LOCATION = "lesson_browser";

    /// <summary>
    /// Rebuilt on every read from the trimmed input texts, the theme list and the current offset,
    /// so read it only after the offset has been set.
    /// </summary>
    protected virtual SearchLessonsRequest CurrentRequest => SearchLessonsRequest.SearchByRecommendedLimit(CurrentSearchingLessonName,
        CurrentSearchingAuthor, CurrentSearchingThemes, null, null, CurrentSearchOffset);

    /// <summary>
    /// Counts a non-empty label and author as one each, plus each chosen theme. For example, label
    /// "cats", empty author and one theme give 2.
    /// </summary>
    public virtual int SearchParametersCount
    {
        get
        {
            int count = 0;

            if (!string.IsNullOrEmpty(CurrentSearchingLessonName))
                count++;

            if (!string.IsNullOrEmpty(CurrentSearchingAuthor))
                count++;

            count += CurrentSearchingThemes.Count;

            return count;
        }
    }

    /// <summary>
    /// Has a side effect: the offset moves forward before the request is built, so calling it is
    /// already a step of pagination. The request counts as empty only when label and author are
    /// empty and every theme, tag and option entry is empty or missing.
    /// </summary>
    protected bool SearchRequestEmpty(out SearchLessonsRequest request)
    {
        OffsetAddCustomOffset();

        request = CurrentRequest;

        return string.IsNullOrEmpty(request.label) && string.IsNullOrEmpty(request.author) &&
            (request.themes.Count == 0 || request.themes.All(string.IsNullOrEmpty)) &&
            (request.tags.Count == 0 || request.tags.All(string.IsNullOrEmpty)) &&
            (request.options.Count == 0 || request.options.All(string.IsNullOrEmpty));
    }
    #region Singleton

    public static SearchLessonById Instance { get; protected set; }


    /// <summary>
    /// The most recently awakened component becomes Instance. The event subscription here is undone
    /// in OnDestroy, so the pair must stay matched.
    /// </summary>
    protected virtual void Awake()
    {
        Instance = this;
        PupilsManager.Instance.LessonForPupilEvent += LessonForPupilEvent;
    }

    protected virtual void OnDestroy()
    {
        PupilsManager.Instance.LessonForPupilEvent -= LessonForPupilEvent;
    }

    #endregion
    /// <summary>
    /// SetSwipesActions and SetUpAllThemesView read other singletons, so they run in Start, after
    /// every Awake has set those up.
    /// </summary>
    protected virtual void Start()
    {
        SetUpAllThemesView();
        CreateAlienLessonContainer();
        SetSwipesActions();
    }

    #region Base Work With Themes

    protected virtual void SetUpAllThemesView()
    {
        // Both theme views get the same list object built from the current decks.
        var decks = ThemeViewController.Instance.Decks.Cast<object>().ToList();
        allThemesView.DataElements = decks;
        notFoundThemesView.DataElements = decks;
    }

    public void AllThemesShow(bool show) => allThemesView.AllThemesShow(show);

    protected void SetCurrentOffset(long newOffset)
    {
        CurrentSearchOffset = newOffset;
    }
    protected void ResetCurrentOffset()
    {
        SetCurrentOffset(-99);
    }
    protected void OffsetAddCustomOffset()
    {
        // Moves forward by 99 when the offset is still negative, or when the view holds exactly 99
        // items; otherwise it stays as it is. For example, -99 becomes 0; then 0 becomes 99 only
        // if the shown list has 99 entries.
        SetCurrentOffset(CurrentSearchOffset < 0 ||
            AllLessonsView.Instance.DataElements.Count == 99 ?
            CurrentSearchOffset + 99 : CurrentSearchOffset);
    }

    public virtual void AddThemeToSearch(string theme)
    {
        // Null, empty or already chosen themes are ignored and leave the first theme slot
        // unchanged.
        if (string.IsNullOrEmpty(theme) || CurrentSearchingThemes.Contains(theme))
            return;

        CurrentSearchingThemes = new List<string>() { theme };

        selectedThemes.First().SetData(new SearchDeckGUI.SearchDeckGUIData(theme));
    }
    /// <summary>
    /// Resets the offset to -99 before searching, so the new search starts from the first block.
    /// </summary>
    public void RemoveThemeFromSearch(string theme)
    {
        CurrentSearchingThemes.Remove(theme);
        ResetCurrentOffset();
        RebuildSearchingByTheme();
    }
    protected void ClearThemesSearch()
    {
        CurrentSearchingThemes.Clear();
        selectedThemes.ForEach(deck => deck.SetData(null));
    }

    public void RebuildSearchingByTheme()
    {
        // The view's predicate is cleared first so that its filter does not hide the fresh
        // results.
        ViewPredicateNullify();
        Search();
    }

    protected void ViewPredicateNullify() => AllLessonsView.Instance.Predicate = null;

    #endregion

    #region Create Alien Lesson
    /// <summary>
    /// Both overloads store a new LessonResponseData built from the argument rather than the
    /// argument itself; a null argument only logs and keeps the previous AlienLesson.
    /// </summary>
    public void CreateAlienLesson(LessonResponseData lesson)
    {
        if (lesson != null)
            AlienLesson = new LessonResponseData(lesson);
        else
            Debug.Log("Lesson null in create alien lesson");
    }

    public void CreateAlienLesson(MediaLessonResponseData lesson)
    {
        if (lesson != null)
            AlienLesson = new LessonResponseData(lesson);
        else
            Debug.Log("Lesson null in create alien lesson");
    }
    #endregion

    #region Lesson Container Base

    /// <summary>
    /// Called once from Start; the methods that add, delete and clear lessons assume the container
    /// already exists.
    /// </summary>
    protected void CreateAlienLessonContainer() => AlienLessonsContainer = CardsAppLessonsContainer.GetNewLessonContainer();

    /// <summary>
    /// Null lessons are skipped with a log, so a response list containing nulls still fills the
    /// container with the rest.
    /// </summary>
    public void AddLessonToAlienContainer(LessonResponseData lesson)
    {
        if (lesson == null)
        {
            Debug.Log("lesson = null");
            return;
        }

        AlienLessonsContainer.AddOrUpdateLesson(lesson);
    }

    public void DeleteLessonFromAlienContainer(long id)
    {
        AlienLessonsContainer.DeleteLesson(id);
    }

    protected void ClearAlienContainer()
    {
        AlienLessonsContainer.ClearLessons();
    }
    #endregion

    #region Search By Id

    /// <summary>
    /// Reacts only when the id field parses as a 64-bit integer equal to the event's lesson id.
    /// Convert.ToInt64 throws on non-numeric text. The buttons then switch to the start state when
    /// the event reports Loaded.
    /// </summary>
    private void LessonForPupilEvent(MediaLessonResponseData lessonData, PupilsManager.LessonForPupilState loadingEvent)
    {
        if (!string.IsNullOrEmpty(fieldForId.text) && Convert.ToInt64(fieldForId.text) == lessonData.id)
        {
            SetUpLoadByIdButtons(loadingEvent == PupilsManager.LessonForPupilState.Loaded, lessonData.id);
            lessonLoadingContentGUI.SetUpNotLoadingLessonContent(lessonData);
        }
    }

    public void ShowGreenMessageAfterLoadLesson(string label)
    {
        // Message is the localized LESSON text, the label in guillemets, then the localized
        // READY_TO_START text.
        LoadingProgress.instance.GreenProgramMessageShow(LanguageControl.languagecontrol.GetbyIndex(LESSON) + " «" + label + "» " + LanguageControl.languagecontrol.GetbyIndex(READY_TO_START));
    }

    public virtual void StateSearchByIdWindow(bool state)
    {
        searchByIdWindow.SetActive(state);
    }
    /// <summary>
    /// The start/load button is made non-interactable here and the buttons are rebuilt from the
    /// downloaded lessons, so reopening the window reflects the current download state.
    /// </summary>
    public virtual void ShowSearchByIdWindow()
    {
        StateSearchByIdWindow(true);
        StateWorldSearchWindow(false);

        SetStateStartLessonButton(false);
        SetUpLoadByIdButtons();
    }
    /// <summary>
    /// The world window is shown again whenever the by-id window is hidden; the two are kept
    /// mutually exclusive.
    /// </summary>
    public void HideSearchByIdWindow()
    {
        LoadingProgress.instance.CloseMessage();
        StateSearchByIdWindow(false);
        StateWorldSearchWindow(true);
    }

    public void SetUpLoadByIdButtons()
    {
        // An empty field maps to id -1, so the lookup finds no downloaded lesson and the load
        // button is shown.
        long lesson = string.IsNullOrEmpty(fieldForId.text) ? -1 : Convert.ToInt64(fieldForId.text);

        SetUpLoadByIdButtons(PupilsManager.Instance.DownloadedLessons.Exists(les => les.Lesson.id == lesson
        && les.State == PupilsManager.LessonForPupilState.Loaded), lesson);
    }

    /// <summary>
    /// Load and start are mutually exclusive. Continue starts hidden and appears only for a loaded
    /// lesson when exactly one pupil is available and that pupil's latest result for the lesson is
    /// partial.
    /// </summary>
    public void SetUpLoadByIdButtons(bool loadedLesson, long lessonId)
    {
        loadLessonButton.gameObject.SetActive(!loadedLesson);
        startLessonButton.gameObject.SetActive(loadedLesson);
        continueLessonButton.gameObject.SetActive(false);

        if (loadedLesson)
            if (PupilManagerBase.PupilManager.AvailablePupils?.Count == 1)
            {
                ReportLessonRequest result = PupilLessonPlayerController.Instance.LessonsResults
                    .FindLast(res => res.lesson == lessonId && res.student == PupilManagerBase.PupilManager.AvailablePupils[0].ID);

                continueLessonButton.gameObject.SetActive(result != null && result.results.partial);
            }
    }

    public void SetStateStartLessonButton(bool state)
    {
        // Even with state true, the load button stays non-interactable while the id field is
        // empty.
        loadLessonButton.interactable = state && !string.IsNullOrEmpty(fieldForId.text);
    }
    protected void ClearSearchByIdInputField()
    {
        fieldForId.text = "";
    }
    public virtual void GetAndStartMediaLessonById()
    {
        CheckPupilsAndGetLessonWithMedia(Convert.ToInt64(fieldForId.text));
    }

    /// <summary>
    /// The load button is disabled for the duration of the request. The second callback given to
    /// the controller re-enables it and the third reopens the by-id window, and both also run
    /// badResponse.
    /// </summary>
    public void GetLessonWithMedia(long id, Action badResponse, Action<MediaLessonResponseData> successResponse)
    {
        SetStateStartLessonButton(false);

        CardsAppLessonsController.GetLessonWithMedia(id, (MediaLessonResponseData lesson) =>
        {
            successResponse?.Invoke(lesson);
        }, () =>
        {
            SetStateStartLessonButton(true);
            badResponse?.Invoke();
        },
        () =>
        {
            ShowSearchByIdWindow();
            badResponse?.Invoke();
        });
    }

    /// <summary>
    /// On success, the lesson is registered with PupilsManager and the caller's callback runs
    /// before the media download starts. The green message and the "downloaded" mark only come
    /// after all media have arrived.
    /// </summary>
    public void GetLessonWithMedia(long lessonId, long pupilId, Action<MediaLessonResponseData> successResponse)
    {
        GetLessonWithMedia(lessonId, null, lessonData =>
        {
            PupilsManager.Instance.AddDownloadableLessonFromSchedule(lessonData);
            successResponse?.Invoke(lessonData);

            SuccessGetLessonWithMedia(lessonData, pupilId, () =>
            {
                ShowGreenMessageAfterLoadLesson(lessonData.content.Label);
                PupilsManager.Instance.DownloadedLessonFromSchedule(lessonData);
            });

            LoadingProgress.isOn = false;
        });
    }

    /// <summary>
    /// Exactly one available pupil passes that pupil's id; zero, several or a null list pass -1.
    /// </summary>
    public virtual void CheckPupilsAndGetLessonWithMedia(long lesson, Action<MediaLessonResponseData> successResponse = null)
    {
        if (PupilManagerBase.PupilManager.AvailablePupils?.Count != 1)
        {
            GetLessonWithMedia(lesson, -1, successResponse);

            return;
        }

        GetLessonWithMedia(lesson, PupilManagerBase.PupilManager.AvailablePupils[0].ID, successResponse);
    }

    /// <summary>
    /// The button is re-enabled and the LessonLoaded event is recorded as soon as the download is
    /// started, not when it finishes.
    /// </summary>
    public virtual void SuccessGetLessonWithMedia(MediaLessonResponseData lesson, long student, Action successDownloadLessonContent)
    {
        SetStateStartLessonButton(true);

        DownloadLessonContent(lesson, student, successDownloadLessonContent);

        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonLoaded, lesson.id.ToString());
    }

    /// <summary>
    /// The lesson's unknown facts and tests are narrowed to those whose unknown-list index is below
    /// 0. Facts, if any, load first, then tests, and only then does the lesson start; if nothing
    /// remains it starts at once. The order means StartLesson never runs before both loads have
    /// called back.
    /// </summary>
    public virtual void PrepareAndStartLessonAfterLoad(MediaLessonResponseData content, List<LessonPlayerController.PassedElementData> progress, long student)
    {
        string[] unknownFacts = content.content.GetUnknownFactsInLesson();
        string[] unknownTests = content.content.GetUnknownTestsInLesson();

        unknownFacts = unknownFacts?.Where(id => FactsController.Instance.UnknownListFactIndex(id) < 0).ToArray();
        unknownTests = unknownTests?.Where(id => TestsRepository.Instance.UnknownListTestIndex(id) < 0).ToArray();

        if ((unknownFacts == null || unknownFacts.Length < 1) && (unknownTests == null || unknownTests.Length < 1))
        {
            StartLesson(content, progress, student);
            return;
        }

        void LoadTests()
        {
            if (unknownTests != null && unknownTests.Length > 0)
            {
                ContentLoader<TestsLoader, TestsRepository>.Instance.LoadFromServerByIDs(unknownTests, () =>
                {
                    StartLesson(content, progress, student);
                });
            }
            else
            {
                StartLesson(content, progress, student);
            }
        }

        if (unknownFacts != null && unknownFacts.Length > 0)
        {
            ContentLoader<FactsLoader, FactsController>.Instance.LoadFromServerByIDs(unknownFacts, () =>
            {
                LoadTests();
            });
        }
        else
        {
            LoadTests();
        }
    }

    /// <summary>
    /// Starts the player with the copied AlienLesson's content, not the passed object, then logs
    /// the start with the pupil's id and name.
    /// </summary>
    private void StartLesson(MediaLessonResponseData content, List<LessonPlayerController.PassedElementData> progress, long student)
    {
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        HideAllLessonView();
        CreateAlienLesson(content);

        LessonPlayerController.Instance.StartLesson(AlienLesson.content, progress, student);

        SentStartLessonEvent(content, student);
    }

    private void SentStartLessonEvent(MediaLessonResponseData lesson, long student)
    {
        PupilInClassData pupil = PupilsManager.Instance.GetPupilOrDefault(student);

        EventDetails details = new EventDetails($"Pupil: {pupil.ID} with name: {pupil.Name}, start lesson: {lesson.id}");
        EventProcessor.Instance.AddEvent(
            UserEventType.EventType.LessonStartedByPupil,
            SEARCH_LESSON_LOCATION,
            details);
    }

    public void StartLessonById()
    {
        LookingPupilAndStartLesson(Convert.ToInt64(fieldForId.text));
    }

    public void LookingPupilAndStartLesson(long lessonId)
    {
        long student;

        // Takes the Lesson of the first downloaded entry with this id.
        var lessonData = PupilsManager.Instance.DownloadedLessons.Find(les => les.Lesson.id == lessonId).Lesson;

        // A null or empty pupil list starts the lesson with student -1 and one pupil starts it for
        // that pupil. With several pupils, no lesson starts here; the pupil-choice window opens
        // instead.
        if (PupilManagerBase.PupilManager.AvailablePupils == null || PupilManagerBase.PupilManager.AvailablePupils.Count == 0)
            student = -1;
        else if (PupilManagerBase.PupilManager.AvailablePupils.Count == 1)
            student = PupilManagerBase.PupilManager.AvailablePupils[0].ID;
        else
        {
            ShowChoosePupilWindow(lessonData.id);
            return;
        }

        QuestController.ShutUpEveryoneNPC();
        PrepareAndStartLessonAfterLoad(lessonData, null, student);
    }

    public void ContinueLessonById()
    {
        LookingPupilAndContinueLesson(Convert.ToInt64(fieldForId.text));
    }

    /// <summary>
    /// Uses the first available pupil and the latest result for that pupil and lesson, passing its
    /// element results as progress. These are the conditions under which SetUpLoadByIdButtons shows
    /// the continue button.
    /// </summary>
    public void LookingPupilAndContinueLesson(long lessonId)
    {
        long student = PupilManagerBase.PupilManager.AvailablePupils[0].ID;

        ReportLessonRequest result = PupilLessonPlayerController.Instance.LessonsResults
                    .FindLast(res => res.lesson == lessonId && res.student == student);

        PrepareAndStartLessonAfterLoad(PupilsManager.Instance.DownloadedLessons.Find(les => les.Lesson.id == lessonId).Lesson, result.results.elementResults, student);
    }
    #endregion

    #region Working With World Search
    public virtual void StateWorldSearchWindow(bool state)
    {
        worldSearchWindow.SetActive(state);
    }

    /// <summary>
    /// Does nothing while the lesson view is hidden. Otherwise the offset goes back to -99 and
    /// WorldSearchByFields moves it to 0. The current fields are then saved to the search settings
    /// and persisted.
    /// </summary>
    public virtual void Search()
    {
        if (!AllLessonsView.Instance.ViewShowed)
            return;

        ResetCurrentOffset();

        WorldSearchByFields();

        SetFiltersToSettings();
        SettingsController.Instance.SaveObject();
    }

    public virtual void WorldSearchByFields()
    {
        OffsetAddCustomOffset();

        WorldSearchByFields(CurrentRequest);
    }

    protected void WorldSearchByFields(SearchLessonsRequest request)
    {
        CardsAppLessonsController.SearchLesson(request, ViewAlienLessonsWorldMode);
    }

    /// <summary>
    /// Steps back one block, for example from 198 to 99. The response skips the world-mode checks
    /// and empty-result restart done by ViewAlienLessonsWorldMode.
    /// </summary>
    public virtual void SearchPreviousLessonsInWorld()
    {
        SetCurrentOffset(CurrentSearchOffset - 99);

        CardsAppLessonsController.SearchLesson(CurrentRequest, ViewAlienLessonsFromResponse);
    }

    /// <summary>
    /// A response that arrives while User, School or History mode is active is dropped, so it
    /// cannot overwrite that mode's view. An empty result after the first block restarts the search
    /// from offset 0 instead of showing nothing.
    /// </summary>
    protected void ViewAlienLessonsWorldMode(List<LessonResponseData> lessons)
    {
        if (CurrentMode == SearchLessonsController.SearchingMode.User ||
            CurrentMode == SearchLessonsController.SearchingMode.School ||
            CurrentMode == SearchLessonsController.SearchingMode.History)
        return;

        if (lessons.Count < 1 && WorldModePrevContentContains)
        {
            ResetCurrentOffset();
            WorldSearchByFields();

            return;
        }
        ViewAlienLessonsFromResponse(lessons);
    }

    /// <summary>
    /// The container is cleared first, so the view shows only this response and no lessons from
    /// earlier blocks.
    /// </summary>
    protected virtual void ViewAlienLessonsFromResponse(List<LessonResponseData> lessons)
    {
        ClearAlienContainer();
        lessons.ForEach(AddLessonToAlienContainer);
        ViewSearchingAlienLessons();
    }

    protected void ViewSearchingAlienLessons()
    {
        // The view receives a new list of the container's values, built at this moment.
        AllLessonsView.Instance.DataElements = AlienLessonsContainer.Lessons.Values.Cast<object>().ToList();
    }

    protected void ClearAllLessonView()
    {
        AllLessonsView.Instance.DataElements = new List<object>();
    }

    public virtual void ShowAllLessonView()
    {
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        AllLessonsView.Instance.ShowWindow(true);

        SetFiltersBySettings();
    }

    public virtual void HideAllLessonView()
    {
        // Unused assets are unloaded and any speech is stopped along with closing the view and the
        // by-id window.
        Resources.UnloadUnusedAssets();
        HideSearchByIdWindow();
        AllLessonsView.Instance.ShowWindow(false);
        SpeechCashe.speechCashe.Stop();
    }

    public void HideAllLessonAction()
    {
        // Cleared after invoking so that a stored callback runs at most once.
        hideAllLessonView?.Invoke();
        hideAllLessonView = null;
    }

    /// <summary>
    /// When PupilsManager reports NotFoundNotCompleteLessons, the saved mode decides between by-id
    /// and world. Otherwise by-id mode is always used. The matching toggle is switched on first
    /// because SetWorldMode and SetSearchByIdMode return early while their toggle is off.
    /// </summary>
    private void SetFiltersBySettings()
    {
        void ByIdMode()
        {
            if (!searchByIdModeToggle.isOn)
                ByIdToggleIsOn(true);
            ShowSearchByIdWindow();
            SetSearchByIdMode();
        }

        if (PupilsManager.Instance.NotFoundNotCompleteLessons)
        {
            if (searchSettings.SavedSearchingMode == SearchLessonsController.SearchingMode.SearchById)
                ByIdMode();
            else
            {
                if (!worldModeToggle.isOn)
                    WorldToggleIsOn(true);
                SetWorldMode();
            }

            PupilsManager.Instance.PlayScheduleAudioHelp(true, BeforeNorlalinSayNewLesson);
        }
        else
        {
            ByIdMode();
            PupilsManager.Instance.PlayScheduleAudioHelp(false, BeforeNorlalinSayNewLesson);
        }
    }

    private void BeforeNorlalinSayNewLesson()
    {
        // Skips the current speech and keeps its callback; hiding the lesson view later resumes it
        // with true through hideAllLessonView.
        QuestController.Instance.SkipCurrentSayWithCallback(out var sayCallback, true);
        hideAllLessonView = () => { sayCallback?.Invoke(true); };
    }
    #endregion

    public void ResetMode()
    {
        SetSearchingMode(SearchLessonsController.SearchingMode.None);
    }

    /// <summary>
    /// The mode change is logged before it is applied.
    /// </summary>
    protected void SetSearchingMode(SearchLessonsController.SearchingMode newMode)
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.SetSearchingLessonMode, newMode.ToString());
        CurrentMode = newMode;
    }

    public void WorldToggleIsOn(bool isOn)
    {
        worldModeToggle.isOn = isOn;
    }

    public void ByIdToggleIsOn(bool isOn)
    {
        searchByIdModeToggle.isOn = isOn;
    }

    /// <summary>
    /// The saved author, label and theme are restored into the fields before the request is built.
    /// SearchRequestEmpty then moves the offset from -99 to 0, so an empty request shows the
    /// not-found content instead of searching.
    /// </summary>
    public virtual void SetWorldMode()
    {
        if (!worldModeToggle.isOn)
            return;

        DefaultSetMode();
        SetSearchingMode(SearchLessonsController.SearchingMode.World);

        searchSettings.SetWorldSearchMode();
        SetAuthorToField(searchSettings.SavedAuthor);
        SetLessonLabelToField(searchSettings.SavedLabel);
        AddThemeToSearch(searchSettings.SavedTheme);

        if (!SearchRequestEmpty(out var request))
            WorldSearchByFields(request);
        else
        {
            ClearAllLessonView();
            AllLessonsView.Instance.ShowNotFoundContent(true, true);
        }
    }

    public virtual void SetSearchByIdMode()
    {
        if (!searchByIdModeToggle.isOn)
            return;

        SetSearchingMode(SearchLessonsController.SearchingMode.SearchById);

        ShowSearchByIdWindow();

        searchSettings.SetByIdMode();
    }

    /// <summary>
    /// Resets the offset to -99, clears the view's filter and switches back to the world window.
    /// </summary>
    protected void DefaultSetMode()
    {
        ResetCurrentOffset();

        AllLessonsView.Instance.ResetFilter();

        HideSearchByIdWindow();
    }

    private void SetFiltersToSettings()
    {
        searchSettings.SetAuthor(authorsSearch.text);
        // Stores null when the first theme slot has no data.
        searchSettings.SetTheme(selectedThemes[0].guiData?.Theme);
        searchSettings.SetLessonLabel(lessonSearch.text);
    }

    /// <summary>
    /// When a limit is set and the text reaches it, the text is cut to one character below the
    /// limit and a negative sound plays. For example, limit 10 and a 12-character text leave 9
    /// characters. Leading whitespace is then trimmed.
    /// </summary>
    protected void SetTextToInputField(InputField field, string newText)
    {
        if (field.characterLimit != 0 && newText.Length >= field.characterLimit)
        {
            newText = newText.Remove(field.characterLimit - 1);
            AudioManager.instance.Play("Negative sound");
        }

        field.text = newText.TrimStart();
    }

    public virtual void ClearAllSearchFields()
    {
        // The label field is cleared directly, the author through SetAuthorToField, and the themes
        // together with every theme slot.
        lessonSearch.text = "";
        SetAuthorToField("");
        ClearThemesSearch();
    }

    public void SetAuthorToField(string newAuthor)
    {
        authorsSearch.text = newAuthor;
    }

    public void SetLessonLabelToField(string lessonLabel)
    {
        lessonSearch.text = lessonLabel;
    }

    /// <summary>
    /// One counter covers both pictures and sounds; each loaded element takes one off it and
    /// reports through its out flag whether the total has reached zero. For example, 3 pictures and
    /// 2 sounds start at 5 and finish after the fifth success. When nothing needs loading, success
    /// runs at once. The timeout coroutine is started by name so that StopCoroutine with the same
    /// name can stop it on success or failure.
    /// </summary>
    public virtual void DownloadLessonContent(MediaLessonResponseData content, long student, Action successDownload)
    {
        (List<Pair> pictures, List<OriginalPair> sounds) = GetListsUnloadedMedia(content);

        int? contentCount = pictures?.Count + sounds.Count;

        if (contentCount == 0)
        {
            successDownload?.Invoke();
            LoadingProgress.isOn = false;
            return;
        }

        LoadingProgress.isOn = true;

        StartCoroutine(nameof(UnBlockAfterBadDownloadLesson));

        void SuccessLoadingLessonElement(out bool allContentLoading)
        {
            contentCount -= 1;

            Debug.Log("Success loading lesson element. ContentCount: " + contentCount);

            allContentLoading = contentCount == 0;
        }

        void SuccessAllLessonContentLoading()
        {
            StopCoroutine(nameof(UnBlockAfterBadDownloadLesson));

            successDownload?.Invoke();
            LoadingProgress.isOn = false;
            Debug.Log("Success loading all lesson content");
        }

        PictureRepository.Instance.DownloadTempImages(pictures,
            SuccessLoadingLessonElement,
            SuccessAllLessonContentLoading,
            NotSuccessLoadingLesson);

        SoundResourceLoader.Instance.DownloadTempAudio(sounds,
            SuccessLoadingLessonElement,
            SuccessAllLessonContentLoading,
            NotSuccessLoadingLesson);
    }
    public (List<Pair>, List<OriginalPair>) GetListsUnloadedMedia(MediaLessonResponseData content)
    {
        if (content == null)
            return (new List<Pair>(), new List<OriginalPair>());

        // A picture is kept when key and value are set, it is not in temporary storage, and either
        // an object in the lesson uses it as a custom image, or it is absent or marked -1 in the
        // picture list and its SVG name is absent or marked -1 in the resources list.
        var pictures = content.content.media.images?.Distinct().Where(pair =>
                !string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value) && !PictureRepository.Instance.TempImageExistHdd(pair.Key) &&
                    (content.content.ObjectsInLesson.Any(data => data.customImages != null && data.customImages.Contains(pair.Key)) ||
                    (!PictureRepository.Instance.PictureList.Dictionary.ContainsKey(pair.Key) || // нет картинки
                    PictureRepository.Instance.PictureList.Dictionary[pair.Key] == -1) && // картинка была удалена
                    (!PictureRepository.Instance.FromResourcesPictureList.Dictionary.ContainsKey(PictureRepository.ChangeExtensionToSVG(pair.Key))
                    || PictureRepository.Instance.FromResourcesPictureList.Dictionary[PictureRepository.ChangeExtensionToSVG(pair.Key)] == -1))).ToList();

        // Plain sounds are turned into OriginalPair entries with an empty Original so they can be
        // filtered together with speeches.
        var soundSounds = content.content.media.sounds?.Select(sound => new OriginalPair(sound.Key, sound.Value, ""))
            ?? new OriginalPair[] { };

        // A sound is kept when its key is set, it has a value or an original, and it is not found
        // in resources or on disk for the current language, in temporary audio, or among custom
        // resources.
        var sounds = (content.content.media.speeches ?? new OriginalPair[] { })
            .Concat(soundSounds).
            Where(pair => !string.IsNullOrEmpty(pair.Key) && (!string.IsNullOrEmpty(pair.Value) || !string.IsNullOrEmpty(pair.Original)) &&
                !SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(pair.Key, LanguageControl.languagecontrol.Language) &&
                !SoundResourceLoader.Instance.HasTempAudioOnHdd(pair.Key, LanguageControl.languagecontrol.Language) &&
                !SoundResourceLoader.Instance.HasCustomResourceOnHdd(pair.Key)).ToList();

        return (pictures, sounds);
    }

    /// <summary>
    /// Stops the timeout so its message does not show a second time after this failure message.
    /// </summary>
    protected void NotSuccessLoadingLesson()
    {
        StopCoroutine(nameof(UnBlockAfterBadDownloadLesson));

        LoadingProgress.instance.RedProgramMessageShow(UNSUCCESS_DOWNLOAD_LESSON_CONTENT);
        LoadingProgress.isOn = false;
    }

    /// <summary>
    /// Runs only if neither success nor failure stopped it within WAIT_LESSON_DOWNLOAD seconds; it
    /// then unblocks the loading state, shows the failure message and reopens the decks-and-themes
    /// window.
    /// </summary>
    protected IEnumerator UnBlockAfterBadDownloadLesson()
    {
        yield return new WaitForSecondsRealtime(WAIT_LESSON_DOWNLOAD);

        LoadingProgress.isOn = false;
        LoadingProgress.instance.RedProgramMessageShow(UNSUCCESS_DOWNLOAD_LESSON_CONTENT);
        ContentController.Instance.SetActiveDecksAndThemeWindow(true);
    }

    protected void SetSwipesActions()
    {
        // Passes the view's PrevPage and NextPage, in that order, to the swipe detector used in
        // world search.
        SwipeDetector.SetRightLeftSwipe(worldSwipeDetector, AllLessonsView.Instance.PrevPage, AllLessonsView.Instance.NextPage);
    }

    public void ShowChoosePupilWindow(long lesson)
    {
        // Builds one entry per available pupil, each carrying the lesson id, so choosing a pupil
        // identifies both lesson and pupil.
        choosePupilView.DataElements = PupilManagerBase.PupilManager.AvailablePupils.Select(pupil => new LessonByStudentData(lesson, pupil.ID, pupil.Name)).ToList();
        choosePupilView.Show();
    }

    public void HideChoosePupilWindow()
    {
        choosePupilView.Hide();
    }
}
