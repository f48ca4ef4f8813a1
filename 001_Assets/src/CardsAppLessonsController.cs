/*
 * Keeps the user's lessons in memory and in a JSON file under the persistent data path, holds the
 * one lesson being viewed or edited, and sends lesson requests to the server. Awake registers the
 * singleton and sets the file path; Start then loads that file into LessonsContainer. Edits go
 * through CurrentLesson and then ask CardsAppSchoolController to refresh its save buttons. Saving
 * picks one of three routes: PUT for a lesson already in the container, POST for a new one, or a
 * fork POST for anyone else's lesson. Server calls share one pattern: the progress indicator goes
 * on, the internet is checked, the request goes to the thread pool, and the reply callbacks turn
 * the indicator off. A successful save passes through AddOrUpdateLesson, which writes the
 * container back to disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton MonoBehaviour whose EncodedPersistable overrides expose the fields below: Path, Json,
/// Url, PersistentData and TextAsset. Besides the lesson data it keeps some editing state that the
/// view and preview methods share: the insertion position, the element being dragged, the playing
/// element and the indices of viewed elements.
/// </summary>
public class CardsAppLessonsController : EncodedPersistable
{
    /// <summary>
    /// Returned by the TextAsset override, so the base class can reach this asset.
    /// </summary>
    [SerializeField] private TextAsset _textAsset;

    /// <summary>
    /// Inspector-assigned views. The first is the full lesson list, the second the animated preview
    /// and the third the logo picker. Several methods replace the DataElements of these views to
    /// rebuild them.
    /// </summary>
    [SerializeField] private CardsAppCurrentLessonView currentLessonView;
    [SerializeField] private LessonPreviewListView lessonPreview;
    [SerializeField] private LessonLogoListView logoListView;

    /// <summary>
    /// Two theme lists used in the save window: themes chosen for the lesson, and themes from the
    /// lesson's elements that are still free to add. AddThemeToUserThemes and
    /// RemoveThemeFromUserThemes move entries between them.
    /// </summary>
    [SerializeField] private LessonThemesView inLessonThemesView;
    [SerializeField] private LessonThemesView allThemesView;

    /// <summary>
    /// History of recently opened lessons. Opening, clearing, saving and deleting a lesson all
    /// update it.
    /// </summary>
    [SerializeField] private LessonHistory lessonsHistory;

    /// <summary>
    /// Parse replaces it with a fresh container on every call, so any reference taken earlier goes
    /// stale after a reload. Its Lessons dictionary is keyed by the lesson's long id.
    /// </summary>
    public CardsAppLessonsContainer LessonsContainer { get; private set; }

    private string _path;
    private MongoDbData _persistentData;
    private string _url;
    private string _externalPath;
    /// <summary>
    /// Null when no lesson is open. After NullifyCurrentLesson the wrapper stays but its content is
    /// null, so CurrentLesson reads null while this field does not.
    /// </summary>
    private LessonResponseData currentLessonResponseData;

    public LessonResponseData CurrentLessonResponseData => currentLessonResponseData;

    /// <summary>
    /// The setter writes through currentLessonResponseData, so it needs an open wrapper and cannot
    /// be used to open a lesson.
    /// </summary>
    public CardsAppLessonData CurrentLesson
    {
        get => currentLessonResponseData?.content;
        private set => currentLessonResponseData.content = value;
    }

    /// <summary>
    /// Returns -1, not 0, when there is no lesson or no element list. Callers that test for "&lt;=
    /// 0" treat both cases alike.
    /// </summary>
    public int ObjectsInLessonCount => CurrentLesson?.ObjectsInLesson?.Count ?? -1;

    public LessonHistory LessonHistoryManager => lessonsHistory;

    //where all lesson is not empty
    public List<CardsAppLessonData> LessonsHistory => lessonsHistory.Lessons.Where(lesson => lesson.HaveAnyElement).ToList();

    public bool CheckUnSavedLessonInHistory => lessonsHistory.CheckUnSavedLessonInHistory;

    public int FirstUnSaveLesson => lessonsHistory.UnSaveElementIndex;

    public bool CurrentLessonViewShowed => currentLessonView.ViewShowed;

    /// <summary>
    /// True only while a lesson's content exists. The SetInteractable methods use it to lock
    /// element buttons when no lesson is open.
    /// </summary>
    public bool AccessibilityLessonsCreationGui => CurrentLesson != null;

    /// <summary>
    /// With no current lesson the lifted comparison is false, so adding is not blocked by this
    /// check.
    /// </summary>
    public bool ExceededMaxLessonElements => CurrentLesson?.ObjectsInLesson?.Count >= ContentController.Instance.GetLessonElementsCountMax;

    #region SAVE_LESSON_REQUEST_URLS

    /// <summary>
    /// Paths relative to the server base. The PUT, single-lesson GET, delete and both fork routes
    /// end in a slash because the lesson id is appended; for example lesson 42 is put to
    /// "/game/lesson/42".
    /// </summary>
    private const string SAVE_LESSON_URL = "/game/lesson";
    private const string PUT_LESSON_URL = "/game/lesson/";
    protected const string GET_LESSON_URL = "/game/lessons/";
    private const string GET_MEDIA_LESSON_URL = "/game/lessons/content/";
    private const string DEL_LESSON_URL = "/game/lessons/del/";

    private const string GET_ALL_LESSONS_FOR_SCHOOL = "/game/lessons/school/my";
    private const string FORK_LESSON_URL = "/game/lessons/fork/";

    private const string FORK_LESSON_POST_URL = "/game/lesson/fork/";

    private const string SEARCH_LESSONS_URL = "/game/lessons/search";

    private const string GET_ALL_LESSONS_FOR_AUTHOR = "/game/lessons/author/my";

    private const string GET_CUSTOM_VOICES = "/game/res/custom/audio/my";

    private const string GET_ALL_LESSONS_IN_WORLD = "/game/lessons/new";

    private const string PUBLISH_LESSON = "/game/lessons/publish";

    #endregion

    /// <summary>
    /// Both file names come after Application.persistentDataPath; Awake builds the path with the
    /// forward-slash form.
    /// </summary>
    public const string MainLessonsPathWin = "\\cardsAppLessons.json";
    public const string MainLessonsPathLin = "/cardsAppLessons.json";

    /// <summary>
    /// Separator used when NextLessonsMongoToString joins several lesson ids.
    /// </summary>
    public const string NEXT_LESSONS_DELIMiTER = ", ";

    /// <summary>
    /// Sentinel index shared by positionNextAddedElement and draggableElement. The reset helpers
    /// set both back to it.
    /// </summary>
    public const int RESET_PICKED_ELEMENT_INDEX = -1;

    /// <summary>
    /// The file path for Load, taken from _externalPath, which Awake sets before Start calls Load.
    /// </summary>
    public override string Path => _externalPath;
    public override string Json => _json;
    public override string Url => _url;
    public override MongoDbData PersistentData => _persistentData;
    public override TextAsset TextAsset => _textAsset;
    /// <summary>
    /// Index that AddElementToLesson passes to the lesson for the next added element. It holds the
    /// reset value after any lesson switch, after clearing, and after the lesson view opens.
    /// </summary>
    private int positionNextAddedElement = RESET_PICKED_ELEMENT_INDEX;

    /// <summary>
    /// Index of the element being dragged in the lesson view. SetDraggableElementIndex sets it, and
    /// ResetDraggableElementIndex and HideCurrentLessonView clear it. The move methods read it as
    /// the source index.
    /// </summary>
    private int draggableElement = RESET_PICKED_ELEMENT_INDEX;

    /// <summary>
    /// Serializes the whole container, with every stored lesson, into _json, which the Json
    /// override returns.
    /// </summary>
    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(LessonsContainer);
    }

    /// <summary>
    /// A missing file is created empty and parsed as an empty string. Either way the container
    /// exists once Load returns.
    /// </summary>
    public override void Load()
    {
        if (File.Exists(Path))
        {
            base.Load();
        }
        else
        {
            // Writes a zero-length file so the next start finds it and goes down the base.Load
            // branch.
            File.WriteAllBytes(Path, new byte[0]);
            Parse("");
        }
    }

    /// <summary>
    /// Creating the container comes before the empty check so that empty input still leaves an
    /// empty, usable container and not null.
    /// </summary>
    public override void Parse(string json)
    {
        LessonsContainer = CardsAppLessonsContainer.GetNewLessonContainer();
        if (string.IsNullOrEmpty(json))
            return;
        base.Parse(json);
        // ParseByJObject reads the Json property, backed by _json, not the json argument. It
        // depends on the base call above having run first.
        ParseByJObject();
    }

    /// <summary>
    /// Expects a root object with a "lessons" array. Each entry becomes a CardsAppLessonData and is
    /// stored under that lesson's own Id, so a duplicate id replaces the earlier entry through
    /// AddOrUpdateLesson. A null root adds nothing.
    /// </summary>
    private void ParseByJObject()
    {
        var root = (JObject)JsonConvert.DeserializeObject(Json);
        if (root != null)
        {
            var lessons = root.Value<JArray>("lessons");
            foreach (var lessonToken in lessons)
            {
                var newLesson = new CardsAppLessonData((JObject)lessonToken);
                LessonsContainer.AddOrUpdateLesson(LessonResponseData.FromHddData(newLesson.Id, newLesson));
            }
        }
    }

    /// <summary>
    /// Run once by the save success path; SetAfterSaveAction wraps it so that it clears itself
    /// after running.
    /// </summary>
    private Action ActionAfterSave;

    /// <summary>
    /// GetLesson compares the server's error details against this exact string. On a match it shows
    /// the second constant, a localization key, in place of the generic error.
    /// </summary>
    private const string LOAD_ALIEN_PRIVATE_LES_ERROR = "net.allarex.util.exceptions.statuses.ForbiddenException";
    private const string LOAD_ALIEN_PRIVATE_LES_MESSAGE = "common_label_1004";

    /// <summary>
    /// Set by the first Awake. Later instances destroy their own GameObject.
    /// </summary>
    public static CardsAppLessonsController Instance { get; private set; }

    private const int MIN_LESSON_COUNT_FOR_GET_FORK = 2;

    /// <summary>
    /// Distinct element indices the user has viewed in a lesson they neither created nor own.
    /// GetForkCurrentLesson compares its count to the lesson size, and it is cleared when a lesson
    /// is closed or forked.
    /// </summary>
    private readonly List<int> viewedAlienLessonObjects = new List<int>();

    /// <summary>
    /// The first instance becomes Instance. Any later copy destroys its GameObject, but the path
    /// below is still assigned on that copy within this call.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // The forward slash works as the separator on every platform.
        _externalPath = Application.persistentDataPath + MainLessonsPathLin;
    }

    /// <summary>
    /// Runs after every Awake, so Path is already set when Load reads it.
    /// </summary>
    private void Start()
    {
        Load();
    }

    /// <summary>
    /// Null or empty input gives an empty string, a single lesson gives its bare _id, and several
    /// are joined with ", "; for example ids "a" and "b" give "a, b".
    /// </summary>
    public string NextLessonsMongoToString(IEnumerable<MongoDbData> lessons)
    {
        if (lessons == null)
            return "";
        if (!lessons.Any())
            return "";
        if (lessons.Count() == 1)
            return lessons.Select(lesson => lesson._id).First();
        return string.Join(NEXT_LESSONS_DELIMiTER, lessons.Select(lesson => lesson._id));
    }

    /// <summary>
    /// Reads CurrentLesson without a null check, so a lesson must be open.
    /// </summary>
    public bool LessonPrivate => CurrentLesson.ContainsPersonalElements;

    /// <summary>
    /// Next free local id: the largest key plus one, or 0 for an empty container. For example keys
    /// {3, 7} give 8.
    /// </summary>
    private long GetCustomLessonId => LessonsContainer.Lessons.Count < 1 ? 0 : LessonsContainer.Lessons.Keys.Max() + 1;

    #region LessonsObjectCount

    /// <summary>
    /// Counts elements of the given type across every stored lesson, plus the open lesson when it
    /// has a negative id. For example stored lessons with 3 and 2 matching elements and an unsaved
    /// open lesson with 1 give 6; if the open lesson had id 7 the result is 5. An empty container
    /// returns only the open lesson's count.
    /// </summary>
    public int GetCountObjectsInMyLesson(string objectType)
    {
        if (LessonsContainer.Lessons.Count < 1)
            return GetCountObjectsCurrentLesson(objectType);
        var countAllLesson = LessonsContainer.Lessons.Values
            .SelectMany(lesson => lesson.content.ObjectsInLesson.Where(obj => obj.type == objectType)).Count();
        // With no response data the lifted comparison is false, and the open-lesson count below
        // adds 0.
        if (CurrentLessonResponseData?.id >= 0)
            return countAllLesson;
        return countAllLesson + GetCountObjectsCurrentLesson(objectType);
    }

    /// <summary>
    /// Returns 0 when no lesson is open or its list is null, unlike ObjectsInLessonCount, which
    /// returns -1.
    /// </summary>
    public int GetCountObjectsCurrentLesson(string objectType)
    {
        var curLesson = CurrentLesson;
        return curLesson?.ObjectsInLesson?.Count(obj => obj.type == objectType) ?? 0;
    }

    #endregion

    /// <summary>
    /// Re-keys a stored lesson. Equal ids only log and return, so the save buttons are not
    /// refreshed in that case.
    /// </summary>
    public void ChangeLessonId(long oldLessonId, long newLessonId)
    {
        if (oldLessonId == newLessonId)
        {
            Debug.Log("old id equals new id: " + oldLessonId);
            return;
        }

        LessonsContainer.ChangeLessonId(oldLessonId, newLessonId);

        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Clears only the content, through the CurrentLesson setter; the response wrapper and its id
    /// and personal flag stay.
    /// </summary>
    public void NullifyCurrentLesson()
    {
        CurrentLesson = null;
    }

    /// <summary>
    /// This setter, and most that follow, change the open lesson and then refresh the save buttons
    /// so they reflect the unsaved change. Each one needs a lesson to be open.
    /// </summary>
    public void SetLabelCurrentLesson(string label)
    {
        CurrentLesson.SetLabel(label);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Unlike its neighbours it does not refresh the save buttons afterwards.
    /// </summary>
    public void SetDescriptionCurrentLesson(string description)
    {
        CurrentLesson.SetDescription(description);
    }

    public void SetLogoCurrentLesson(string logo)
    {
        CurrentLesson.SetLogo(logo);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    public void SetThemesCurrentLesson(IEnumerable<string> themes)
    {
        CurrentLesson.SetThemes(themes);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Returns the lesson's own result. The buttons are refreshed only when the tag was actually
    /// added, so a rejected tag leaves the UI untouched.
    /// </summary>
    public bool AddTag(string tag)
    {
        if (!CurrentLesson.AddTag(tag))
        {
            return false;
        }

        CardsAppSchoolController.Instance.UpdateSaveButtons();
        return true;
    }

    /// <summary>
    /// Same pattern as AddTag: false from the lesson skips the button refresh.
    /// </summary>
    public bool RemoveTag(string tag)
    {
        if (!CurrentLesson.RemoveTag(tag))
        {
            return false;
        }

        CardsAppSchoolController.Instance.UpdateSaveButtons();
        return true;
    }

    public void SetTagsCurrentLesson(IEnumerable<string> tags)
    {
        CurrentLesson.SetTags(tags);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    public void SetPlayerType(string type)
    {
        CurrentLesson.AddOrChangePlayerType(type);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Public form of SetLessonPersonal that also refreshes the save buttons.
    /// </summary>
    public void UpdateLessonPersonal()
    {
        SetLessonPersonal();
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, the lesson is personal when the private toggle is
    /// on, or when it is new (negative id) and contains personal elements. For example a saved
    /// lesson with personal elements and the toggle off becomes non-personal.
    /// </summary>
    private void SetLessonPersonal()
    {
        currentLessonResponseData.SetPersonal(CardsAppSchoolController.Instance.PrivateToggleIsOn || CurrentLessonNew && currentLessonResponseData.content.ContainsPersonalElements);
    }

    /// <summary>
    /// Merges server lessons into the container, rebuilding the custom tag view when needed. Unlike
    /// AddOrUpdateLesson it neither builds a new wrapper nor writes the file.
    /// </summary>
    public void AddLessons(List<LessonResponseData> lessons)
    {
        foreach (var lesson in lessons)
        {
            UpdateCustomTagsList(lesson.content, lesson.id);

            LessonsContainer.AddOrUpdateLesson(lesson);
        }
    }

    /// <summary>
    /// Empties the in-memory container only; the file changes at the next SaveObject.
    /// </summary>
    public void ClearLessonContainer()
    {
        LessonsContainer.ClearLessons();
    }

    /// <summary>
    /// True for a saved lesson that is in the user's container. Save routes such a lesson through
    /// PUT.
    /// </summary>
    public bool PersonalLesson => CurrentLesson.Id >= 0 && LessonsContainer.ContainsLesson(CurrentLesson.Id);

    /// <summary>
    /// A negative id marks a lesson the server has not stored yet. Save routes such a lesson
    /// through POST.
    /// </summary>
    public bool CurrentLessonNew => CurrentLesson.Id < 0;


    /// <summary>
    /// Opens a lesson picked in search: hides the search views, settles the fork count of the
    /// lesson being left, opens and shows the new one, drops any pending after-save action and logs
    /// a load event.
    /// </summary>
    public void CreateAndLaunchLessonFromSearch(LessonResponseData lesson)
    {
        SearchLessonsController.Instance.HideAllLessonView();
        // Must run before CreateCurrentLesson, while CurrentLesson and the viewed indices still
        // belong to the lesson being left.
        GetForkCurrentLesson();
        CreateCurrentLesson(lesson);
        ShowCurrentLessonView();
        SetAfterSaveAction(null);
        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonLoaded, lesson.id.ToString());
    }

    /// <summary>
    /// Opens a lesson, or a blank new one when given null, then records it in history, resets the
    /// record buttons and rebuilds the preview.
    /// </summary>
    public void CreateCurrentLesson(LessonResponseData lesson)
    {
        // Keeps the insertion position only when the same lesson id is opened again; any other
        // switch, or a null on either side, resets it.
        if (currentLessonResponseData == null || lesson == null || lesson.id != currentLessonResponseData.content.Id)
            SetPositionNextElement(RESET_PICKED_ELEMENT_INDEX);
        // A given lesson is wrapped in a new LessonResponseData before it becomes current; null
        // creates a fresh lesson.
        currentLessonResponseData = lesson == null ? LessonResponseData.CreateNewLesson() : new LessonResponseData(lesson);
        lessonsHistory.UpdateLessonsToHistory(CurrentLesson);
        CardsAppSchoolController.Instance.SetRecordButtonsSprite(false);
        BuildPreviewLesson();
    }

    /// <summary>
    /// Closes the open lesson. The order matters: the fork check and the history update read the
    /// lesson before the field is nulled, and the button refreshes after it see no lesson.
    /// </summary>
    public void ClearCurrentLesson()
    {
        GetForkCurrentLesson();
        SetPositionNextElement(RESET_PICKED_ELEMENT_INDEX);
        CardsAppSchoolController.Instance.SetRecordButtonsSprite(true);
        // Passes the lesson that is about to be dropped, so its last state is what the history
        // keeps.
        lessonsHistory.UpdateRecentLessonInHistory(CurrentLesson);
        CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
        currentLessonResponseData = null;
        CardsAppSchoolController.Instance.WhenHasElementsButtonsShow();
        ClearViewedAlienLessonObjects();
    }

    /// <summary>
    /// Stores a lesson from a save or fork reply and writes the container to disk. A null argument
    /// only logs.
    /// </summary>
    public void AddOrUpdateLesson(LessonResponseData lesson)
    {
        if (lesson == null)
        {
            Debug.Log("currentLesson = null");
            return;
        }

        // Runs before the container is updated because it compares the new tags with the stored
        // version of the same id.
        UpdateCustomTagsList(lesson.content, lesson.id);

        LessonsContainer.AddOrUpdateLesson(new LessonResponseData(lesson));

        SaveObject();
    }

    /// <summary>
    /// Rebuilds the custom tag view when the lesson is new to the container, its tag count changed,
    /// or some stored tag differs, ignoring case, from some new tag. For example stored {"a"} and
    /// new {"A"} give false, so there is no rebuild.
    /// </summary>
    private void UpdateCustomTagsList(CardsAppLessonData newLesson, long newLessonId)
    {
        if (!LessonsContainer.ContainsLesson(newLessonId) ||
            LessonsContainer.Lessons[newLessonId].content.Tags.Count != newLesson.Tags.Count ||
            LessonsContainer.Lessons[newLessonId].content.Tags.Any(
                tag => newLesson.Tags.Any(_tag => !string.Equals(_tag, tag, StringComparison.OrdinalIgnoreCase))
            )
        ) CardsAppSchoolTagsEditor.Instance.BuildAllCustomTagsView();
    }

    /// <summary>
    /// Local delete: removes the lesson from the container and history, closes it if it is the open
    /// one, then writes the file. The server is not contacted here.
    /// </summary>
    public void DeleteLesson(LessonResponseData data)
    {
        LessonsContainer.DeleteLesson(data.id);
        lessonsHistory.DeleteFromHistory(data.content);

        if (CurrentLessonResponseData?.id == data.id)
        {
            ClearCurrentLesson();
        }

        SaveObject();
    }

    /// <summary>
    /// Posts the open lesson as a new one.
    /// </summary>
    public void UploadCurrentLesson(Action successCallback)
    {
        UploadNewLesson(CurrentLessonResponseData, successCallback);
    }

    /// <summary>
    /// Saves the open lesson as a fork of the lesson it came from.
    /// </summary>
    public void ForkCurrentLesson(Action successCallback = null)
    {
        PostForkLesson(successCallback);
    }

    /// <summary>
    /// Tells whether the open lesson has changes that would be lost, calling warningCallback when
    /// it does. Moderators always get false. An empty lesson is never unsaved, and an unsaved new
    /// lesson always is.
    /// </summary>
    public bool CheckUnSaveLesson(Action warningCallback = null)
    {
        if (!OfflineLicenseController.IsUserModerator)
        {
            // ObjectsInLessonCount is -1 without an element list, so this also covers a lesson
            // with no list.
            if (CurrentLesson == null || ObjectsInLessonCount <= 0)
                return false;
            // A negative id means the server has never stored the lesson, so there is nothing to
            // compare against.
            if (CurrentLesson.Id < 0)
            {
                if (warningCallback != null)
                {
                    CardsAppSchoolController.Instance.SetTextForUnSavingWindows(null);
                    warningCallback.Invoke();
                }
                return true;
            }

            // Without a warning callback only the user's own container is searched, so an unknown
            // lesson counts as unsaved below.
            var currentLessonResponse = LessonsContainer.LessonById(CurrentLesson.Id);
            if (warningCallback != null)
            {
                currentLessonResponse ??= SearchLessonById.Instance.AlienLessonsContainer.LessonById(CurrentLesson.Id) ?? SearchLessonById.Instance.AlienLesson; //if null when we want to ask save this alien lesson to myLessons
                CardsAppSchoolController.Instance.SetTextForUnSavingWindows(currentLessonResponse);
            }

            // Unsaved when no stored copy was found, when the personal flag differs, or when the
            // content differs under the lesson's Equals.
            if (currentLessonResponse == null
                || currentLessonResponse.personal != currentLessonResponseData.personal
                || !currentLessonResponse.content.Equals(CurrentLesson))
            {
                warningCallback?.Invoke();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// POSTs a new lesson. On success the server's id is written into the lesson before it is
    /// stored, so the container and the file key it under the server id.
    /// </summary>
    private void UploadNewLesson(LessonResponseData lesson, Action successCallback)
    {
        // The progress indicator is turned on before the internet check, and on again inside it.
        // The check turns it off, and so does every server reply.
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lesson not uploaded. Not internet connection. Lesson id: " + lesson.id);

                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                // Fills the lesson's product set before serialization, so the request body carries
                // it.
                lesson.content.SetProducts();

                Statistics.statistics.SendInThreadPoolWithCustomParsing<SaveLessonResponse>(
                    new Statistics.ApiCall<SaveLessonResponse>(
                        SAVE_LESSON_URL,
                        Statistics.HttpMethod.POST,
                        JsonConvert.SerializeObject(
                            new SaveLessonRequest(
                                lesson.content,
                                lesson.personal
                            )
                        ),
                        (responseObj) =>
                        {
                            LoadingProgress.isOn = false;
                            // Must come before AddOrUpdateLesson, which stores the lesson under
                            // lesson.id.
                            lesson.SetId(responseObj.data.id);

                            CardsAppSchoolController.Instance.ShowSuccessSaveWindow(true, responseObj.data.id.ToString(CultureInfo.InvariantCulture));

                            // Stores the lesson and writes the file before successCallback runs,
                            // so the callback already sees the saved state.
                            AddOrUpdateLesson(lesson);
                            successCallback?.Invoke();
                            CardsAppSchoolController.Instance.UpdateSaveButtons();

                            lessonsHistory.UpdateRecentLessonInHistory(lesson.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonSaved, lesson.id.ToString());
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            // Only a server refusal (ResponseCorrect) carries details to show. Any other
                            // failure status is reported as an unreachable server.
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                                return;
                            }
                            lessonsHistory.UpdateRecentLessonInHistory(lesson.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            Debug.LogError("Not uploaded lesson: " + lesson.id +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                        }
                    ),
                    ParseLessonResponseObj
                );
            });
    }

    /// <summary>
    /// PUTs an existing lesson to its id route, for example id 42 goes to "/game/lesson/42". On
    /// success the lesson is stored locally and written to disk, the history and buttons are
    /// updated, and a saved event is logged.
    /// </summary>
    private void PutLesson(LessonResponseData updateLesson, Action successCallback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lesson not uploaded. Not internet connection. Lesson id: " + updateLesson.id);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                updateLesson.content.SetProducts();

                // Uses the default response parsing, unlike the POST, which parses a full lesson
                // reply.
                Statistics.statistics.SendInThreadPool<BaseResponse>(
                    new Statistics.ApiCall<BaseResponse>(
                        PUT_LESSON_URL + updateLesson.id,
                        Statistics.HttpMethod.PUT,
                        JsonConvert.SerializeObject(
                            new SaveLessonRequest(
                                updateLesson.content,
                                updateLesson.personal
                            )
                        ),
                        (res) =>
                        {
                            LoadingProgress.isOn = false;
                            Debug.Log("Put lesson success, id: " + updateLesson.id);

                            CardsAppSchoolController.Instance.ShowSuccessSaveWindow(true, updateLesson.id.ToString(CultureInfo.InvariantCulture));

                            AddOrUpdateLesson(updateLesson);
                            lessonsHistory.UpdateRecentLessonInHistory(updateLesson.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            successCallback?.Invoke();
                            CardsAppSchoolController.Instance.UpdateSaveButtons();
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonSaved, updateLesson.id.ToString());
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            // Failures other than a server refusal end here: ResponseParser has shown
                            // their message already.
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                return;
                            }
                            lessonsHistory.UpdateRecentLessonInHistory(updateLesson.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            Debug.LogError("Not put lesson: " + updateLesson.id +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(res.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(res.details));
                        }
                    )
                );
            });
    }

    /// <summary>
    /// Asks the server to delete a lesson through a GET on the delete route with the id appended.
    /// Local state is not touched here; that is left to successDeleteCallback.
    /// </summary>
    public void DeleteLesson(LessonResponseData lesson, Action successDeleteCallback, Action notSuccessDeleteCallback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lesson not delete. Not internet connection. Lesson id: " + lesson.id);
                    LoadingProgress.instance
                        .RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPool<BaseResponse>(
                    new Statistics.ApiCall<BaseResponse>(
                        DEL_LESSON_URL + lesson.id,
                        Statistics.HttpMethod.GET,
                        (res) =>
                        {
                            LoadingProgress.isOn = false;
                            Debug.Log("Delete lesson success, id: " + lesson.id);

                            // The confirmation is two localized parts with the lesson label in
                            // guillemets between them, or the two parts alone when the label is
                            // empty.
                            var message =
                                LanguageControl.languagecontrol.GetbyIndex("interface_label_523") +
                                (!string.IsNullOrEmpty(lesson.content.Label) ? $" «{lesson.content.Label}» " : "") +
                                LanguageControl.languagecontrol.GetbyIndex("interface_label_524");
                            CardsAppSchoolController.Instance.ShowMainWarningWindow(true, message);

                            successDeleteCallback?.Invoke();
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            // Runs on every failure status. The red message appears only when the
                            // server itself refused the request.
                            notSuccessDeleteCallback?.Invoke();
                            Debug.LogError("Not delete lesson: " + lesson.id +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(res.details)));
                            if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(res.details));
                        }
                    )
                );
            });
    }

    /// <summary>
    /// Exact, case-sensitive match against the server's details string. Null or any other text
    /// gives false.
    /// </summary>
    public static bool TryLoadAlienPrivateLesson(string serverDetails)
    {
        return LOAD_ALIEN_PRIVATE_LES_ERROR == serverDetails;
    }

    /// <summary>
    /// Static fetch of one lesson by id. The parsed data goes to callback. Any server failure runs
    /// notFoundLesson after its message, while no internet runs noInternetCallback and not
    /// notFoundLesson.
    /// </summary>
    public static void GetLesson(long lessonId, Action<LessonResponseData> callback, Action noInternetCallback = null, Action notFoundLesson = null)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    noInternetCallback?.Invoke();
                    Debug.LogError("Lesson not loaded. Not internet connection. Lesson id: " + lessonId);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;
                var request = GET_LESSON_URL + lessonId;
                Statistics.statistics.SendInThreadPoolWithCustomParsing<SaveLessonResponse>(
                    new Statistics.ApiCall<SaveLessonResponse>(
                        request,
                        Statistics.HttpMethod.GET,
                        (responseObj) =>
                        {
                            LoadingProgress.isOn = false;
                            callback?.Invoke(responseObj.data);
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            // The private-lesson refusal is shown whatever the status. Other
                            // errors show a red message only for a server refusal.
                            if (TryLoadAlienPrivateLesson(responseObj.details))
                            {
                                Debug.LogError($"Try load private alien lesson: {lessonId} details: {LanguageControl.languagecontrol.GetbyIndex(LOAD_ALIEN_PRIVATE_LES_MESSAGE)}" );
                                LoadingProgress.instance.RedProgramMessageShow(LOAD_ALIEN_PRIVATE_LES_MESSAGE);
                            }
                            else
                            {
                                Debug.LogError("Not loaded lesson: " + lessonId +
                                               " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                                if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                                    LoadingProgress.instance
                                        .RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                            }

                            notFoundLesson?.Invoke();
                        }
                    ),
                    ParseLessonResponseObj
                );
            });
    }

    /// <summary>
    /// Like GetLesson, but asks for the lesson with media for the interface language.
    /// </summary>
    public static void GetLessonWithMedia(long lessonId, Action<MediaLessonResponseData> callback, Action noInternetCallback, Action notFoundLesson)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    noInternetCallback?.Invoke();
                    Debug.LogError("Lesson not loaded. Not internet connection. Lesson id: " + lessonId);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;
                // The route ends with the id and the lowercased name of the language value; for
                // example id 5 gives "/game/lessons/content/5/" followed by that name.
                string request = $"{GET_MEDIA_LESSON_URL}{lessonId}/{LanguageControl.languagecontrol.Language.ToString().ToLower()}";
                Statistics.statistics.SendInThreadPoolWithCustomParsing<SaveMediaLessonResponse>(
                    new Statistics.ApiCall<SaveMediaLessonResponse>(
                        request,
                        Statistics.HttpMethod.GET,
                        (responseObj) =>
                        {
                            // This success path does not turn the progress indicator off.
                            callback?.Invoke(responseObj.data);
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            Debug.LogError("Not loaded lesson: " + lessonId +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                            if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                                LoadingProgress.instance
                                    .RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                            notFoundLesson?.Invoke();
                        }
                    ),
                    ParseMediaLessonResponseObj
                );
            });
    }

    /// <summary>
    /// Loads the lessons of the user's school. With no internet or on any server failure it falls
    /// back to showing the personal lessons stored on disk.
    /// </summary>
    public void GetAllLessonForCurrentSchool(Action<List<LessonResponseData>> callback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lessons for current school not loaded. Not internet connection.");
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    SearchLessonsController.Instance.ViewPersonalLessonsFromHdd();
                    return;
                }

                LoadingProgress.isOn = true;

                // The reply body is parsed as a bare JSON array and wrapped as a successful
                // response.
                Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<LessonResponseData>>>(
                    new Statistics.ApiCall<BaseResponse<List<LessonResponseData>>>(
                        GET_ALL_LESSONS_FOR_SCHOOL,
                        Statistics.HttpMethod.GET,
                        response =>
                        {
                            LoadingProgress.isOn = false;
                            callback?.Invoke(response.data);
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            LoadingProgress.instance.ShowServerUnreachable();
                            SearchLessonsController.Instance.ViewPersonalLessonsFromHdd();
                        }
                    ),
                    resp => BaseResponse<List<LessonResponseData>>.WrapOk(ParseLessonsResponseList(resp))
                );
            });
    }

    /// <summary>
    /// Same flow as the school request, on the author route, with the same fallback to lessons on
    /// disk.
    /// </summary>
    public void GetAllLessonForCurrentAuthor(Action<List<LessonResponseData>> callback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lessons for current author not loaded. Not internet connection.");
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    SearchLessonsController.Instance.ViewPersonalLessonsFromHdd();
                    return;
                }

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<LessonResponseData>>>(
                    new Statistics.ApiCall<BaseResponse<List<LessonResponseData>>>(
                        GET_ALL_LESSONS_FOR_AUTHOR,
                        Statistics.HttpMethod.GET,
                        response =>
                        {
                            LoadingProgress.isOn = false;
                            callback?.Invoke(response.data);
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            LoadingProgress.instance.ShowServerUnreachable();
                            SearchLessonsController.Instance.ViewPersonalLessonsFromHdd();
                        }
                    ),
                    resp => BaseResponse<List<LessonResponseData>>.WrapOk(ParseLessonsResponseList(resp))
                );
            });
    }

    /// <summary>
    /// The fork route is requested only so the server records the view. The response is not used;
    /// no internet or an unreachable server is shown as in the other requests.
    /// </summary>
    private void GetForkLesson(CardsAppLessonData lesson)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Not fork lesson. Not internet connection. Lesson id: " + lesson.Id);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPoolWithCustomParsing<SaveLessonResponse>(
                    new Statistics.ApiCall<SaveLessonResponse>(
                        FORK_LESSON_URL + lesson.Id,
                        Statistics.HttpMethod.GET,
                        (responseObj) =>
                        {
                            Debug.Log("Success fork-load alien lesson: " + lesson.Id);
                            LoadingProgress.isOn = false;
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            // Unlike most failure paths, a server refusal here is only logged and
                            // shows the user nothing.
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                                return;
                            }

                            Debug.LogError("fork lesson error: " + lesson.Id +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        }
                    ),
                    ParseLessonResponseObj
                );
            });
    }

    /// <summary>
    /// Posts the open lesson to the fork route with its current id appended. The reply becomes the
    /// new open lesson and is stored in the user's container.
    /// </summary>
    private void PostForkLesson(Action successCallback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Not fork lesson. Not internet connection. Lesson id: " + CurrentLessonResponseData.id);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                // Products are filled before the lesson is serialized into the request.
                CurrentLessonResponseData.content.SetProducts();

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPoolWithCustomParsing<SaveLessonResponse>(
                    new Statistics.ApiCall<SaveLessonResponse>(
                        FORK_LESSON_POST_URL + CurrentLessonResponseData.id,
                        Statistics.HttpMethod.POST,
                        JsonConvert.SerializeObject(
                            new SaveLessonRequest(
                                CurrentLessonResponseData.content,
                                CurrentLessonResponseData.personal
                            )
                        ),
                        (responseObj) =>
                        {
                            LoadingProgress.isOn = false;

                            // The viewed indices belonged to the source lesson, which is being
                            // replaced.
                            ClearViewedAlienLessonObjects();

                            // Both calls pass the reply's resources first and the local lesson's
                            // second. They must run before the field is replaced, while
                            // CurrentLessonResponseData still holds the local lesson.
                            PictureRepository.Instance.ReSaveLessonPicToCustomPic(responseObj.data.content.AllCustomImagesInLesson(), CurrentLessonResponseData.content.AllCustomImagesInLesson());
                            SoundResourceLoader.Instance.ReSaveLessonSoundToCustomSound(responseObj.data.content.CustomSoundsInLesson.ToList(), CurrentLessonResponseData.content.CustomSoundsInLesson.ToList());
                            // From here CurrentLessonResponseData is the server's fork, so the
                            // store, history and event calls below use the new id.
                            currentLessonResponseData = new LessonResponseData(responseObj.data);
                            AddOrUpdateLesson(CurrentLessonResponseData);

                            lessonsHistory.UpdateRecentLessonInHistory(CurrentLessonResponseData.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            // An empty origin in the reply shows the save window; a non-empty
                            // origin shows the copy window. Both windows get the new id.
                            if (string.IsNullOrEmpty(responseObj.data.origin))
                            {
                                CardsAppSchoolController.Instance.ShowSuccessSaveWindow(true, responseObj.data.id.ToString(CultureInfo.InvariantCulture));
                            }
                            else
                            {
                                CardsAppSchoolController.Instance.ShowSuccessCopyWindow(true, responseObj.data.id.ToString(CultureInfo.InvariantCulture));
                            }

                            successCallback?.Invoke();
                            CardsAppSchoolController.Instance.UpdateSaveButtons();
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonSaved, CurrentLessonResponseData.id.ToString());
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                                return;
                            }

                            lessonsHistory.UpdateRecentLessonInHistory(CurrentLessonResponseData.content);
                            CardsAppSchoolController.Instance.UnSavedLessonButtonShow();
                            Debug.LogError("fork lesson error: " + CurrentLessonResponseData.id + " details: " +
                                           LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                        }
                    ),
                    ParseLessonResponseObj
                );
            });
    }

    /// <summary>
    /// Static lesson search: the request goes out as JsonUtility JSON in a PUT. Any failure status
    /// shows the server as unreachable, and with no internet the callback is never called.
    /// </summary>
    public static void SearchLesson(SearchLessonsRequest request, Action<List<LessonResponseData>> callback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Not internet connection. Search not completed");
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<LessonResponseData>>>(
                    new Statistics.ApiCall<BaseResponse<List<LessonResponseData>>>(
                        SEARCH_LESSONS_URL,
                        Statistics.HttpMethod.PUT,
                        JsonUtility.ToJson(request),
                        (response) =>
                        {
                            LoadingProgress.isOn = false;
                            callback?.Invoke(response.data);
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            LoadingProgress.instance.ShowServerUnreachable();
                        }
                    ),
                    resp => BaseResponse<List<LessonResponseData>>.WrapOk(ParseLessonsResponseList(resp))
                );
            });
    }

    /// <summary>
    /// Downloads the custom voice clips the lesson needs that are not on disk yet, then calls
    /// successCallback. The request carries the interface language and the missing keys.
    /// </summary>
    public static void GetCustomSpeeches(long lessonId, CardsAppLessonData lesson, Action successCallback)
    {
        var speechedForLoad =  lesson.GetCustomSoundNotFoundOnHDD();
        // With nothing missing the callback runs at once, synchronously, with no request and no
        // progress indicator.
        if (speechedForLoad.Count < 1)
        {
            successCallback();
            return;
        }
        
        LoadingProgress.isOn = true;
        
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Custom speeches not uploaded. Not internet connection. Lesson id: " + lessonId);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }

            LoadingProgress.isOn = true;

            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<OriginalPair>>>(
                new Statistics.ApiCall<BaseResponse<List<OriginalPair>>>(
                    GET_CUSTOM_VOICES,
                    Statistics.HttpMethod.PUT,
                    JsonUtility.ToJson(new GetCustomVoicesRequest(LanguageControl.languagecontrol.Language.ToString().ToLower(), speechedForLoad)),
                    response =>
                    {
                        Debug.Log($"Custom speeches load response: {response}");

                        var customVoices = response.data;
                        try
                        {
                            // An empty list, or any entry with both Value and Original empty,
                            // stops before any download starts.
                            if (customVoices.Count < 1 || customVoices.Any(obj => string.IsNullOrEmpty(obj.Value) && string.IsNullOrEmpty(obj.Original)))
                            {
                                Debug.Log("Not loading voices. Response empty or has empty values");
                                
                                LoadingProgress.instance.RedProgramMessageShow("interface_label_508");
                                LoadingProgress.isOn = false;
                                return;
                            }

                            foreach (var customSound in customVoices)
                            {
                                // Starts one download per entry; the downloads run side by side,
                                // each with its own completion and failure callbacks.
                                string speechLink = customSound.GetSpeechLink();
                                SoundResourceLoader.Instance.DownloadCustomClip(speechLink,
                                    customSound.Key, LanguageControl.languagecontrol.Language, () =>
                                    {
                                        // After each finished download the disk is checked again,
                                        // so successCallback runs once no needed clip is missing,
                                        // normally after the last download.
                                        if (lesson.GetCustomSoundNotFoundOnHDD().Count < 1)
                                        {
                                            LoadingProgress.isOn = false;
                                            successCallback();
                                        }
                                    },
                                    () =>
                                    {
                                        LoadingProgress.instance.RedProgramMessageShow("interface_label_508");
                                        LoadingProgress.isOn = false;
                                    });
                            }
                        }
                        catch (Exception e)
                        {
                            // A throw while checking the reply or starting downloads is logged and
                            // shown as the same load failure message.
                            Debug.LogError("Not loading voice. Error: " + e);
                            
                            LoadingProgress.instance.RedProgramMessageShow("interface_label_508");
                            LoadingProgress.isOn = false;
                        }
                    },
                    (res, status) =>
                    {
                        LoadingProgress.instance.ShowServerUnreachable();
                        LoadingProgress.isOn = false;
                    }
                ),
                resp => BaseResponse<List<OriginalPair>>.WrapOk(JsonUtilityWrapper.GetJsonList<OriginalPair>(resp))
            );
        });
    }

    /// <summary>
    /// Turns a JSON array into response objects. A body of JSON null gives an empty list.
    /// </summary>
    private static List<LessonResponseData> ParseLessonsResponseList(string json)
    {
        var responseObj = (JArray)JsonConvert.DeserializeObject(json);
        if (responseObj != null)
            return responseObj.Select(lessonResponse => new LessonResponseData(lessonResponse)).ToList();
        return new List<LessonResponseData>();
    }

    /// <summary>
    /// Custom parser for single-lesson replies: the body must be a JSON object.
    /// </summary>
    protected static SaveLessonResponse ParseLessonResponseObj(string json)
    {
        return new SaveLessonResponse((JObject)JsonConvert.DeserializeObject(json));
    }

    /// <summary>
    /// Same as ParseLessonResponseObj, for replies that carry media.
    /// </summary>
    private static SaveMediaLessonResponse ParseMediaLessonResponseObj(string json)
    {
        return new SaveMediaLessonResponse((JObject)JsonConvert.DeserializeObject(json));
    }

    /// <summary>
    /// Static list request sending a ModeratorSearchRequest in a PUT. It has the same failure
    /// handling as SearchLesson.
    /// </summary>
    public static void GetAllLessonsInWorld(ModeratorSearchRequest request, Action<List<LessonResponseData>> callback)
    {
        LoadingProgress.isOn = true;

        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Not internet connection. Search not completed");
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<List<LessonResponseData>>>(
                    new Statistics.ApiCall<BaseResponse<List<LessonResponseData>>>(
                        GET_ALL_LESSONS_IN_WORLD,
                        Statistics.HttpMethod.PUT,
                        JsonUtility.ToJson(request),
                        (response) =>
                        {
                            LoadingProgress.isOn = false;
                            callback?.Invoke(response.data);
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            LoadingProgress.instance.ShowServerUnreachable();
                        }
                    ),
                    resp => BaseResponse<List<LessonResponseData>>.WrapOk(ParseLessonsResponseList(resp))
                );
            });
    }

    /// <summary>
    /// Inverts the flag before passing it on. For example true reaches the publish request with its
    /// flag false and a published reason, while false reaches it with the flag true and an empty
    /// reason.
    /// </summary>
    public void CurrentLessonPublishing(bool personal)
    {
        CheckRejectAndPublishLesson(currentLessonResponseData, !personal);
    }
    
    /// <summary>
    /// A rejected lesson goes through the reject window and any other through the publish window.
    /// Either way the button is wired to PublishLesson with the same lesson and flag.
    /// </summary>
    public void CheckRejectAndPublishLesson(LessonResponseData lessonResponseData, bool personal)
    {
        if (lessonResponseData.content.Review.CheckRejected)
        {
            CardsAppSchoolController.Instance.ShowRejectLessonWindow();
            CardsAppSchoolController.Instance.BuildRejectWindowFields(lessonResponseData, true);
            // The lambda reads the products from the window when the button is clicked, not when
            // it is wired.
            CardsAppSchoolController.Instance.SetRejectButtonOnClick(() => PublishLesson(lessonResponseData, personal, CardsAppSchoolController.Instance.GetProductsFromRejectWindow()));
        }
        else
        {
            CardsAppSchoolController.Instance.ShowPublishLessonWindow();
            CardsAppSchoolController.Instance.BuildPublishWindowFields(lessonResponseData);
            CardsAppSchoolController.Instance.SetPublishButtonOnClick(() => PublishLesson(lessonResponseData, personal, CardsAppSchoolController.Instance.GetProductsFromPublishWindow()));
        }
    }

    /// <summary>
    /// Sends the review state of a lesson to the publish route. The request is built from the flag,
    /// the rejected state and the selected products.
    /// </summary>
    private void PublishLesson(LessonResponseData lessonResponseData, bool personal, HashSet<string> products)
    {
        LoadingProgress.isOn = true;

        
        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lesson not publish. Not internet connection. Lesson id: " + lessonResponseData.id);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;
                // A false flag sends a published reason, or a published-after-reject reason if the
                // lesson was rejected. A true flag sends an empty reason. Products are null when
                // the selected set equals the lesson's own, in any order.
                var request = !personal
                    ? JsonConvert.SerializeObject(new ReviewedPublishRequest(
                        lessonResponseData.id,
                        false, lessonResponseData.content.Review.CheckRejected
                            ? RejectReason.PublishedAfterReject()
                            : RejectReason.Published(),
                        lessonResponseData.content.Products.SetEquals(products) 
                            ? null : products))
                    : JsonConvert.SerializeObject(new ReviewedPublishRequest(
                        lessonResponseData.id,
                        true,
                        RejectReason.Empty(),
                        lessonResponseData.content.Products.SetEquals(products) 
                            ? null : products));
                Statistics.statistics.SendInThreadPool<BaseResponse>(
                    new Statistics.ApiCall<BaseResponse>(
                        PUBLISH_LESSON,
                        Statistics.HttpMethod.PUT,
                        request,
                        (response) =>
                        {
                            LoadingProgress.isOn = false;
                            Debug.Log("Publish lesson success, id: " + lessonResponseData.id);
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonPublish, lessonResponseData.id.ToString());
                            // If the search window is open it is rebuilt; otherwise search mode is
                            // switched on.
                            if (CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.SearchLessonsWindow)
                            {
                                SearchLessonsController.Instance.RebuildSearchView();
                            }
                            else
                            {
                                CardsAppSchoolController.Instance.SearchLessonModeOn();
                            }
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                                return;
                            }

                            Debug.LogError("Not publish lesson: " + lessonResponseData.id +
                                           " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(res.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(res.details));
                        }
                    )
                );
            });
    }

    /// <summary>
    /// Moderator rejection through the same PUT route as publishing, always with the flag true and
    /// the given reason. Success logs a publish event and refreshes search as PublishLesson does.
    /// </summary>
    public void RejectLesson(LessonResponseData lessonResponseData, RejectReason rejectReason, HashSet<string> products)
    {
        LoadingProgress.isOn = true;

        
        InternetChecker.CheckInternetWithCallback(
            internetConnect =>
            {
                if (!internetConnect)
                {
                    Debug.LogError("Lesson not publish. Not internet connection. Lesson id: " + lessonResponseData.id);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                    return;
                }

                LoadingProgress.isOn = true;

                // Products are sent only when they differ, as a set, from the lesson's current
                // products.
                var reviewedPublishRequest = new ReviewedPublishRequest(lessonResponseData.id, true, rejectReason, 
                    lessonResponseData.content.Products.SetEquals(products) 
                        ? null : products);
                Statistics.statistics.SendInThreadPool<BaseResponse>(
                    new Statistics.ApiCall<BaseResponse>(
                        PUBLISH_LESSON,
                        Statistics.HttpMethod.PUT,
                        JsonConvert.SerializeObject(reviewedPublishRequest),
                        (response) =>
                        {
                            LoadingProgress.isOn = false;
                            Debug.Log("Reject lesson success, id: " + lessonResponseData.id);
                            EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonPublish, lessonResponseData.id.ToString());
                            if (CardsAppSchoolController.Instance.CurrentWindow == CardsAppSchoolController.Windows.SearchLessonsWindow)
                            {
                                SearchLessonsController.Instance.RebuildSearchView();
                            }
                            else
                            {
                                CardsAppSchoolController.Instance.SearchLessonModeOn();
                            }
                        },
                        (res, status) =>
                        {
                            LoadingProgress.isOn = false;
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                                return;
                            }

                            Debug.LogError("Not publish lesson: " + lessonResponseData.id + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(res.details)));
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(res.details));
                        }
                    )
                );
            });
    }

    /// <summary>
    /// Index of the element being played. MoveElementToEnd adds one and MoveElementToTop subtracts
    /// one.
    /// </summary>
    public int CurrentPlayingElement { get; private set; }

    public void SetPlayingElementPosition(int newPosition)
    {
        CurrentPlayingElement = newPosition;
    }

    /// <summary>
    /// A missing or empty lesson falls back to the back button and the view does not open. The view
    /// opens, builds and then resets the insertion position.
    /// </summary>
    public void ShowCurrentLessonView()
    {
        if (CurrentLesson == null || CurrentLesson.ObjectsInLesson.Count < 1)
        {
            CardsAppSchoolController.Instance.BackButtonOnClick();
            return;
        }

        // The window must be registered first: BuildCurrentLessonView returns early unless the
        // current window is the lesson window.
        CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.CurrentLessonWindow);
        CardsAppSchoolController.Instance.IsOnLessonViewModeToggle();
        currentLessonView.ShowCurrentLessonView(true);
        BuildCurrentLessonView();
        SetPositionNextElement(RESET_PICKED_ELEMENT_INDEX);
    }

    /// <summary>
    /// Unloads unused assets, closes the view and ends any drag, so no drag index survives closing.
    /// </summary>
    public void HideCurrentLessonView()
    {
        Resources.UnloadUnusedAssets();
        currentLessonView.ShowCurrentLessonView(false);
        ResetDraggableElementIndex();
    }

    public void SetVisibleCurrentLessonView(bool show)
    {
        currentLessonView.ShowViewAndBackground(show);
    }

    /// <summary>
    /// Does nothing outside the lesson window. Otherwise it hands the element list to the view and
    /// sets up the edit window.
    /// </summary>
    public void BuildCurrentLessonView()
    {
        if (CardsAppSchoolController.Instance.CurrentWindow != CardsAppSchoolController.Windows.CurrentLessonWindow)
            return;
        currentLessonView.DataElements = CurrentLesson.ObjectsInLesson.Cast<object>().ToList();
        CardsAppSchoolController.Instance.SetUpEditLessonWindow(CurrentLesson);
    }

    public void ShowLessonBackground(bool show)
    {
        currentLessonView.LessonsBackgroundShow(show);
    }

    public void UpdatePicturesCurrentLesson()
    {
        if (CurrentLessonViewShowed)
            currentLessonView.UpdatePictureInLesson();
    }

    /// <summary>
    /// Bounds are checked against the view's element list, not the lesson's, so this needs the view
    /// to have been built.
    /// </summary>
    public void PlayElementByPosition(int elementPosition)
    {
        if (elementPosition < 0 || elementPosition >= currentLessonView.DataElements.Count)
        {
            Debug.Log("Try play element by invalid position: " + elementPosition);
            return;
        }

        currentLessonView.PlayElement(elementPosition);
    }

    /// <summary>
    /// Only acts in the lesson window: it sets the view's element buttons and sets the preview lock
    /// to the opposite state.
    /// </summary>
    public void SetInteractChangingButs(bool interact)
    {
        if (CardsAppSchoolController.Instance.CurrentWindow != CardsAppSchoolController.Windows.CurrentLessonWindow)
            return;
        currentLessonView.InteractChangingElements(interact);
        lessonPreview.SetActiveLockWindow(!interact);
    }

    /// <summary>
    /// Inserts with the stored insertion position, -1 after any reset, then refreshes the buttons
    /// that depend on having elements and the save buttons.
    /// </summary>
    public void AddElementToLesson(SerializablePicturesData serializableData)
    {
        CurrentLesson.AddElementToLesson(serializableData, positionNextAddedElement, false);
        CardsAppSchoolController.Instance.WhenHasElementsButtonsShow();
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    public void SetPositionNextElement(int newPosition)
    {
        positionNextAddedElement = newPosition;
    }

    public void EditLessonElement(int position, SerializablePicturesData updateData)
    {
        CurrentLesson.EditElement(position, updateData);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    public void RemoveElementFromLesson(SerializablePicturesData serializableData)
    {
        CurrentLesson.RemoveLastElement(serializableData);
        CardsAppSchoolController.Instance.WhenHasElementsButtonsShow();
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Removing the last element switches to record mode. The check runs on the count before the
    /// removal.
    /// </summary>
    public void RemovePositionInLesson(int elementPosition)
    {
        if (ObjectsInLessonCount <= 1)
        {
            CardsAppSchoolController.Instance.RecordModeOn();
        }

        // Element buttons are locked while the list changes.
        SetInteractChangingButs(false);

        CurrentLesson.RemovePositionInLesson(elementPosition);
        CardsAppSchoolController.Instance.WhenHasElementsButtonsShow();
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Moves an element one step up or down and locks element buttons.
    /// </summary>
    public void MoveElement(int indexElement, bool moveToTop)
    {
        SetInteractChangingButs(false);
        CurrentLesson.MoveLessonElement(indexElement, moveToTop);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Moves the dragged element to finalIndex. Dropping it on its own index does nothing.
    /// </summary>
    public void MoveDraggableElement(int finalIndex)
    {
        if (draggableElement == finalIndex)
            return;
        CurrentLesson.MoveLessonElement(draggableElement, finalIndex, true);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
        SetInteractChangingButs(false);
    }

    /// <summary>
    /// Moves the element to the end and advances the playing index by one.
    /// </summary>
    public void MoveElementToEnd(SerializablePicturesData serializableData)
    {
        CurrentLesson.MoveToEnd(serializableData);
        SetPlayingElementPosition(CurrentPlayingElement + 1);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Moves the element to the top and moves the playing index back by one.
    /// </summary>
    public void MoveElementToTop(SerializablePicturesData serializableData)
    {
        CurrentLesson.MoveToTop(serializableData);
        SetPlayingElementPosition(CurrentPlayingElement - 1);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Inserts the dragged element at a drop slot. A slot equal to the drag index or one past it
    /// does nothing; for example dragging 2 onto slot 2 or 3 leaves the order unchanged.
    /// </summary>
    public void MoveIntoPosition(int finalIndex)
    {
        if (draggableElement == finalIndex || draggableElement + 1 == finalIndex)
            return;
        CurrentLesson.MoveIntoPositionLessonElement(draggableElement, finalIndex);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
        SetInteractChangingButs(false);
    }

    /// <summary>
    /// Starts a drag. The index is stored before the view starts swiping, and the drop places are
    /// raised.
    /// </summary>
    public void SetDraggableElementIndex(int index)
    {
        draggableElement = index;
        ChangeForDropsPlacesLayer(true);
        currentLessonView.StartSwipeElements(index);
    }

    /// <summary>
    /// Ends a drag and lowers the drop places. This mirrors SetDraggableElementIndex.
    /// </summary>
    public void ResetDraggableElementIndex()
    {
        draggableElement = RESET_PICKED_ELEMENT_INDEX;
        ChangeForDropsPlacesLayer(false);
        currentLessonView.EndSwipeElements();
    }

    public void ChangeForDropsPlacesLayer(bool up)
    {
        currentLessonView.ChangePlacesForDropsLayer(up);
    }

    public LessonPreviewListView LessonPreview => lessonPreview;

    private void ShowLessonPreview()
    {
        lessonPreview.ShowCurrentLessonView(true);
    }

    public void HideLessonPreview()
    {
        lessonPreview.ShowCurrentLessonView(false);
    }

    /// <summary>
    /// Shows the preview and the max-count warning check, then animates the insert and rebuilds the
    /// preview once it finishes.
    /// </summary>
    public void PreviewAddElement(SerializablePicturesData elementData, int elementIndex)
    {
        ShowLessonPreview();
        CardsAppSchoolController.Instance.CheckAndShowWarningMaxCountElements();
        lessonPreview.AddElement(elementData, CallbackAfterMotionLessonElement, elementIndex);
    }

    /// <summary>
    /// After the delete animation both the preview and the lesson view are rebuilt.
    /// </summary>
    public void PreviewDeleteElement(int index)
    {
        ShowLessonPreview();
        CardsAppSchoolController.Instance.CheckAndShowWarningMaxCountElements();
        lessonPreview.DeleteElement(index, () => { CallbackAfterMotionLessonElement(); BuildCurrentLessonView(); });
    }

    /// <summary>
    /// The swap animates first; the lesson view and the preview are rebuilt in its callback.
    /// </summary>
    public void PreviewSwapElements(int shiftingElementIndex, int finalIndex)
    {
        ShowLessonPreview();
        lessonPreview.SwapElements(shiftingElementIndex, finalIndex, () => { BuildCurrentLessonView(); BuildPreviewLesson(); });
    }

    /// <summary>
    /// The lesson view is rebuilt before the animation, and the preview only after it.
    /// </summary>
    public void PreviewSwapElementsImmediately(int shiftingElementIndex, int finalIndex)
    {
        BuildCurrentLessonView();
        ShowLessonPreview();
        lessonPreview.SwapElements(shiftingElementIndex, finalIndex, BuildPreviewLesson);
    }

    /// <summary>
    /// Same as PreviewSwapElementsImmediately, with the preview's single-element swap.
    /// </summary>
    public void PreviewSwapOneElementImmediately(int shiftingElementIndex, int finalIndex)
    {
        BuildCurrentLessonView();
        ShowLessonPreview();
        lessonPreview.SwapOneElement(shiftingElementIndex, finalIndex, BuildPreviewLesson);
    }

    private void CallbackAfterMotionLessonElement()
    {
        BuildPreviewLesson();
    }

    /// <summary>
    /// Replaces the preview data with the open lesson's elements; needs a lesson to be open.
    /// </summary>
    public void BuildPreviewLesson()
    {
        lessonPreview.DataElements = CurrentLesson.ObjectsInLesson.Cast<object>().ToList();
    }

    /// <summary>
    /// Add stays enabled only when shown and below the element cap.
    /// </summary>
    public void SetInteractableAddButton(Button addFactButton, bool show = true)
    {
        addFactButton.interactable = show && !ExceededMaxLessonElements;
    }

    /// <summary>
    /// These three require an open lesson and the given element state: present for remove, a next
    /// element for move-to-end, a previous element for move-to-top.
    /// </summary>
    public void SetInteractableRemoveButton(Button removeFactButton, SerializablePicturesData serializableData, bool show = true)
    {
        removeFactButton.interactable = show && AccessibilityLessonsCreationGui && CurrentLesson.ContainsLessonElement(serializableData);
    }

    public void SetInteractableMoveToEnd(Button moveToEndFactButton, SerializablePicturesData serializableData, bool show = true)
    {
        moveToEndFactButton.interactable = show && AccessibilityLessonsCreationGui && CurrentLesson.ContainsNextElement(serializableData);
    }

    public void SetInteractableMoveToTop(Button moveToTopFactButton, SerializablePicturesData serializableData, bool show = true)
    {
        moveToTopFactButton.interactable = show && AccessibilityLessonsCreationGui && CurrentLesson.ContainsPrevElement(serializableData);
    }

    public void SetInteractableEdit(Button edit, bool show)
    {
        edit.interactable = show;
    }

    /// <summary>
    /// Reading it has a side effect: an empty label shows a warning window and returns false.
    /// </summary>
    public bool CheckCorrectnessLesson
    {
        get
        {
            if (string.IsNullOrEmpty(CurrentLesson.Label))
            {
                CardsAppSchoolController.Instance.ShowMainWarningWindow(true, LanguageControl.languagecontrol.GetbyIndex("interface_label_360"));
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Wraps the action so it runs at most once and then clears the field. Passing null still
    /// installs a wrapper, which only clears itself.
    /// </summary>
    public void SetAfterSaveAction(Action afterSaveAction)
    {
        ActionAfterSave = () =>
        {
            afterSaveAction?.Invoke();
            ActionAfterSave = null;
        };
    }

    #region SaveWindow

    /// <summary>
    /// The window is filled before it is shown.
    /// </summary>
    public void SaveWindowShow()
    {
        SetUpSaveWindow();
        CardsAppSchoolController.Instance.ShowSaveWindow(true);
    }

    public void SaveWindowHide()
    {
        CardsAppSchoolController.Instance.ShowSaveWindow(false);
    }

    /// <summary>
    /// Lists the open lesson's images as logo choices, or every picture from all facts when the
    /// lesson has none.
    /// </summary>
    public void LogoViewShow()
    {
        CardsAppSchoolController.Instance.ShowLogoViewWindow(true);
        var allImageInLesson = CurrentLesson.AllImagesInLesson();
        if (allImageInLesson.Count == 0)
        {
            allImageInLesson = FactsController.Instance.AllPicturesInAllFacts.ToList();
        }

        logoListView.DataElements = allImageInLesson.Cast<object>().ToList();
    }

    public void LogoViewHide()
    {
        CardsAppSchoolController.Instance.ShowLogoViewWindow(false);
    }

    /// <summary>
    /// Fills the save window from the open lesson. SetLessonPersonal runs after SetUpPrivateToggle
    /// and reads that toggle.
    /// </summary>
    private void SetUpSaveWindow()
    {
        CardsAppSchoolController.Instance.SetUpSaveWindowInputFields(CurrentLesson);
        CardsAppSchoolController.Instance.SetUpSavesLabels();
        CardsAppSchoolController.Instance.SetUpPrivateToggle();
        SetUpCustomLogo();
        SetUpThemes();
        SetUpTags();
        SetLessonPersonal();
        CardsAppSchoolTagsEditor.Instance.FilterCustomTags();
    }

    /// <summary>
    /// Keeps the lesson's logo when it is among the available images. Otherwise it takes the first
    /// one; for example logo "x" with images ["a", "b"] becomes "a".
    /// </summary>
    private void SetUpCustomLogo()
    {
        var allImageInLesson = CurrentLesson.AllImagesInLesson();
        if (allImageInLesson.Count == 0)
        {
            allImageInLesson = FactsController.Instance.AllPicturesInAllFacts.ToList();
        }

        var pictureKey = string.IsNullOrEmpty(CurrentLesson.Logo) || !allImageInLesson.Contains(CurrentLesson.Logo) ? allImageInLesson[0] : CurrentLesson.Logo;

        // An empty key leaves the logo as it was.
        if (string.IsNullOrEmpty(pictureKey))
            return;
        SetLogoCurrentLesson(pictureKey);
        CardsAppSchoolController.Instance.SetUpCustomLogo(pictureKey);
    }

    /// <summary>
    /// Writes the lesson's tags back through SetTagsCurrentLesson, which also refreshes the save
    /// buttons, then builds the tag view.
    /// </summary>
    private void SetUpTags()
    {
        SetTagsCurrentLesson(CurrentLesson.Tags);
        CardsAppSchoolTagsEditor.Instance.BuildUserTagsView(CurrentLesson.Tags);
    }

    /// <summary>
    /// A lesson with no themes gets its most popular theme added. Otherwise only themes that still
    /// occur among the lesson's elements are shown as chosen.
    /// </summary>
    private void SetUpThemes()
    {
        var themesInLesson = new HashSet<string>();
        //protection from empty lesson
        if (CurrentLesson.Themes == null || CurrentLesson.Themes.Count < 1)
        {
            CurrentLesson.AddTheme(CurrentLesson.MostPopularTheme);
            themesInLesson.Add(CurrentLesson.Themes.First());
        }
        else
        {
            themesInLesson.UnionWith(CurrentLesson.Themes.Intersect(CurrentLesson.AllUniqueThemesInLesson));
        }

        inLessonThemesView.DataElements =
            new List<object>(themesInLesson.Select(theme =>
                new LessonThemeGUI.LessonThemeGUIData(theme, LessonThemeGUI.OptionsThemeGUI.Removable)));

        // The add list holds each element theme not already chosen.
        allThemesView.DataElements =
            new List<object>(CurrentLesson.AllUniqueThemesInLesson.Where(theme => !themesInLesson.Contains(theme))
                .Select(theme => new LessonThemeGUI.LessonThemeGUIData(theme, LessonThemeGUI.OptionsThemeGUI.Added)));
    }

    /// <summary>
    /// Moves a theme from the chosen list to the add list, removes it from the lesson and refreshes
    /// the save buttons.
    /// </summary>
    public void RemoveThemeFromUserThemes(string theme)
    {
        inLessonThemesView.DataElements = 
            new List<object>(inLessonThemesView.DataElements.Where(element => (element as LessonThemeGUI.LessonThemeGUIData)?.Theme != theme));

        // The list is reassigned after Add, so the change goes through the DataElements setter.
        allThemesView.DataElements.Add(new LessonThemeGUI.LessonThemeGUIData(theme, LessonThemeGUI.OptionsThemeGUI.Added));
        allThemesView.DataElements = new List<object>(allThemesView.DataElements);

        CurrentLesson.RemoveTheme(theme);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Moves a theme from the add list to the chosen list and adds it to the lesson.
    /// </summary>
    public void AddThemeToUserThemes(string theme)
    {
        // The cap is the number of view slots. When full, the warning names that count with the
        // matching label from ThemeDeclination.
        if (inLessonThemesView.DataElements.Count == inLessonThemesView.ViewElements.Count)
        {
            CardsAppSchoolController.Instance.ShowMainWarningWindow(true,
                LanguageControl.languagecontrol.GetbyIndex("interface_label_359") + " " + inLessonThemesView.ViewElements.Count + " " + ThemeDeclination);
            return;
        }

        allThemesView.DataElements =
            new List<object>(allThemesView.DataElements.Where(element => (element as LessonThemeGUI.LessonThemeGUIData)?.Theme != theme));

        inLessonThemesView.DataElements.Add(new LessonThemeGUI.LessonThemeGUIData(theme, LessonThemeGUI.OptionsThemeGUI.Removable));
        inLessonThemesView.DataElements = new List<object>(inLessonThemesView.DataElements);

        CurrentLesson.AddTheme(theme);
        CardsAppSchoolController.Instance.UpdateSaveButtons();
    }

    /// <summary>
    /// Picks a label key by slot count: 1 gives the first key, 2 to 4 the second, and 0 or 5 and
    /// more the third. For example 3 slots give "interface_label_526".
    /// </summary>
    private string ThemeDeclination => 
        LanguageControl.languagecontrol.GetbyIndex(inLessonThemesView.ViewElements.Count == 1 
        ? "interface_label_525" : inLessonThemesView.ViewElements.Count > 1 && inLessonThemesView.ViewElements.Count < 5 
        ? "interface_label_526" : "interface_label_527");

    /// <summary>
    /// Validates the label, adds the tag field text when fewer than three tags exist, then chooses
    /// PUT, POST or fork. Every route gets the same success callback, which goes to the start
    /// window and runs the pending after-save action.
    /// </summary>
    public void SaveNewLessonAndGoToStart()
    {
        void SuccessSaveCallback()
        {
            CardsAppSchoolController.Instance.GoToStartWindow();
            CardsAppSchoolTagsEditor.Instance.ClearTagField();
            ActionAfterSave?.Invoke();
        }

        if (!CheckCorrectnessLesson)
            return;

        // Runs before the request is built, so the text still in the tag field is saved with the
        // lesson.
        if (CurrentLesson.Tags.Count < 3)
        {
            CardsAppSchoolTagsEditor.Instance.AddFieldTextToTags();
        }

        // The checks run in order: a saved lesson in the container is PUT, a new one is POSTed,
        // and any other lesson is forked.
        if (PersonalLesson)
        {
            PutLesson(CurrentLessonResponseData, SuccessSaveCallback);
        }
        else if (CurrentLessonNew)
        {
            UploadCurrentLesson(SuccessSaveCallback);
        }
        else
        {
            ForkCurrentLesson(SuccessSaveCallback);
        }
    }

    #endregion

    public void FactRequestEditorShow()
    {
        FactRequestManager.Instance.SetupAndShowEditorWindow();
    }

    public void FactRequestPlayerShow()
    {
        FactRequestManager.Instance.ShowRequestPlayer();
    }

    public void TestRequestEditorShow()
    {
        TestRequestManager.Instance.SetupAndShowEditorWindow();
    }

    public void TestRequestPlayerShow()
    {
        TestRequestManager.Instance.ShowRequestPlayer();
    }

    /// <summary>
    /// Plays the audio help before opening the editor.
    /// </summary>
    public void PupilSlideEditorShow()
    {
        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanSlideEditor, "IRA_TEST_SPEAKER");
        PupilSlideManager.Instance.SetupAndShowEditorWindow();
    }

    public void PupilSlidePlayerShow()
    {
        FactRequestManager.Instance.ShowRequestPlayer();
    }

    /// <summary>
    /// Counts a viewed element only for lessons that are not new, not the user's own, and have at
    /// least two elements.
    /// </summary>
    public void ViewNewAlienLessonElement(int elementIndex)
    {
        if (CurrentLessonNew || PersonalLesson || CurrentLesson.ObjectsInLesson.Count < 2)
            return;
        AddViewedAlienLessonObject(elementIndex);
    }

    /// <summary>
    /// For non-moderators, requests the fork route once the distinct viewed elements reach two
    /// thirds of the lesson. For example 6 elements need 4 views, and 5 need 4 because 3.33 rounds
    /// up. Lessons with fewer than two elements, or none open, are skipped.
    /// </summary>
    public void GetForkCurrentLesson()
    {
        if (!OfflineLicenseController.IsUserModerator)
        {
            if (CurrentLesson?.ObjectsInLesson.Count >= 2)
            {
                var viewedCount = viewedAlienLessonObjects.Count;
                // The float division keeps the fraction, so the comparison needs a whole count at
                // or above it.
                var minCount = CurrentLesson?.ObjectsInLesson.Count * 2f / 3f;
                if (viewedCount >= minCount)
                    GetForkLesson(CurrentLesson);
            }
        }
    }

    /// <summary>
    /// Duplicates are skipped, so the list counts distinct element indices.
    /// </summary>
    private void AddViewedAlienLessonObject(int elementIndex)
    {
        if (!viewedAlienLessonObjects.Contains(elementIndex))
            viewedAlienLessonObjects.Add(elementIndex);
    }

    /// <summary>
    /// Called when a lesson closes and after a fork, so counts never carry over to another lesson.
    /// </summary>
    public void ClearViewedAlienLessonObjects()
    {
        viewedAlienLessonObjects.Clear();
    }
}
