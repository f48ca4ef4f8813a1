/*
 * Runs the teacher's class screens: loading and editing a class's lesson schedule, reordering
 * lessons, listing results per pupil or per lesson, and opening one result in detail while the
 * pupil's picture and sound files are fetched in the background. It also drives a date picker and
 * builds the parent-invite text and a QR code. Every server call follows the same path: raise the
 * loading flag, check connectivity, send through Statistics on the thread pool, then update views
 * on success. On failure it shows either a server-unreachable notice or the server's translated
 * detail. Each Show method stores its matching Hide as the single back action. Several screens
 * read CurrentClass, so it must be set before they open and cleared only after their exit events
 * are logged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adds schedule, results, calendar, invite and QR features on top of the base class-list manager.
/// It satisfies IHideWindow through HideActiveWindow, and the static Instance gives global access
/// to the live object.
/// </summary>
public class ClassesManager : ClassesManagerWithoutScheduleAndResults, IHideWindow
{
    /// <summary>
    /// Background sprite whose sorting order is cached in Start and dropped to -1, together with
    /// the main canvas, while a lesson element is opened over the details.
    /// </summary>
    [SerializeField]
    SpriteRenderer managerMainBackSprite;

    [HeaderAttribute("ScheduleWindow")]
    [SerializeField]
    private ClassesView scheduleView;

    [SerializeField]
    private Text scheduleWindowLabel;

    [Header("Calendar")]
    [SerializeField]
    Text classNameCalendar;

    [SerializeField]
    Text lessonLabelCalendar;

    [SerializeField]
    private Calendar calendar;

    [HeaderAttribute("PupilResults")]
    [SerializeField]
    private ClassesView resultsView;

    [SerializeField]
    private Text resultsPupilLabel;

    [SerializeField]
    private Text detailsOfResultsLabel;

    /// <summary>
    /// List view holding one row per element result of the report currently open, filled by
    /// SetAndShowDetailsResults.
    /// </summary>
    [SerializeField]
    private ClassesView detailsOfResults;

    /// <summary>
    /// Store of which reports and pupil slides have been viewed; the CheckReport, AddReport and
    /// SlideViewed methods below forward to it.
    /// </summary>
    [SerializeField]
    CheckReportsHistory checkReportsHistory;

    /// <summary>
    /// Warning objects stay active while student sounds or files are being fetched. While either is
    /// active, HideResults and HideLessonResults refuse to close their screen.
    /// </summary>
    [SerializeField]
    GameObject warningLoadingPupilSounds;

    [SerializeField]
    GameObject warningLoadingPupilFiles;

    [HeaderAttribute("LessonResults")]
    [SerializeField]
    private ClassesView lessonResultsView;

    [SerializeField]
    private Text lessonResultsPupilLabel;

    [HeaderAttribute("InviteParents")]
    [SerializeField]
    GameObject inviteParents;

    [SerializeField]
    Text schoolNorlalinInviteText;

    /// <summary>
    /// Endpoint paths. GET_SCHEDULE, DELETE_LESSON_FROM_CLASS, GET_RESULTS and GET_LESSON_RESULTS
    /// end in a slash because an id is appended to them at call time.
    /// </summary>
    const string GET_SCHEDULE = "/game/classes/lessons/";
    /// <summary>
    /// The same path serves adding a lesson (POST in AddLessonToClass) and reordering lessons (PUT
    /// in MoveLessons).
    /// </summary>
    const string ADD_LESSON = "/game/classes/lessons";
    const string ADD_SCHEDULE_TO_LESSON = "/game/classes/lessons/schedule";
    const string DELETE_LESSON_FROM_CLASS = "/game/classes/lessons/del/";
    const string GET_RESULTS = "/game/classes/students/lessons/";
    const string GET_LESSON_RESULTS = "/game/lessons/reports/";

    /// <summary>
    /// Localization keys, not display text; they are resolved through LanguageControl or
    /// GetLocalization when a label is filled.
    /// </summary>
    const string SCHEDULE_WINDOW_MAIN_LABEL = "interface_label_604";
    const string CALENDAR_LESSON_LABEL = "interface_label_628";
    const string RESULTS_MAIN_TEXT = "interface_label_634";
    const string LESSON_RESULTS_MAIN_TEXT = "interface_label_803";
    const string IN_GROUP = "interface_label_635";
    const string RESULTS_DETAILS_MAIN_TEXT = "interface_label_696";
    const string FOR_PUPIL = "interface_label_697";
    const string DOWNLOAD_SCHOOL_NORLALIN = "interface_label_891";
    const string REG_PUPIL_TO_SCHOOL = "interface_label_892";
    const string NORLALIN_SCHOOL_ANDROID_LINK = "cardsapp_label_461";
    const string NORLALIN_SCHOOL_RUSTORE_LINK = "cardsapp_label_464";
    const string NORLALIN_SCHOOL_YOUTUBE_LINK = "cardsapp_label_462";
    const string NORLALIN_SCHOOL_RUTUBE_LINK = "cardsapp_label_463";
    /// <summary>
    /// File name without extension for the PNG written to persistent storage before printing.
    /// </summary>
    const string QR_CODE_FILENAME = "QrCode";

    /// <summary>
    /// Current back action, replaced by SetIHideWindowAction each time a screen of this manager
    /// opens.
    /// </summary>
    System.Action hideActiveWindow;

    /// <summary>
    /// Stays -1 until Start caches the real orders; -1 is also the value HideMainManagerObject
    /// writes.
    /// </summary>
    int startOrderMainCanvas = -1;
    int startOrderMainBackground = -1;

    public static ClassesManager Instance { get; private set; }

    /// <summary>
    /// Keeps one live instance. A later copy destroys itself unless PreloaderContent.outOfAccount
    /// is set, in which case the newer object takes over Instance. base.Awake runs first in every
    /// case, even for a copy about to be destroyed.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (Instance == null)
            Instance = this;
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }
    }

    /// <summary>
    /// Caches the sorting orders once, so ShowMainManagerObject can restore them after
    /// HideMainManagerObject lowers them.
    /// </summary>
    void Start()
    {
        CacheStartCanvasOrders();
    }
    #region Requests
    /// <summary>
    /// Adds a lesson to CurrentClass by POST. On success it logs the event, invokes the school
    /// controller's back button, reopens the schedule and fills it from the list the server
    /// returns, so no second GET is made. The loading flag is raised before the connectivity check
    /// and again before sending, and cleared in both response callbacks.
    /// </summary>
    public void AddLessonToClass(long lesson)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Lesson not uploaded. Not internet connection. Class name: " + className);
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            // JsonUtility serializes the request's fields; the class id is read from CurrentClass,
            // so a class must already be selected.
            string lessonData = JsonUtility.ToJson(new AddLessonToClassRequest(CurrentClass.ID, lesson));
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<ScheduleResponse>>(
                new(
                    ADD_LESSON,
                    Statistics.HttpMethod.POST,
                    lessonData,
                    (BaseResponse<ScheduleResponse> response) =>
                    {
                        LoadingProgress.isOn = false;
                        EventProcessor.Instance.AddEvent(UserEventType.EventType.AddLessonToSchedule, lesson.ToString(),
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
                        CardsAppSchoolController.Instance.BackButtonOnClick();
                        ReturnFromSchedule();

                        // Sorts the returned schedule into the view; the sorted copy handed back
                        // through the out parameter is not needed here.
                        SetClassSchedule(response.data.data.ToList(), out var _);
                    },
                    delegate (BaseResponse<ScheduleResponse> response, ResponseParser.BadResponseStatus status)
                    {
                        // A status other than ResponseCorrect means the exchange itself failed, so
                        // a generic unreachable notice is shown. Otherwise the server answered
                        // with an error, and its details key is converted into a user message.
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Not loaded classes details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(response.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                    }
                ),
                (string resp) => BaseResponse<ScheduleResponse>.WrapOk(new ScheduleResponse((JObject)JsonConvert.DeserializeObject(resp)))
            );
        }, null);
    }

    /// <summary>
    /// Loads one class's schedule by GET on GET_SCHEDULE plus the class id; class 7 gives
    /// "/game/classes/lessons/7". On success it sets CurrentClass before ShowSchedule, because
    /// ShowSchedule reads CurrentClass for its event text and window label. Only after that is the
    /// list sorted into the view.
    /// </summary>
    public void GetSchedule(OwnerClassData classData)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Schedule not loaded. Not internet connection. Class id: " + classData.ID.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<ScheduleResponse>>(
                new(
                    GET_SCHEDULE + classData.ID.ToString(),
                    Statistics.HttpMethod.GET,
                    (BaseResponse<ScheduleResponse> response) =>
                    {
                        LoadingProgress.isOn = false;
                        SetCurrentClass(classData);
                        ShowSchedule();
                        SetClassSchedule(response.data.data.ToList(), out var _);
                    },
                    delegate (BaseResponse<ScheduleResponse> response, ResponseParser.BadResponseStatus status)
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Not Schedule classes. Class id: " + classData.ID.ToString() + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(response.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                    }
                ),
                (string resp) => BaseResponse<ScheduleResponse>.WrapOk(new ScheduleResponse((JObject)JsonConvert.DeserializeObject(resp)))
            );
        }, null);
    }

    /// <summary>
    /// Sets the date and time of a scheduled lesson by PUT. It uses Newtonsoft instead of
    /// JsonUtility so the request's date values follow the format string below.
    /// </summary>
    public void AddTimeToLesson(AddScheduleToLessonRequest request)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Not added schedule. Not internet connection. Lesson id: " + request.id.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            // The format writes year-month-day, a literal T, then hour:minute:second with escaped
            // colons, seven fractional-second digits and the UTC offset, for example +03:00.
            JsonSerializerSettings settings = new() { DateFormatString = "yyyy-MM-ddTHH\\:mm\\:ss.fffffffzzz" };
            string requestData = JsonConvert.SerializeObject(request, settings);
            Statistics.statistics.SendInThreadPool<BaseResponse>(
                new(
                    ADD_SCHEDULE_TO_LESSON,
                    Statistics.HttpMethod.PUT,
                    requestData,
                    (BaseResponse response) =>
                    {
                        LoadingProgress.isOn = false;
                        // request.time may be null; an empty string is logged in that case.
                        EventProcessor.Instance.AddEvent(UserEventType.EventType.SetScheduleLessonTime, $"{request.id}",
                            new EventDetails(request.time ?? ""));
                        // A successful reply can still carry the detail "scheduleInThePast". It is
                        // shown as an error message, while the event has already been logged and
                        // the success line is still written.
                        if (response.details == "scheduleInThePast")
                        {
                            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                        }
                        Debug.Log("Add schedule to lesson success, id: " + request.id.ToString());
                    },
                    delegate (BaseResponse response, ResponseParser.BadResponseStatus status)
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Add schedule to lesson: " + request.id.ToString() + " details: "
                            + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(response.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                    }
                )
            );
        }, null);
    }

    /// <summary>
    /// Removes a schedule entry by GET on the delete path plus scheduleId. It then reloads the
    /// whole schedule from the server instead of removing the row locally.
    /// </summary>
    public void DeleteLessonFromClass(long scheduleId)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Lesson not delete. Not internet connection. Schedule id: " + scheduleId.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool<BaseResponse>(
                new(
                    DELETE_LESSON_FROM_CLASS + scheduleId.ToString(),
                    Statistics.HttpMethod.GET,
                    (BaseResponse response) =>
                    {
                        LoadingProgress.isOn = false;
                        EventProcessor.Instance.AddEvent(UserEventType.EventType.DeleteLessonFromSchedule, scheduleId.ToString(),
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
                        Debug.Log("Delete lesson success, id: " + scheduleId.ToString());
                        // GetSchedule(CurrentClass) also calls SetCurrentClass and ShowSchedule
                        // again, so the schedule screen is re-entered and its In event is logged
                        // once more.
                        UpdateScheduleFromServer();
                    },
                    delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Delete lesson. Schedule: " + scheduleId.ToString() + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                )
            );
        }, null);
    }

    /// <summary>
    /// Sends a whole new lesson order by PUT to ADD_LESSON. notSuccess is the caller's undo of its
    /// local reorder and is called only on the no-connection path. The success callback only clears
    /// the loading flag, because the view was reordered before sending.
    /// </summary>
    public void MoveLessons(MoveLessonRequest request, System.Action notSuccess)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Not move lessons. Not internet connection. Lesson id: " + request.id.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                notSuccess?.Invoke();
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPool<BaseResponse>(
                new(
                    ADD_LESSON,
                    Statistics.HttpMethod.PUT,
                    JsonUtility.ToJson(request),
                    (BaseResponse response) => { LoadingProgress.isOn = false; },
                    delegate (BaseResponse responseObj, ResponseParser.BadResponseStatus status)
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Move lessons " + request.id.ToString() + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                )
            );
        }, null);
    }

    /// <summary>
    /// Loads all results of one pupil within CurrentClass. The URL carries the student id, then the
    /// class id: student 15 in class 7 gives "/game/classes/students/lessons/15/7". On success the
    /// results screen is opened before its list is filled.
    /// </summary>
    public void GetPupilResults(long studentId, string studentName)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Results not loaded. Not internet connection. StudentId: " + studentId.ToString() + " in class: " + CurrentClass.ID.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<ResultsPupilResponse>>(
                new(
                    GET_RESULTS + studentId.ToString() + "/" + CurrentClass.ID.ToString(),
                    Statistics.HttpMethod.GET,
                    delegate (BaseResponse<ResultsPupilResponse> response)
                    {
                        LoadingProgress.isOn = false;
                        ShowResults(studentId, studentName);
                        // Passing studentName fixes the pupil name on every row; each row's lesson
                        // name then comes from the record's name field.
                        BuildResultsView(response.data.data, resultsView, studentName);
                    },
                    delegate (BaseResponse<ResultsPupilResponse> responseObj, ResponseParser.BadResponseStatus status)
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Not load pupil results. Response empty. StudentId: " + studentId.ToString() + " in class: " + CurrentClass.ID.ToString() +
                            " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                ),
                (string resp) => BaseResponse<ResultsPupilResponse>.WrapOk(new ResultsPupilResponse((JObject)JsonConvert.DeserializeObject(resp)))
            );
        }, null);
    }

    /// <summary>
    /// Loads every result recorded for one lesson. Only lessonName is passed to BuildResultsView,
    /// so each row's pupil name is taken from the record's name field.
    /// </summary>
    public void GetLessonResults(long lessonId, string lessonName)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) => {
            if (!internetConnect)
            {
                Debug.LogError("Results not loaded. Not internet connection. lessonId: " + lessonId.ToString());
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                return;
            }
            LoadingProgress.isOn = true;
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<ResultsPupilResponse>>(
                new(
                    GET_LESSON_RESULTS + lessonId.ToString(),
                    Statistics.HttpMethod.GET,
                    (BaseResponse<ResultsPupilResponse> response) =>
                    {
                        LoadingProgress.isOn = false;
                        // Switches from the schedule screen to the lesson results screen and sets
                        // its back action before the list is filled.
                        ShowLessonResults(lessonId, lessonName);
                        BuildResultsView(response.data.data, lessonResultsView, lessonName: lessonName);
                    },
                    (BaseResponse<ResultsPupilResponse> responseObj, ResponseParser.BadResponseStatus status) =>
                    {
                        LoadingProgress.isOn = false;
                        if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        {
                            LoadingProgress.instance.ShowServerUnreachable();
                            return;
                        }
                        Debug.LogError("Not load lesson results. Response empty. StudentId: " + lessonId.ToString() +
                            " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                    }
                ),
                (string resp) => BaseResponse<ResultsPupilResponse>.WrapOk(new ResultsPupilResponse((JObject)JsonConvert.DeserializeObject(resp)))
            );
        }, null);
    }
    #endregion

    #region Hide manager
    /// <summary>
    /// Returns the delegate stored at the moment of the call. A caller that keeps the returned
    /// delegate keeps calling that screen's Hide after navigation moves on.
    /// </summary>
    public System.Action HideActiveWindow => hideActiveWindow;

    private void SetIHideWindowAction(System.Action hideAction)
    {
        hideActiveWindow = hideAction;
    }
    #endregion

    #region Classes
    /// <summary>
    /// Opens the top-level class list and requests the classes from the server. It also refreshes
    /// the invite text, so CopySchoolNorlalinText copies up-to-date text, and plays the audio help
    /// for this place.
    /// </summary>
    protected override void ShowClassesManager()
    {
        classesView.ShowClasses();
        // On the class list, back is handed to the school controller instead of a screen of this
        // manager.
        SetIHideWindowAction(() => CardsAppSchoolController.Instance.BackButtonOnClick());
        GetClasses();
        SetInviteParentsSchoolNorlalinText();
        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanClasses);
    }

    /// <summary>
    /// Swaps the class list for the selected class's view; back then leads to HideParticularClass.
    /// </summary>
    public override void ShowParticularClass()
    {
        classesView.HideClasses();
        particularClassView.ShowClasses();
        SetIHideWindowAction(HideParticularClass);
        SetClassName();
    }

    /// <summary>
    /// Logs the Out event before SetCurrentClass(null), because the event text reads CurrentClass's
    /// id and name.
    /// </summary>
    public override void HideParticularClass()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Class",
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
        particularClassView.HideClasses();
        SetCurrentClass(null);
        ShowClassesManager();
    }
    #endregion

    #region SearchPupils
    /// <summary>
    /// Starts the pupil request first, then switches from the class view to the search view. It
    /// clears the e-mail search field and logs an In event tagged with CurrentClass.
    /// </summary>
    public override void ShowSearchPupils()
    {
        AudioManager.ClickSound();
        GetPupils();
        particularClassView.HideClasses();
        foundedPupilsView.ShowClasses();
        SetIHideWindowAction(HideSearchPupils);
        SetSearchWindowLabel();
        ClearSearchByMailField();
        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanSearchPupil, "norlalin");
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, SHOW_SEARCH_PUPILS_LOCATION,
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
    }

    /// <summary>
    /// Logs Out while CurrentClass is still set, returns to the class view and refreshes it through
    /// UpdateParticularClass.
    /// </summary>
    public override void HideSearchPupils()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, SHOW_SEARCH_PUPILS_LOCATION,
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
        foundedPupilsView.HideClasses();
        particularClassView.ShowClasses();
        UpdateParticularClass();
    }
    #endregion

    #region Results
    const string SHOW_SEARCH_PUPILS_LOCATION = "ShowSearchPupils";
    const string PUPILS_RESULTS_LOCATION = "PupilResults";
    /// <summary>
    /// Seconds between polls of the download warnings. With 120 polls a warning stays open at most
    /// about two minutes.
    /// </summary>
    const float LOADING_CONTENT_DELAY = 1f;

    /// <summary>
    /// Handles of the running polling coroutines, kept so the Hide methods can stop them early.
    /// </summary>
    Coroutine loadingPupilFilesCoroutine;
    Coroutine loadingPupilSoundsCoroutine;
    /// <summary>
    /// Result row whose details are open. GetDetailsEventDetails and UpdateViewedShowingDetails
    /// dereference it, so SetAndShowDetailsResults must have run first.
    /// </summary>
    public ResultPupilGUI ShowingDetailsGUI { get; private set; }

    public bool CheckReportInHistory(PupilWithOneResultData resultData)
    {
        return checkReportsHistory.CheckReportInHistory(resultData);
    }

    public bool CheckViewedReport(PupilWithOneResultData resultData)
    {
        return checkReportsHistory.ReportFullViewed(resultData);
    }

    public bool CheckSlideInReportViewed(PupilWithOneResultData resultData, int slidePosition)
    {
        return checkReportsHistory.CheckViewedSlide(resultData, slidePosition);
    }

    /// <summary>
    /// Replaces the class view with the pupil results screen, sets the back action and title, and
    /// logs an In event naming the student.
    /// </summary>
    public void ShowResults(long studentId, string studentName)
    {
        particularClassView.HideClasses();
        resultsView.ShowClasses();
        SetIHideWindowAction(HideResults);
        SetPupilResultsLabel(studentName);
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, PUPILS_RESULTS_LOCATION,
                            new EventDetails($"Student {studentId} ('{studentName}')"));
    }

    /// <summary>
    /// Does nothing while either download warning is visible, so the teacher cannot leave while
    /// pupil files are still being fetched.
    /// </summary>
    public void HideResults()
    {
        if (warningLoadingPupilFiles.activeSelf ||
            warningLoadingPupilSounds.activeSelf)
            return;
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, PUPILS_RESULTS_LOCATION);
        resultsView.HideClasses();
        particularClassView.ShowClasses();
        // Back from the restored class view leads to HideParticularClass, which returns to the
        // class list.
        SetIHideWindowAction(HideParticularClass);
    }

    /// <summary>
    /// Flattens server records into one row per attempt. Each PupilResultData contributes one
    /// PupilWithOneResultData for every result whose elementResults is not null. An empty pupilName
    /// or lessonName falls back to the record's name. Example: two records with three and two
    /// results, one of which has null elementResults, give four rows.
    /// </summary>
    void BuildResultsView(PupilResultData[] resultData, ClassesView view, string pupilName = "", string lessonName = "")
    {
        List<PupilWithOneResultData> resultsGUI = new();

        foreach(var data in resultData)
        {
            resultsGUI.AddRange(
                data.results.Where((ResultsWithTime res) => res.elementResults != null).Select(resultsWithTime =>
                    new PupilWithOneResultData(data.student, data.lesson, data.name, resultsWithTime,
                    string.IsNullOrEmpty(pupilName) ? data.name : pupilName, string.IsNullOrEmpty(lessonName) ? data.name : lessonName)));
        }

        // Rows are ordered newest first by result time; Cast<object> is needed because the view
        // keeps an untyped list.
        view.DataElements = resultsGUI.OrderByDescending((PupilWithOneResultData result) => result.result.time).Cast<object>().ToList();
    }

    /// <summary>
    /// Title reads the localized results text with the pupil name in guillemets, a line break, then
    /// the group text with CurrentClass's name.
    /// </summary>
    void SetPupilResultsLabel(string studentName)
    {
        resultsPupilLabel.text = LanguageControl.languagecontrol.GetbyIndex(RESULTS_MAIN_TEXT) + " «" + studentName + "» \n"
            + LanguageControl.languagecontrol.GetbyIndex(IN_GROUP) + " «" + CurrentClass.Name + "»";
    }

    /// <summary>
    /// Opens the details of one result row. The report is recorded in history first, then the
    /// lesson and its media are fetched and downloaded. Only after that are the detail rows built
    /// and the pupil's missing picture and sound files requested.
    /// </summary>
    public void SetAndShowDetailsResults(ResultPupilGUI resultGUI)
    {
        ShowingDetailsGUI = resultGUI;

        // History is written before any download, so the report is marked as opened even if later
        // loading fails.
        AddReportToHistory(ShowingDetailsGUI.ResultData);

        CardsAppLessonsController.GetLessonWithMedia(resultGUI.ResultData.lesson, (MediaLessonResponseData lesson) =>
        {
            SearchLessonsController.Instance.DownloadLessonContent(lesson, -1, () =>
            {
                ShowDetailsResults();

                List<DetailsResultGUI.DetailsResultData> resultGUIdata = new();
                List<string> pictureFiles = new();
                List<string> soundIDs = new();
                int playerElements = 0;

                // Walks the element results with i while playerElements points into the lesson's
                // objects. The pointer advances only when type and id both match. Example: objects
                // [X#1, Y#2] and results [X#1, Z#9, Y#2] pair as X#1, null, Y#2. Unmatched results
                // still get a row, with a null lesson element.
                for (int i = 0; i < resultGUI.ResultData.result.elementResults.Count; i++)
                {
                    SerializablePicturesData lessonElement = null;
                    if (playerElements < lesson.content.ObjectsInLesson.Count &&
                        lesson.content.ObjectsInLesson[playerElements].type == resultGUI.ResultData.result.elementResults[i].Type)
                    {
                        if (lesson.content.ObjectsInLesson[playerElements]._id == resultGUI.ResultData.result.elementResults[i].ID)
                        {
                            lessonElement = lesson.content.ObjectsInLesson[playerElements];

                            // For pupil slides only the last completed attempt is used; its speech
                            // and file paths are queued for the availability checks below.
                            if (resultGUI.ResultData.result.elementResults[i].Type == "PupilSlide")
                            {
                                var attempt = resultGUI.ResultData.result.elementResults[i].Attempts.LastOrDefault(attempt => attempt.Complete);
                                if (attempt != null)
                                {
                                    soundIDs.Add(attempt.SlideSpeechAnswer.ChangeAllSlashToBackSlash());
                                    pictureFiles.Add(attempt.SlideFileAnswer.ChangeAllSlashToBackSlash());
                                }
                            }

                            playerElements++;
                        }
                    }
                    resultGUIdata.Add(new DetailsResultGUI.DetailsResultData(i, resultGUI.ResultData.result.elementResults[i], lessonElement));
                }

                detailsOfResults.DataElements = resultGUIdata.Cast<object>().ToList();
                SetResultsDetailsLabel(resultGUI.ResultData.lessonName, resultGUI.ResultData.pupilName);
                // A picture is fetched only if it is non-empty, missing from the picture list
                // under its SVG name, and missing from the custom files on disk. The disk
                // comparison ignores slash characters, so differently separated paths still match.
                var downloadingFiles = pictureFiles.Where(file => !string.IsNullOrEmpty(file) &&
                                                           !PictureRepository.Instance.PictureList.Dictionary.ContainsKey(PictureRepository.ChangeExtensionToSVG(file)) &&
                                                           !PictureRepository.Instance.GetCustomFilesInHdd().Select((string pic) => pic.RemoveChars(PictureRepository.SLASHES)).Contains
                                                               (file.RemoveChars(PictureRepository.SLASHES))).ToArray();
                // A sound is fetched only if its id is non-empty and not already stored on disk.
                var downloadingSounds = soundIDs.Where(id => !string.IsNullOrEmpty(id) && !SoundResourceLoader.Instance.HasCustomResourceOnHdd(id)).ToArray();
                Debug.Log("forDownloadingFiles: " + downloadingFiles.Length.ToString());
                Debug.Log("forDownloadingSounds: " + downloadingSounds.Length.ToString());

                bool filesDownloadNotComplete = downloadingFiles.Length > 0;
                bool soundsDownloadNotComplete = downloadingSounds.Length > 0;

                // The file-polling coroutine starts only after CopyStudentFiles reports success
                // and the custom file list has been refreshed. A failure shows a message and hides
                // the warning.
                if (filesDownloadNotComplete)
                {
                    PictureRepository.Instance.CopyStudentFiles(
                        new CopyFilesRequest(resultGUI.ResultData.student, downloadingFiles),
                        () => UnSuccessLoadingStudentFiles(),
                        () =>
                        {
                            PictureRepository.Instance.GetMyCustomFiles();
                            loadingPupilFilesCoroutine = StartCoroutine(ShowLoadingPupilFilesWarning(downloadingFiles));
                        }
                        );
                }
                // Unlike files, the sound warning and its polling start before the request is
                // sent.
                if (soundsDownloadNotComplete)
                {
                    loadingPupilSoundsCoroutine = StartCoroutine(ShowLoadingPupilSoundsWarning(downloadingSounds));
                    SoundResourceLoader.Instance.GetStudentSounds(resultGUI.ResultData.student, downloadingSounds,
                            () => UnSuccessLoadingStudentSounds());
                }
            });
        }, null, null);
    }

    /// <summary>
    /// Shows the files warning and checks once per LOADING_CONTENT_DELAY whether every requested
    /// file is on disk, stopping early when all are present. Each pass rebuilds the disk list and
    /// compares paths with slashes removed.
    /// </summary>
    IEnumerator ShowLoadingPupilFilesWarning(string[] downloadingFiles)
    {
        warningLoadingPupilFiles.SetActive(true);

        for (int i = 0; i < 120; i++)
        {
            if (!downloadingFiles.Any((string file) => !PictureRepository.Instance.GetCustomFilesInHdd().Select((string pic) => pic.RemoveChars(PictureRepository.SLASHES)).Contains
                                                               (file.RemoveChars(PictureRepository.SLASHES))))
            {
                break;
            }
            yield return new CustomWaitForSecondsRealtime(LOADING_CONTENT_DELAY);
        }

        // Reached after all files arrive or after 120 polls, whichever comes first.
        HideLoadingPupilFilesWarning();
    }

    /// <summary>
    /// Shows the localized failure text and closes the sound warning, stopping its polling.
    /// </summary>
    void UnSuccessLoadingStudentSounds()
    {
        LoadingProgress.instance.RedProgramMessageShow("interface_label_937");
        HideLoadingPupilSoundsWarning();
    }

    void UnSuccessLoadingStudentFiles()
    {
        LoadingProgress.instance.RedProgramMessageShow("upload_failed");
        HideLoadingPupilFilesWarning();
    }

    /// <summary>
    /// Stops the polling coroutine, if one was started, and hides the warning. It is public, so it
    /// can also be called from outside this class.
    /// </summary>
    public void HideLoadingPupilFilesWarning()
    {
        if (loadingPupilFilesCoroutine != null)
        {
            StopCoroutine(loadingPupilFilesCoroutine);
        }
        warningLoadingPupilFiles.SetActive(false);
    }

    /// <summary>
    /// Same polling loop as for files, but checks the sound ids through SoundResourceLoader.
    /// </summary>
    IEnumerator ShowLoadingPupilSoundsWarning(string[] downloadingSounds)
    {
        warningLoadingPupilSounds.SetActive(true);

        for (int i = 0; i < 120; i++)
        {
            if (!downloadingSounds.Any((string file) => !SoundResourceLoader.Instance.HasCustomResourceOnHdd(file)))
            {
                break;
            }
            yield return new CustomWaitForSecondsRealtime(LOADING_CONTENT_DELAY);
        }

        HideLoadingPupilSoundsWarning();
    }

    public void HideLoadingPupilSoundsWarning()
    {
        if (loadingPupilSoundsCoroutine != null)
        {
            StopCoroutine(loadingPupilSoundsCoroutine);
        }
        warningLoadingPupilSounds.SetActive(false);
    }

    /// <summary>
    /// Event text naming the lesson, the pupil and the result time converted with
    /// Calendar.ConvertToServerFormat.
    /// </summary>
    string GetDetailsEventDetails()
    {
        return $"Lesson {ShowingDetailsGUI.ResultData.lesson} ('{ShowingDetailsGUI.ResultData.lessonName}') " +
                            $"for pupil {ShowingDetailsGUI.ResultData.student} ('{ShowingDetailsGUI.ResultData.pupilName}') " +
                            $"at {Calendar.ConvertToServerFormat(ShowingDetailsGUI.ResultData.result.time)}";
    }

    /// <summary>
    /// Shows the details list and logs an In event; it is also called again when a lesson element
    /// opened over the details is closed.
    /// </summary>
    void ShowDetailsResults()
    {
        detailsOfResults.ShowClasses();
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "DetailsResults",
                            new EventDetails(GetDetailsEventDetails()));
    }
    void HideDetailsResults()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "DetailsResults",
                            new EventDetails(GetDetailsEventDetails()));
        detailsOfResults.HideClasses();
    }

    /// <summary>
    /// Title combines the localized details text, the lesson name, the "for pupil" text and the
    /// pupil name.
    /// </summary>
    void SetResultsDetailsLabel(string lessonName, string pupilName)
    {
        detailsOfResultsLabel.text = LanguageControl.languagecontrol.GetbyIndex(RESULTS_DETAILS_MAIN_TEXT) + " «" + lessonName + "» "
            + LanguageControl.languagecontrol.GetbyIndex(FOR_PUPIL) + " «" + pupilName + "»";
    }

    /// <summary>
    /// Records a report in history with one entry per element result. Non-slide elements get a
    /// placeholder. Pupil slides get their id and a flag that is true when no attempt was
    /// completed.
    /// </summary>
    public void AddReportToHistory(PupilWithOneResultData resultData)
    {
        checkReportsHistory.AddReport(resultData.student, resultData.lesson, resultData.result.time,
            resultData.result.elementResults.Select((LessonPlayerController.PassedElementData element) =>
            (element.Type != "PupilSlide") ?
            CheckReportsHistory.ViewedPupilSlide.CreateNotSlideElement() : new CheckReportsHistory.ViewedPupilSlide(element.ID,
                                    !element.Attempts.Any((LessonPlayerController.CompleteElementData attempt) => attempt.Complete))).ToList());
    }

    public void SlideViewedInReport(PupilWithOneResultData resultData, int slidePosition)
    {
        checkReportsHistory.ViewedSlide(resultData, slidePosition);
    }

    /// <summary>
    /// Asks the open row to refresh its result and viewed marker after slides have been marked as
    /// viewed.
    /// </summary>
    public void UpdateViewedShowingDetails()
    {
        ShowingDetailsGUI.UpdateResultAndViewedMarker();
    }
    #endregion

    #region LessonResults
    const string LESSONS_RESULTS_LOCATION = "LessonResults";
    /// <summary>
    /// Logs an In event for the lesson and swaps the schedule for the lesson results screen; back
    /// then leads to HideLessonResults.
    /// </summary>
    public void ShowLessonResults(long lessonId, string lesson)
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, LESSONS_RESULTS_LOCATION,
                            new EventDetails($"Lesson {lessonId} ('{lesson}')"));
        scheduleView.HideClasses();
        lessonResultsView.ShowClasses();
        SetIHideWindowAction(HideLessonResults);
        SetLessonResultsLabel(lesson);
    }

    /// <summary>
    /// Blocked while a download warning is visible. It returns to the schedule and sets back to
    /// HideSchedule.
    /// </summary>
    public void HideLessonResults()
    {
        if (warningLoadingPupilFiles.activeSelf ||
            warningLoadingPupilSounds.activeSelf)
            return;
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, LESSONS_RESULTS_LOCATION);
        lessonResultsView.HideClasses();
        scheduleView.ShowClasses();
        SetIHideWindowAction(HideSchedule);
    }

    void SetLessonResultsLabel(string lesson)
    {
        lessonResultsPupilLabel.text = LanguageControl.languagecontrol.GetbyIndex(LESSON_RESULTS_MAIN_TEXT) + " «" + lesson + "» ";
    }
    #endregion

    #region Schedule

    /// <summary>
    /// Number of rows currently in the schedule view, not a value read from the server.
    /// </summary>
    public long LessonInClassCount => scheduleView.DataElements.Count;

    /// <summary>
    /// Logs an In event tagged with CurrentClass, so CurrentClass must be set. It swaps the class
    /// list for the schedule, sets back to HideSchedule and fills the title.
    /// </summary>
    public void ShowSchedule()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "Schedule",
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
        classesView.HideClasses();
        scheduleView.ShowClasses();
        SetIHideWindowAction(HideSchedule);
        SetScheduleMainLabel();
        CardsAppSchoolController.Instance.PlayAudioHelp(AudioHelpPlaces.LanlevanSchedule, "norlalin");
    }

    /// <summary>
    /// Logs Out while CurrentClass is still set, then clears it and returns to the class list.
    /// </summary>
    public void HideSchedule()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Schedule",
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
        scheduleView.HideClasses();
        SetCurrentClass(null);
        ShowClassesManager();
    }

    void SetScheduleMainLabel()
    {
        scheduleWindowLabel.text = LanguageControl.languagecontrol.GetbyIndex(SCHEDULE_WINDOW_MAIN_LABEL) + " " + CurrentClass.Name;
    }

    /// <summary>
    /// Orders lessons descending with ClassScheduleDataComparator, puts the result in the view and
    /// returns the same sorted list through sortClasses.
    /// </summary>
    void SetClassSchedule(List<ClassScheduleData> classData, out List<ClassScheduleData> sortClasses)
    {
        sortClasses = classData.OrderByDescending((ClassScheduleData lesson) => lesson,
            new ClassScheduleDataComparator()).ToList();

        scheduleView.DataElements = sortClasses.Cast<object>().ToList();
    }

    /// <summary>
    /// Leaves the schedule, logging Out and hiding it, and opens the lesson search for this
    /// manager. CurrentClass stays set, so AddLessonToClass can still read its id.
    /// </summary>
    public void ShowLessonsForClasses()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "Schedule",
                            new EventDetails($"Class {CurrentClass.ID} ('{CurrentClass.Name}')"));
        scheduleView.HideClasses();
        CardsAppSchoolController.Instance.HidePreviousWindow();
        SearchLessonsController.Instance.ShowLessonsForClassesManager();
    }

    public void ReturnFromSchedule()
    {
        ShowSchedule();
    }

    void UpdateScheduleFromServer()
    {
        GetSchedule(CurrentClass);
    }
    #endregion

    #region MoveLessons
    /// <summary>
    /// Raises one lesson a place locally, then sends the new order. If there is no connection, the
    /// undo callback moves it back down. The page is saved before the view's list is replaced and
    /// restored afterwards.
    /// </summary>
    public void MoveToTopLesson(ClassScheduleData lesson)
    {
        int currentSchedulePage = scheduleView.CurrentPage;

        LocalMoveToTop(lesson, out var lessons);

        MoveLessons(new MoveLessonRequest(lesson.classId,
                        lessons.Select((ClassScheduleData element) => element.id).Reverse().ToArray()), () => LocalMoveToEnd(lesson, out var _));

        scheduleView.GoToPage(currentSchedulePage);
    }

    public void MoveToEndLesson(ClassScheduleData lesson)
    {
        int currentSchedulePage = scheduleView.CurrentPage;

        LocalMoveToEnd(lesson, out var lessons);

        MoveLessons(new MoveLessonRequest(lesson.classId,
                        lessons.Select((ClassScheduleData element) => element.id).Reverse().ToArray()), () => LocalMoveToTop(lesson, out var _));

        scheduleView.GoToPage(currentSchedulePage);
    }

    /// <summary>
    /// Exchanges position values between the lesson and the lesson one position above it, then
    /// re-sorts. Example: lesson at 3 and neighbour at 4 become 4 and 3. Rows are found by
    /// position, not id, so positions must be unique. A lesson with no neighbour at position+1
    /// makes FindIndex return -1 and the indexer throws.
    /// </summary>
    void LocalMoveToTop(ClassScheduleData lesson, out List<ClassScheduleData> lessons)
    {
        lessons = scheduleView.DataElements.Cast<ClassScheduleData>().ToList();

        int index = lessons.FindIndex((ClassScheduleData les) => les.position == lesson.position);
        int indexUp = lessons.FindIndex((ClassScheduleData les) => les.position == (lesson.position + 1));
        // Positions are changed through the list indexer, so the edit acts on the objects stored
        // in the view's list.
        lessons[indexUp].position--;
        lessons[index].position++;

        SetClassSchedule(lessons, out lessons);
    }

    /// <summary>
    /// Mirror of LocalMoveToTop: exchanges positions with the lesson at position-1, then re-sorts.
    /// For example 3 and 2 become 2 and 3.
    /// </summary>
    void LocalMoveToEnd(ClassScheduleData lesson, out List<ClassScheduleData> lessons)
    {
        lessons = scheduleView.DataElements.Cast<ClassScheduleData>().ToList();

        int index = lessons.FindIndex((ClassScheduleData les) => les.position == lesson.position);
        int indexDown = lessons.FindIndex((ClassScheduleData les) => les.position == (lesson.position - 1));
        lessons[index].position--;
        lessons[indexDown].position++;

        SetClassSchedule(lessons, out lessons);
    }
    #endregion

    #region Calendar
    void SetCalendarClassName()
    {
        classNameCalendar.text = CurrentClass.Name;
    }

    void SetCalendarLessonLabel(string lesson)
    {
        lessonLabelCalendar.text = CALENDAR_LESSON_LABEL.GetLocalization() + " «" + lesson + "»";
    }

    /// <summary>
    /// Callback from the screen that opened the calendar; cleared on every hide, so a stale
    /// callback is never run.
    /// </summary>
    System.Action<System.DateTime> setTimeFromCalendar;
    /// <summary>
    /// Stores the callback, fills the class and lesson labels, and opens the calendar at
    /// installedTime. isEndTimeMode is passed through to the calendar unchanged.
    /// </summary>
    public void ShowCalendar(System.Action<System.DateTime> setTimeCallback, string lessonName,
        System.DateTime installedTime, bool isEndTimeMode = false)
    {
        setTimeFromCalendar = setTimeCallback;
        SetCalendarClassName();
        SetCalendarLessonLabel(lessonName);

        calendar.ShowCalendarWithInputTime(installedTime, isEndTimeMode);
    }

    public void HideCalendar()
    {
        setTimeFromCalendar = null;
        calendar.HideCalendar();
    }

    /// <summary>
    /// Passes the picked time to the stored callback, if any, then closes the calendar.
    /// </summary>
    public void SetSelectedTimeForLesson()
    {
        setTimeFromCalendar?.Invoke(calendar.SelectedTime);
        HideCalendar();
    }

    /// <summary>
    /// Same as SetSelectedTimeForLesson, but passes the calendar's EndlessTime value.
    /// </summary>
    public void SetEndlessTimeForLesson()
    {
        setTimeFromCalendar?.Invoke(calendar.EndlessTime);
        HideCalendar();
    }
    #endregion

    #region Additional canvas opening/closing

    /// <summary>
    /// Must run before HideMainManagerObject is first used, or ShowMainManagerObject would later
    /// restore -1.
    /// </summary>
    void CacheStartCanvasOrders()
    {
        startOrderMainCanvas = managerMainCanvas.sortingOrder;
        startOrderMainBackground = managerMainBackSprite.sortingOrder;
    }

    void ShowMainManagerObject()
    {
        managerMainCanvas.sortingOrder = startOrderMainCanvas;
        managerMainBackSprite.sortingOrder = startOrderMainBackground;
    }

    /// <summary>
    /// Sorting order -1 puts the main canvas and background behind other content while a lesson
    /// element is shown.
    /// </summary>
    void HideMainManagerObject()
    {
        managerMainCanvas.sortingOrder = -1;
        managerMainBackSprite.sortingOrder = -1;
    }

    /// <summary>
    /// Restores the manager's layers and reopens the details list.
    /// </summary>
    public void ShowLessonElementInDetails()
    {
        ShowMainManagerObject();
        ShowDetailsResults();
    }

    /// <summary>
    /// Lowers the manager's layers and logs Out of the details before hiding them.
    /// </summary>
    public void HideLessonElementInDetails()
    {
        HideMainManagerObject();
        HideDetailsResults();
    }
    #endregion

    public void ShowInviteParentsWindows(bool show)
    {
        inviteParents.SetActive(show);
    }

    /// <summary>
    /// Copies the text currently in the invite label, which ShowClassesManager fills.
    /// </summary>
    public void CopySchoolNorlalinText()
    {
        schoolNorlalinInviteText.text.CopyToClipboard();
    }

    /// <summary>
    /// Joins five localized entries, separated by blank lines: the download text, two store
    /// entries, the registration text and a video entry.
    /// </summary>
    void SetInviteParentsSchoolNorlalinText()
    {
        schoolNorlalinInviteText.text = LanguageControl.languagecontrol.GetbyIndex(DOWNLOAD_SCHOOL_NORLALIN) + "\n\n" +
            LanguageControl.languagecontrol.GetbyIndex(NORLALIN_SCHOOL_ANDROID_LINK) + "\n\n" +
            LanguageControl.languagecontrol.GetbyIndex(NORLALIN_SCHOOL_RUSTORE_LINK) + "\n\n" +
            LanguageControl.languagecontrol.GetbyIndex(REG_PUPIL_TO_SCHOOL) + "\n\n" +
            LanguageControl.languagecontrol.GetbyIndex(NORLALIN_SCHOOL_RUTUBE_LINK);
    }
    #region QR Code window
    /// <summary>
    /// Side length in pixels requested from QRCodeGenerator.Encode.
    /// </summary>
    const int QR_CODE_SIDE_SIZE = 1024;
    /// <summary>
    /// Null until GenerateQRCode runs; SaveQRCode and PrintQRCode read it, so the window must have
    /// been opened first.
    /// </summary>
    Texture2D qrCode;

    /// <summary>
    /// The code is generated anew every time the window is opened, before it becomes visible.
    /// </summary>
    public void ShowQRCodeWindow(bool show)
    {
        if (show)
        {
            GenerateQRCode();
        }
        qrCodeWindow.SetActive(show);
    }

    void GenerateQRCode()
    {
        // Combines the school data without the username with the teacher name of the
        // offline-license worker, or an empty name when no worker is set.
        SchoolQRCodeData schoolQRCodeData = new SchoolQRCodeData(SchoolDataController.Instance.SchoolData.GetDataWithoutUsername(),
            string.IsNullOrEmpty(Authorization.OfflineLicenseController.Worker) ? "" : TeachersController.Instance.GetTeacherName(Authorization.OfflineLicenseController.Worker));
        // The data is serialized with JsonUtility, encoded as UTF-8 bytes and turned into Base64
        // text, and that text is encoded into a square texture.
        qrCode = QRCodeGenerator.Encode(System.Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonUtility.ToJson(schoolQRCodeData))), QR_CODE_SIDE_SIZE);
        qrCodeImage.texture = qrCode;
    }

    public void SaveQRCode()
    {
        // Encodes the texture as PNG and hands the bytes to the save dialog with a .png extension.
        FileExplorerManager.Instance.ShowSaveExplorer(qrCode.EncodeToPNG(), ".png");
    }

    /// <summary>
    /// Writes the PNG to QrCode.png in persistent data, replacing any earlier file, then sends that
    /// file to the printer.
    /// </summary>
    public void PrintQRCode()
    {
        string pathForPDF = Application.persistentDataPath + "/" + QR_CODE_FILENAME + ".png";
        FileBrowserHelpers.WriteBytesToFile(pathForPDF, qrCode.EncodeToPNG());
        Printer.PrintFile(pathForPDF);
    }

    #endregion
}
