/*
 * Keeps the pupil schedule for this device. After the base class reports the pupils, it fetches
 * the schedule and keeps only lessons that are still available. It moves each lesson into the
 * schedule view once its start time comes, using the time from TimeChecker. Lessons due within a
 * minute go to a coroutine that waits and then inserts them; lessons already due are flagged at
 * once. Completion reports and Firebase schedule changes edit the same RelevantLessonData list,
 * then rebuild the view and the lesson-button notification. It also drives the show-pupils button,
 * registration prompts, audio hints and the download state of scheduled lessons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PupilsManager : PupilManagerBase
{
    [SerializeField]
    private Button showPupilsBut;
    [Header("Lesson by schedule")]
    [SerializeField]
    private ClassesView lessonByScheduleView;
    [SerializeField]
    private SwipeDetector scheduleSwipeDetector;

    /// <summary>
    /// Holds every scheduled lesson that is still available. An entry's RelevantLesson flag marks
    /// it as due, and only flagged entries reach the view.
    /// </summary>
    public List<RelevantLessonData> RelevantLessonData { get; private set; } = new List<RelevantLessonData>();

    public List<LessonForPupil> DownloadedLessons { get; private set; } = 
        new List<LessonForPupil>();
    /// <summary>
    /// The event starts with an empty handler, so it can be raised with no subscribers.
    /// </summary>
    public event Action<MediaLessonResponseData, LessonForPupilState> LessonForPupilEvent = (data, state) => { };
    
    public class LessonForPupil
    {
        public LessonForPupil(MediaLessonResponseData lessonResponseData, LessonForPupilState state)
        {
            Lesson = lessonResponseData;
            State = state;
        }

        public MediaLessonResponseData Lesson { get; }

        public LessonForPupilState State { get; private set; }

        public void SetState(LessonForPupilState state) => State = state;

        /// <summary>
        /// Equality and hash both use only the lesson id, so two entries for the same lesson count
        /// as equal whatever their state.
        /// </summary>
        public override int GetHashCode() => Lesson.id.GetHashCode();

        public override bool Equals(object obj)
        {
            if(obj == null) return false;
            return obj is LessonForPupil lesson ? (Lesson.id == lesson.Lesson.id) : false;
        }
    }

    public enum LessonForPupilState
    {
        Loading,
        Loaded
    }
    
    private const string GET_SCHEDULE = "/game/students/schedule";
    private const string SEARCH_WINDOW_HELP = "audio_help_19";
    private const string START_LESSON_HELP = "audio_help_20";
    private const string REG_PUPIL_HELP = "interface_speech_123";
    
    public static PupilsManager Instance { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        // The first instance becomes the shared one, and any later copy destroys its whole
        // GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    protected override void Start()
    {
        base.Start();
        SetSwipesActions();
    }

    public override void SetClickActionShowButton(bool internetConnect)
    {
        showPupilsBut.interactable = internetConnect;

        noInternetPoint.SetActive(!showPupilsBut.interactable);
                
        if (!showPupilsBut.interactable)
            return;
        
        // Old listeners are removed first so that repeated calls do not stack handlers.
        showPupilsBut.onClick.RemoveAllListeners();

        // With a null pupil list this test is false, so the button takes the registration path.
        if (pupilsView.DataElements?.Count > 0)
        {
            showPupilsBut.onClick.AddListener(() => 
            {
                pupilsView.ShowClasses();
            });
            
            SetTextShowButton(true);
        }
        else
        {
            showPupilsBut.onClick.AddListener(()=> 
            {
                PlayRegPupilAudioHelp(null);
                ShowPupilRegistration();
            });
            
            SetTextShowButton(false);
        }
    }

    public void CheckingHavePupilsOtherShowRegWindow()
    {
        // Does nothing until the quest stage has passed the final tutorial stage.
        if (QuestController.Instance.Stage <= ContentController.Instance.GetFinatalStageTutorial)
            return;
        
        // Only a loaded but empty pupil list opens registration; a null list does not.
        if (pupilsView.DataElements?.Count == 0 && ContentController.Instance.DecksShowed)
        {
            PlayRegPupilAudioHelp(()=> QuestController.ShutUpEveryoneNPC());
            ShowPupilRegistration();
        }
    }

    /// <summary>
    /// fromStart marks the first load after the pupils arrive: it creates notifications, links
    /// Firebase and may open registration. successCallback runs after the new data is stored and
    /// before the registration check. Without a connection, or on an error response, only
    /// notSuccessCallback runs.
    /// </summary>
    private void GetSchedule(bool fromStart, Action successCallback, Action notSuccessCallback)
    {
        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Schedule not loaded. Not internet connection.");
                notSuccessCallback?.Invoke();
                return;
            }

            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<SchedulePupilsResponse>(GET_SCHEDULE, Statistics.HttpMethod.GET, response =>
                {
                    SetScheduleData(response.data.Select(data => new RelevantLessonData(data)), fromStart);
                    
                    successCallback?.Invoke();

                    if(fromStart)
                        CheckingHavePupilsOtherShowRegWindow();
                },
                (responseObj, status) =>
                {
                    // Details are logged only when the server sent a well-formed error. Any other
                    // failure just calls notSuccessCallback.
                    if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                    {
                        Debug.LogError("Not schedule pupils details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                    }
                    
                    notSuccessCallback?.Invoke();
                }), resp => new SchedulePupilsResponse((JObject)JsonConvert.DeserializeObject(resp)));
        },null);
    }

    protected override void OnGotPupils(GetPupilsResponse response)
    {
        base.OnGotPupils(response);
        
        GetSchedule(true, null, null);
    }

    /// <summary>
    /// Skips entries that are already flagged and removes unavailable ones. A lesson starting
    /// within one second, or already started, is flagged at once; one starting within a minute gets
    /// a coroutine. Example: for lessons at -5 min, +30 s and +10 min, the first is flagged now,
    /// the second after 30 s, and the third stays unflagged.
    /// </summary>
    private void CheckRelevantLessons(DateTime currentDateTime)
    {
        if (RelevantLessonData.Count < 1)
            return;
        
        (bool needUpdateView, bool haveAllComplete) updateView = (false, true);
        
        DateTime currentTimeDateTime = TimeChecker.ConvertUtcTimeToLocalZone(currentDateTime);
        
        List<int> removeFromRelatedLesson = new List<int>();
        
        for (int i = 0; i < RelevantLessonData.Count; i++)
        {
            if (RelevantLessonData[i].RelevantLesson)
                continue;

            // Indices are collected in ascending order and removed after the loop, so the loop's
            // own indices stay valid.
            if (!IsAvailableLesson(RelevantLessonData[i], currentTimeDateTime))
            {
                removeFromRelatedLesson.Add(i);
                continue;
            }
            
            var timeBeforeLesson = RelevantLessonData[i].Data.time.Subtract(currentTimeDateTime);
            if (timeBeforeLesson < TimeChecker.oneSecond)
            {
                Debug.Log("One second before lesson: " + RelevantLessonData[i].Data.lesson);

                RelevantLessonData[i].SetRelevantLesson(true);
                updateView = (true, updateView.haveAllComplete && RelevantLessonData[i].Data.completed);
            }
            else if (timeBeforeLesson < TimeChecker.oneMinute)
            {
                Debug.Log("Seconds before lesson: " + timeBeforeLesson.Seconds + " lesson: " + RelevantLessonData[i].Data.lesson);
                // Seconds is only the seconds part of the span, but here it equals the whole span
                // because the span is under a minute.
                StartCoroutine(AddRelevantLessonToView(Convert.ToSingle(timeBeforeLesson.Seconds), RelevantLessonData[i].Data));
            }
        }
        
        RemoveFromRelevantLesson(removeFromRelatedLesson);
        
        if (!updateView.needUpdateView)
            return;
        
        UpdateRelevantView();

        // The schedule window opens only if a newly flagged lesson is not yet completed.
        if (!updateView.haveAllComplete)
        {
            ShowRelevantLessons();
        }
    }

    /// <summary>
    /// A lesson with an invalid start time is never available. Otherwise it is available while its
    /// end time is still ahead of local time, or always when its end date equals TimeChecker's
    /// default schedule date.
    /// </summary>
    private bool IsAvailableLesson(RelevantLessonData lesson, DateTime timeInMyTimeZone)
    {
        if (!TimeChecker.TimeCorrect(lesson.Data.time))
            return false;
        
        var span = lesson.Data.settings.EndTime.Subtract(timeInMyTimeZone);
        bool forever = lesson.Data.settings.EndTime.Date == TimeChecker.DateTimeForScheduleDefault.Date;
            
        return span.TotalMilliseconds > 0 | forever;
    }

    private void SetScheduleData(IEnumerable<RelevantLessonData> responseData, bool fromStart)
    {
        // OrderBy puts false keys before true ones and keeps server order within each group. So
        // lessons completed with a non-partial last completion come first. Last() is only reached
        // for completed lessons because of the short-circuit.
        RelevantLessonData = new List<RelevantLessonData>(responseData.OrderBy(data => !data.Data.completed || data.Data.completions.Last().partial));
        
        // The callback runs only after TimeChecker has confirmed the time. The relevance check
        // then uses the last server time.
        TimeChecker.CheckCorrectTimeOtherLink(()=>
        {
            if (fromStart)
            {
                ContentController.Instance.CreateNotificationForLesson();
                LinkFirebase();
            }
            
            CheckRelevantLessons(TimeChecker.LastTimeFromServerWithTicks);
            
        });
    }

    /// <summary>
    /// Reloads the schedule after a push message. Notifications are rebuilt when the schedule is
    /// not empty. LinkFirebase is called for the class only if no lesson of that class came back,
    /// which includes an empty schedule.
    /// </summary>
    public void UpdateScheduleAfterFBMessage(long classId)
    {
        GetSchedule(false,()=>
        {
            if (RelevantLessonData != null && RelevantLessonData.Count > 0)
            {
                ContentController.Instance.RebuildLessonNotification();
                
                if(RelevantLessonData.Any(data => data.Data.classId == classId))
                    return;
            }
            
            LinkFirebase(new [] {classId});
        }, null);
    }

    /// <summary>
    /// The completion event is logged even when no scheduled entry matches. Every entry for this
    /// lesson and pupil, in any class, is marked completed and gets the new completion, then the
    /// view is rebuilt.
    /// </summary>
    public void SetCompleteLesson(long lesson, long student, bool partial, List<LessonPlayerController.PassedElementData> elementsResults)
    {
        var completeLessons = RelevantLessonData.FindAll(data => data.Data.lesson == lesson && data.Data.student == student);

        SentCompletedLessonEvent(lesson, student, partial);
        
        if (completeLessons.Count < 1)
        {
            return;   
        }
        
        completeLessons.ForEach(data => { data.Data.completed = true; });
        completeLessons.ForEach(data => { data.Data.AddNewCompletions(elementsResults, partial); });
        
        UpdateRelevantView();
    }

    private void SentCompletedLessonEvent(long lesson, long student, bool partial)
    {
        var pupil = GetPupilOrDefault(student);
        EventDetails eventDetails = new EventDetails($"Pupil: {pupil.ID} with name: {pupil.Name}." + (partial? $" Partially passed the lesson: {lesson}" : $" Completely passed the lesson: {lesson}"));
        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonCompletedByPupil, PUPILS_LOCATION, eventDetails);
    }

    /// <summary>
    /// If no entry matches this lesson and class, the schedule is fetched again and callback runs
    /// only if that fetch succeeds; on failure it is never invoked. If entries match, they get the
    /// new time and callback runs at once.
    /// </summary>
    public void UpdateLessonFromFirebase(long lesson, long classId, string newTime, Action callback)
    {
        Debug.Log($"Update schedule for lesson: {lesson} in class: {classId} new Time: {newTime}");
        
        Debug.Log($"RelevantLesson not null. Count: {RelevantLessonData.Count}");
            
        var relevantLessons = RelevantLessonData.FindAll(data => data.Data?.lesson == lesson && data.Data?.classId == classId);
            
        if (relevantLessons.Count < 1)
        {
            Debug.Log("Not found relevant lesson. Try update schedule");
            GetSchedule(false,()=>
            {
                UpdateRelevantView();
                callback();
            }, null);
            return;
        }
            
        relevantLessons.ForEach(data=>data.Data?.UpdateTime(newTime));
        UpdateRelevantView();
        callback();
    }

    /// <summary>
    /// Each class id is passed only once, even when several lessons share it.
    /// </summary>
    private void LinkFirebase()
    {
        LinkFirebase(RelevantLessonData.Select(schedule => schedule.Data.classId).Distinct().ToArray());
    }

    private void LinkFirebase(long[] classes)
    {
    }

    public void ShowRelevantLessons()
    {
        if(ContentController.Instance.DecksShowed)
        {
            QuestController.Instance.HideQuestJournal();
            SearchLessonById.Instance.ShowAllLessonView();
        }
    }

    /// <summary>
    /// New lessons go to the front of the list. Assigning the list back to the property is the same
    /// rebuild pattern PupilsView uses.
    /// </summary>
    public void AddRelevantLessonToView(ScheduleResponseData lesson)
    {
        Debug.Log($"Add relevant lesson to view: {lesson.lesson} student: {lesson.student} in class: {lesson.classId}");
        
        lessonByScheduleView.DataElements.Insert(0, lesson);
        lessonByScheduleView.DataElements = lessonByScheduleView.DataElements;
        
        ManageGoToLessonButton(true);
    }

    /// <summary>
    /// The entry is flagged before the wait, so a check during the delay skips it and starts no
    /// second coroutine. WaitForSecondsRealtime ignores Time.timeScale.
    /// </summary>
    private IEnumerator AddRelevantLessonToView(float delay, ScheduleResponseData lesson)
    {
        Debug.Log($"Set in true relevant lesson: {lesson.lesson} student: {lesson.student} in class: {lesson.classId}");
        RelevantLessonData.First(data => data.Data.lesson == lesson.lesson && data.Data.student == lesson.student && data.Data.classId == lesson.classId).SetRelevantLesson(true);

        yield return new WaitForSecondsRealtime(delay);
        AddRelevantLessonToView(lesson);
            
        ShowRelevantLessons();
    }

    /// <summary>
    /// removes holds ascending indices, and each removal shifts later items down by one, so i is
    /// subtracted. Example: [1, 3] removes index 1, then index 2, which was originally index 3.
    /// </summary>
    private void RemoveFromRelevantLesson(List<int> removes)
    {
        for (int i = 0; i < removes.Count; i++)
        {
            RelevantLessonData.RemoveAt(removes[i] - i);
        }
    }

    /// <summary>
    /// Shows only flagged lessons whose pupil is still available, with incomplete or partly
    /// completed lessons first. The notification is forced on while any flagged lesson is not
    /// completed.
    /// </summary>
    protected override void UpdateRelevantView()
    {
        lessonByScheduleView.DataElements = RelevantLessonData
            .Where(data => data.RelevantLesson && AvailablePupils.Any(student => student.ID == data.Data.student))
            .Select(data => data.Data)
            .OrderBy(data => data.completed && !data.completions.Last().partial).Cast<object>().ToList();
        
        ManageGoToLessonButton(RelevantLessonData.Where(data => data.RelevantLesson).Any(data => !data.Data.completed));
    }

    /// <summary>
    /// When forced, hides the all-complete marker and shows the notification. Otherwise it checks
    /// lessons that started within the last day, up to one second ahead. haveNotCompleteLessons is
    /// true when all of those are completed. Example: three in the window with two completed gives
    /// no marker and a notification; an empty window turns both off.
    /// </summary>
    private void ManageGoToLessonButton(bool forceShowNotification)
    {
        if (forceShowNotification)
        {
            ContentController.Instance.ShowCompleteAllLessonsMarker(false);
            ContentController.Instance.LessonButtonNotification(true, false);
            return;   
        }
        
        var currentTime = TimeChecker.LastTimeFromServerByTimeZone;
        var availableLessons = RelevantLessonData.Where(lesson => lesson.Data.time > currentTime.AddDays(-1) && lesson.Data.time < currentTime.AddSeconds(1));
        var haveNotCompleteLessons = availableLessons.All(lesson => lesson.Data.completed);
        ContentController.Instance.ShowCompleteAllLessonsMarker(availableLessons.Count() > 0 & haveNotCompleteLessons);
        ContentController.Instance.LessonButtonNotification(availableLessons.Count() > 0 && !haveNotCompleteLessons, false);
    }

    /// <summary>
    /// True when the view or the schedule is null or empty. Otherwise true only if every flagged
    /// lesson is completed.
    /// </summary>
    public bool NotFoundNotCompleteLessons => lessonByScheduleView.DataElements != null 
            && lessonByScheduleView.DataElements.Count >= 1 
            && RelevantLessonData.Count >= 1
            ? RelevantLessonData.Where(data => data.RelevantLesson).All(data => data.Data.completed) : true;

    /// <summary>
    /// Picks the search-window hint when no incomplete lesson is left, else the start-lesson hint.
    /// After playback, NPC speech is stopped and afterGetSpeech runs.
    /// </summary>
    public void PlayScheduleAudioHelp(bool notFoundNotCompleteLesson, Action afterGetSpeech)
    {
        var helpCode = notFoundNotCompleteLesson ? SEARCH_WINDOW_HELP : START_LESSON_HELP;
        SpeechCashe.speechCashe.Play(helpCode,(_)=>
        {
            QuestController.ShutUpEveryoneNPC();
            afterGetSpeech?.Invoke();
        }, null);
    }
    
    private void PlayRegPupilAudioHelp(Action afterGetSpeech)
    {
        SpeechCashe.speechCashe.Play(REG_PUPIL_HELP, (len) =>
        {
            afterGetSpeech?.Invoke();
        }, null);
    }
    
    protected void SetSwipesActions()
    {
        // Swipes on the schedule area page the schedule view back and forward.
        SwipeDetector.SetRightLeftSwipe(scheduleSwipeDetector, lessonByScheduleView.PrevPage, lessonByScheduleView.NextPage);
    }

    /// <summary>
    /// Records the lesson as Loading and raises the event. DownloadedLessonFromSchedule later looks
    /// this entry up by the same lesson id.
    /// </summary>
    public void AddDownloadableLessonFromSchedule(MediaLessonResponseData lesson)
    {
        DownloadedLessons.Add(new LessonForPupil(lesson, LessonForPupilState.Loading));
        
        LessonForPupilEvent(lesson, LessonForPupilState.Loading);
    }

    /// <summary>
    /// Expects an entry added earlier by AddDownloadableLessonFromSchedule for this id.
    /// </summary>
    public void DownloadedLessonFromSchedule(MediaLessonResponseData lesson)
    {
        DownloadedLessons.Find(les => les.Lesson.id == lesson.id).SetState(LessonForPupilState.Loaded);
        
        LessonForPupilEvent(lesson, LessonForPupilState.Loaded);
    }
}
