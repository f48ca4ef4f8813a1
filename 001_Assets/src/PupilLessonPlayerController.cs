/*
 * Runs a lesson for a pupil on top of the shared lesson player. StartLesson builds a deferred
 * start action, which runs at once or, when an intro is shown, waits for a StartCurrentLesson
 * call. StopLesson lays out and scores the report window, then sends progress to the server. Every
 * report first passes ValidateAndSaveReport, which records history and refuses empty, repeated or
 * second anonymous reports before the HTTP PUT. After a successful send, the element results are
 * kept in lastReportData so an identical later report is skipped. The request classes at the end
 * are the JSON shapes of these reports, and each can be rebuilt from a JObject.
 */
using Assets.Scripts.Quests;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PupilLessonPlayerController : LessonPlayerController
{
    /// <summary>
    /// Ids of lessons already reported this run with no student (id below zero); a second anonymous
    /// report for the same lesson is refused.
    /// </summary>
    List<long> anonimReportLessonIds = new List<long>();

    [Header("Pupil lesson player")]
    [SerializeField] LessonHistory lessonHistory;
    [SerializeField] GameObject confetti;
    [SerializeField] GameObject halfConfetti;
    [SerializeField] List<GameObject> exitLessonButs;

    [Header("Report window")]
    [SerializeField] GameObject retryLesson;
    [SerializeField] GameObject okButton;
    [SerializeField] GameObject okStopButton;
    [SerializeField] GameObject returnToLessonButton;
    [SerializeField] GameObject confirmExitText;
    [SerializeField] Text norlalinStoryCompleteText;
    [SerializeField] GameObject norlalinStoryCompleteWindow;

    [SerializeField] List<ReportCardReward> reportCardRewards;
    [SerializeField] List<DeckImage> deckImagesDecoration;

    /// <summary>
    /// Element results from the last report the server accepted while the lesson was playing and
    /// the report window was closed; StopLesson clears it.
    /// </summary>
    List<LessonPlayerController.PassedElementData> lastReportData;

    public List<CardsAppLessonData> LessonsHistory => lessonHistory.Lessons;

    public List<ReportLessonRequest> LessonsResults => lessonHistory.LessonResults;

    /// <summary>
    /// Hides the base Instance; the as-cast gives null when the registered instance is another
    /// subclass.
    /// </summary>
    public static new PupilLessonPlayerController Instance => LessonPlayerController.Instance as PupilLessonPlayerController;

    /// <summary>
    /// Set by StartLesson with everything captured; run directly, or later by StartCurrentLesson
    /// when an intro was shown first.
    /// </summary>
    Action StartCurrentLessonAction;

    /// <summary>
    /// First instance registers itself as the shared Instance; any later one destroys its own
    /// GameObject.
    /// </summary>
    protected override void Awake()
    {
        var prevInstance = LessonPlayerController.Instance;
        if (prevInstance == null)
            LessonPlayerController.Instance = this;
        else
            GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Pausing the app during a lesson sends a partial report, except while FileExplorerManager
    /// reports its explorer as shown.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause == true && PlayingLesson != null && FileExplorerManager.Instance.ShowedFileExplorer == false)
            ReportLessonOnServerFromSchedule(true);
    }

    /// <summary>
    /// A completed lesson goes through HidePlayerWindow(false), so it is stopped and reported as
    /// non-partial.
    /// </summary>
    public override bool CheckCompleteLessonAndReport()
    {
        if (currentLessonPlayer.CompleteLesson == true)
        {
            HidePlayerWindow(false);
            return true;
        }
        return false;
    }

    public override void StartCurrentLesson()
    {
        StartCurrentLessonAction?.Invoke();
    }

    public override void StartLesson(CardsAppLessonData lesson, List<PassedElementData> progress, long student = -1)
    {
        if (lesson == null)
        {
            Debug.LogError("Not starting player: lesson null");
            return;
        }
        
        // A lesson with no objects is ignored silently, unlike a null lesson, which logs an error.
        if (lesson.ObjectsInLesson.Count < 1)
            return;
        
        // Exit buttons are shown only while the test map is not showing.
        ShowExitLessonButs(TestMapController.Instance.MapShowed == false);
        
        // A newer StartLesson call replaces this closure, so StartCurrentLesson always starts the
        // last lesson requested.
        StartCurrentLessonAction = () =>
        {
            SpeechCashe.speechCashe.Stop();
            SetStudent(student);
            SetPlayingLesson(lesson);
            ChoosePlayerByType(lesson.PlayerType);
            ContentController.Instance.StateEnergyBarCanvas(false, -100);
            Rewards.Instance.CloseFindFact();
            currentLessonPlayer.StartLesson(lesson, progress);
        };

        // When an intro exists for this player type, the lesson info is shown instead, and
        // starting waits for StartCurrentLesson.
        var introIsActivated = playerIntro.ActivateIntroByType(lesson.PlayerType);
        if (introIsActivated)
            playerIntro.ShowLessonInfo(lesson.PlayerType);
        else
            StartCurrentLessonAction();
    }

    public override void PassedLessonElement(CompleteElementData complete)
    {
        BasePassedElement(complete);
    }

    public override void PassedQuestPracticeElement(CompleteElementData complete)
    {
        BasePassedQuestPracticeElement(complete);
    }

    public override void HidePlayerWindow(bool partial)
    {
        StopLesson(partial);
    }

    /// <summary>
    /// If the report window is not open yet, it is set to the finish-lesson layout and
    /// ReportAboutPassage runs first. The server report, base cleanup and the lastReportData reset
    /// follow on every stop, so the next lesson compares against nothing.
    /// </summary>
    public override void StopLesson(bool partial)
    {
        if (!reportWindow.activeSelf)
        {
            BuildReportWindowObjects(finishLesson: true);
            ReportAboutPassage();
        }
        ReportLessonOnServerFromSchedule(partial);
        base.StopLesson(partial);
        ContentController.Instance.StateEnergyBarCanvas(true, -100);
        SaveLastReportData(null);
        CleaningLessonViews();
        PictureRepository.Instance.ClearingCacheAllUnusedObjects();
    }

    private void ReportLessonOnServerFromSchedule(bool partial)
    {
        // Content holds, for each PupilSlide element with a completed attempt, its last completed
        // attempt. contentArray can therefore be shorter than the element list.
        SendReportWithContent(new ReportWithContentRequest(
            currentStudentId,
            LessonPlayerController.PlayingLesson.Id,
            partial,
            PassedElementsLesson,
            PassedElementsLesson.Where((elem) => elem.Type == "PupilSlide" && elem.Attempts.Count > 0 && elem.Attempts.Exists(attempt => attempt.Complete == true)).Select((answer) => answer.Attempts.FindLast((attempt) => attempt.Complete == true)).ToList()));
    }

    /// <summary>
    /// Lesson history and the theme history view are updated before any check, even for reports
    /// refused afterwards. Example with student -1 and lesson 42: the first call adds 42 and
    /// returns true, and a second call returns false.
    /// </summary>
    public bool ValidateAndSaveReport(ReportLessonRequest report)
    {
        lessonHistory.UpdateLessonsToHistory(LessonPlayerController.PlayingLesson, report);
        ThemeViewController.Instance.LessonHistorySetUp();

        // All() is true for an empty list, so a lesson with no passed elements never reports.
        if (PassedElementsLesson.All(element => element.Attempts.Count < 1) || EqualReportAndLastPassedData(PassedElementsLesson))
            return false;

        if (currentStudentId < 0)
        {
            if (anonimReportLessonIds.Contains(LessonPlayerController.PlayingLesson.Id) == false)
                anonimReportLessonIds.Add(LessonPlayerController.PlayingLesson.Id);
            else
                return false;
        }

        return true;
    }

    public override void ReportWindowShow(bool show)
    {
        base.ReportWindowShow(show);
        if (show == false)
        {
            ShowConfetti(false);
            ShowHalfConfetti(false);
        }
    }

    public override void BuildReport()
    {
        ShowNorlalinStoryWinObjs(false);
        int allFactsCount = AllFactsCountInLesson;
        int allTestsCount = AllTestsCountInLesson;
        int allSlidesCount = SlidesCountInLesson;

        int passedFactsCount = PassedAllFactsCountInLesson;
        int passedTestsCount = PassedAllTestsCountInLesson;
        int passedSlidesCount = PassedSlidesCountInLesson;

        bool questPractice = PlayingLesson.QuestPracticeType;

        // Quest-practice lessons hide the fact line and leave facts out of the completeness check
        // below.
        if (questPractice || allFactsCount == 0)
            reportTextFacts.gameObject.SetActive(false);
        else
        {
            reportTextFacts.gameObject.SetActive(true);
            reportTextFacts.text = "Прослушано " + passedFactsCount + " из " + allFactsCount + " фактов";
        }

        if(allTestsCount == 0)
            reportTextTests.gameObject.SetActive(false);
        else
        {
            reportTextTests.gameObject.SetActive(true);
            reportTextTests.text = "Пройдено " + passedTestsCount + " из " + allTestsCount + " тестов";
        }

        if (allSlidesCount == 0)
            reportTextSlides.gameObject.SetActive(false);
        else
        {
            reportTextSlides.gameObject.SetActive(true);
            reportTextSlides.text = "Пройдено " + passedSlidesCount + " из " + allSlidesCount + " слайдов";
        }

        var fullComplete = (questPractice || passedFactsCount == allFactsCount) && passedTestsCount == allTestsCount && passedSlidesCount == allSlidesCount;

        successFullText.SetActive(fullComplete);

        // In the mid-lesson layout (return button shown), only the texts are updated; no effect or
        // quest step follows.
        if (returnToLessonButton.activeSelf)
            return;

        LessonResult result = LessonResult.NoComplete;

        if (fullComplete)
            result = LessonResult.FullComplete;
        else
        {
            // HalfComplete when the missing items are at most half the total, using integer
            // division. Example: 5 facts and 2 tests, with 3 facts and 1 test passed, leaves 3
            // missing against 7/2 = 3, so HalfComplete. With only 2 facts passed, 4 are missing,
            // so NoComplete.
            if (questPractice)
                result = (allTestsCount + allSlidesCount - (passedTestsCount + passedSlidesCount) <= (allTestsCount + allSlidesCount) / 2) ? LessonResult.HalfComplete : LessonResult.NoComplete;
            else
                result = (allFactsCount + allTestsCount + allSlidesCount - (passedFactsCount + passedTestsCount + passedSlidesCount) <= (allFactsCount + allTestsCount + allSlidesCount) / 2) ? LessonResult.HalfComplete : LessonResult.NoComplete;
        }
        ShowSuccessEffect(result);

        // Full completion while a BigOpenThemeQuest is running swaps the success text for the
        // story-complete window.
        if (fullComplete == true)
            if (QuestController.Instance.ExistQuestInRunningQuests<BigOpenThemeQuest>())
                ShowNorlalinStoryComplete();
    }

    /// <summary>
    /// true gives the end-of-lesson layout (retry, ok); false gives the mid-lesson exit
    /// confirmation (stop, return, confirm text). The two sets are always opposite.
    /// </summary>
    public void BuildReportWindowObjects(bool finishLesson)
    {
        retryLesson.SetActive(finishLesson);
        okButton.SetActive(finishLesson);
        okStopButton.SetActive(!finishLesson);
        returnToLessonButton.SetActive(!finishLesson);
        confirmExitText.SetActive(!finishLesson);
    }

    /// <summary>
    /// Each running BigOpenThemeQuest is completed with lessonHistory.Lessons[0], which throws if
    /// the history is empty.
    /// </summary>
    public void CompleteLessonQuest()
    {
        QuestController.Instance.ExecuteInRunningQuestsOnlyT<BigOpenThemeQuest>(
            (quest) =>
            {
                TestMapController.Instance.AfterNorlalinStory();
                quest.Complete(lessonHistory.Lessons[0]);
            });
    }

    private void ShowNorlalinStoryComplete()
    {
        confirmExitText.SetActive(false);
        successFullText.SetActive(false);

        ShowNorlalinStoryWinObjs(true);

        List<FactCard> facts = PlayingLesson.FactsInLesson();

        // Reads the "Theme" condition of the first running BigOpenThemeQuest; BuildReport calls
        // this only after checking that one exists.
        var theme = QuestController.Instance.GetRunningQuestsByT<BigOpenThemeQuest>().First().Data.conditions.Find(condition => condition.type == "Theme").item;
        norlalinStoryCompleteText.text = LanguageControl.languagecontrol.GetbyIndex("interface_label_775") + " «" + LanguageControl.languagecontrol.GetbyIndex(TagRepository.Instance.DeckSounds[theme]) + "»";
        deckImagesDecoration.ForEach(deck => deck.SetImage(theme));
        // Each reward slot shows the picture of the fact at the same index; slots past the fact
        // count get null.
        for (int i = 0; i < reportCardRewards.Count; i++)
        {
            reportCardRewards[i].SetData(facts.Count > i ? facts[i].image : null);
        }
    }

    private void ShowNorlalinStoryWinObjs(bool show)
    {
        norlalinStoryCompleteWindow.SetActive(show);
        norlalinStoryCompleteText.gameObject.SetActive(show);
    }

    private void ShowExitLessonButs(bool show)
    {
        exitLessonButs.ForEach(obj => obj.SetActive(show));
    }

    /// <summary>
    /// FullComplete plays its sound and shows both confetti layers; HalfComplete shows only the
    /// half layer; NoComplete shows nothing.
    /// </summary>
    protected void ShowSuccessEffect(LessonResult result)
    {
        switch (result)
        {
            case LessonResult.FullComplete:
                {
                    AudioManager.instance.Play("Mission Complete");
                    ShowConfetti(true);
                    ShowHalfConfetti(true);
                }
                break;
            case LessonResult.HalfComplete:
                {
                    AudioManager.instance.Play("Artifact Indoor");
                    ShowHalfConfetti(true);
                }
                break;
        }
    }

    void ShowConfetti(bool show)
    {
        confetti.SetActive(show);
    }

    void ShowHalfConfetti(bool show)
    {
        halfConfetti.SetActive(show);
    }

    /// <summary>
    /// Only a QuestLessonPlayer can restart; otherwise the NPC is silenced, even when restart is
    /// true.
    /// </summary>
    public void StopOrRestartQuestPracticeTest(bool restart)
    {
        if (restart && currentLessonPlayer is QuestLessonPlayer questPlayer)
            questPlayer.RestartCurrentElement();
        else
            TestController.Instance.ShutUpNpc();
    }

    /// <summary>
    /// Compares position by position over lastReportData's length. reportData needs at least that
    /// many items, and any extra trailing items are not compared.
    /// </summary>
    bool EqualReportAndLastPassedData(List<PassedElementData> reportData)
    {
        if (lastReportData == null)
            return false;
        else
            return !lastReportData.Where((data, i) => (data.Equals(reportData[i]) == false)).Any();
    }

    /// <summary>
    /// Stores a new list, so later adds or removes on the source do not change the saved data; the
    /// elements themselves are shared.
    /// </summary>
    void SaveLastReportData(List<PassedElementData> reportData)
    {
        if (reportData == null)
            this.lastReportData = null;
        else
            this.lastReportData = new List<PassedElementData>(reportData);
    }

    const string NPC_NAME = "norlalin";
    const string LOCK_ELEMENT = "interface_speech_120";
    const string LOCK_ELEMENT_2 = "interface_speech_121";
    /// <summary>
    /// Flipped on every call, so SayLockedElement alternates between the two lines, starting with
    /// LOCK_ELEMENT.
    /// </summary>
    bool sayFirstLockLine = false;
    public void SayLockedElement()
    {
        sayFirstLockLine = !sayFirstLockLine;
        QuestController.GetNPC(NPC_NAME).Say(sayFirstLockLine ? LOCK_ELEMENT : LOCK_ELEMENT_2);
    }

    #region Report

    /// <summary>
    /// After validation, the PUT goes to REPORT_URL on the thread pool. On success, results are
    /// kept for duplicate suppression only while a lesson plays with the report window closed, and
    /// PupilsManager then marks the lesson. Failures are logged only for the ResponseCorrect
    /// status.
    /// </summary>
    public void HardReportToServer(ReportLessonRequest request, bool partial)
    {
        if (!ValidateAndSaveReport(request))
            return;
        Statistics.ApiCall<BaseResponse> call = new Statistics.ApiCall<BaseResponse>(REPORT_URL,
            Statistics.HttpMethod.PUT,
            JsonConvert.SerializeObject(request),
            (responseObj) =>
            {
                if (playingLesson != null && !reportWindow.activeSelf)
                    SaveLastReportData(request.results.elementResults);
                PupilsManager.Instance.SetCompleteLesson(request.lesson, request.student, partial, request.results.elementResults);
            },
            (responseObj, responseStatus) =>
            {
                if (responseStatus == ResponseParser.BadResponseStatus.ResponseCorrect)
                    Debug.LogError("Not report: " + request.lesson + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
            });
        Statistics.statistics.SendInThreadPool(call);
    }

    /// <summary>
    /// Validates the same way, then checks connectivity behind a loading indicator that every
    /// outcome below switches off. With no connection, the not-sent-answer window is shown and
    /// nothing is retried here.
    /// </summary>
    public void SendReportWithContent(ReportWithContentRequest request)
    {
        if (!ValidateAndSaveReport(request))
            return;
        LoadingProgress.isOn = true;
        Action<bool> returnAction = InternetConnect =>
        {
            if (!InternetConnect)
            {
                Debug.LogError("SendReportWithContent failed. Not internet connection.");
                LoadingProgress.isOn = false;
                PupilSlideManager.Instance.ShowNotSendingAnswerWindow();
            }
            else
            {
                Statistics.ApiCall<BaseResponse> call = new Statistics.ApiCall<BaseResponse>(SAVE_ANSWER,
                Statistics.HttpMethod.PUT,
                JsonConvert.SerializeObject(request),
                (response) =>
                {
                    LoadingProgress.isOn = false;
                    if (playingLesson != null && !reportWindow.activeSelf)
                        SaveLastReportData(request.results.elementResults);
                    PupilsManager.Instance.SetCompleteLesson(request.lesson, request.student, request.results.partial, request.results.elementResults);
                    Debug.Log("Success SendReportWithContent");
                },
                (resp, status) =>
                {
                    LoadingProgress.isOn = false;
                    // Network or server failures show the unreachable message; only a server
                    // refusal (ResponseCorrect) shows the server's details.
                    if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                        LoadingProgress.instance.ShowServerUnreachable();
                    else
                    {
                        Debug.LogError("Fail SendReportWithContent: " + request.lesson + " Student: " + request.student + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(resp.details)));
                        LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(resp.details), null, 3f, true);
                    }
                });
                Statistics.statistics.SendInThreadPool(call);
            }
        };
        InternetChecker.CheckInternetWithCallback(returnAction);
    }

    const string REPORT_URL = "/game/lessons/students";
    const string SAVE_ANSWER = "/game/lessons/students/save";

    #endregion Report
}

/// <summary>
/// JSON body of a lesson report: student id, lesson id and results.
/// </summary>
[Serializable]
public class ReportLessonRequest
{
    [JsonProperty] [SerializeField] internal long student;
    [JsonProperty] [SerializeField] internal long lesson;
    [JsonProperty] [SerializeField] internal LessonResults results;

    public ReportLessonRequest(long student, long lesson, bool partial, List<LessonPlayerController.PassedElementData> datas)
    {
        this.student = student;
        this.lesson = lesson;
        this.results = new LessonResults(partial, datas);
    }

    /// <summary>
    /// Used by Newtonsoft when a report is read back; results are parsed by LessonResults from the
    /// nested object.
    /// </summary>
    [JsonConstructor]
    public ReportLessonRequest(Newtonsoft.Json.Linq.JObject lessonReport)
    {
        this.student = lessonReport.Value<long>("student");
        this.lesson = lessonReport.Value<long>("lesson");
        this.results = new LessonResults(lessonReport.Value<Newtonsoft.Json.Linq.JObject>("results"));
    }
}

[Serializable]
public class LessonResults
{
    [JsonProperty] [SerializeField] internal bool partial;
    [JsonProperty] [SerializeField] internal List<LessonPlayerController.PassedElementData> elementResults;

    public LessonResults(bool partial, List<LessonPlayerController.PassedElementData> elementResults)
    {
        this.partial = partial;
        // Each element is rebuilt through the PassedElementData constructor that takes an existing
        // element.
        this.elementResults = elementResults.Select(res => new LessonPlayerController.PassedElementData(res)).ToList();
    }

    [JsonConstructor]
    public LessonResults(Newtonsoft.Json.Linq.JObject jResult)
    {
        this.partial = jResult.Value<bool>("partial");
        var jResults = jResult.Value<Newtonsoft.Json.Linq.JArray>("elementResults");
        // A missing or JSON-null elementResults gives an empty list instead of null.
        if (jResults != null && jResults.Type != Newtonsoft.Json.Linq.JTokenType.Null)
            this.elementResults = ResultsWithTime.ParseCompletes(jResults);
        else
            this.elementResults = new List<LessonPlayerController.PassedElementData>();
    }
}

/// <summary>
/// A report that also carries the answer content of slide elements, sent to the save endpoint.
/// </summary>
[Serializable]
public class ReportWithContentRequest : ReportLessonRequest
{
    public ReportContent content;

    public ReportWithContentRequest(long student, long lesson, bool partial, List<LessonPlayerController.PassedElementData> datas, List<LessonPlayerController.CompleteElementData> answersWithContent)
        : base(student, lesson, partial, datas)
    {
        this.content = new ReportContent(answersWithContent);
    }
}

[Serializable]
public class ReportContent
{
    public List<AnswerContent> contentArray;

    public ReportContent(List<LessonPlayerController.CompleteElementData> answersWithContent)
    {
        // One AnswerContent per element, in order; voiceId takes SlideSpeechAnswer and pictureId
        // takes SlideFileAnswer.
        this.contentArray = answersWithContent.Select(answer => new AnswerContent(answer.SlideTextAnswer, answer.SlideSpeechAnswer, answer.SlideFileAnswer)).ToList();
    }
}

[Serializable]
public class AnswerContent
{
    public string textAnswer;
    public string voiceId;
    public string pictureId;

    public AnswerContent(string textAnswer, string voiceId, string pictureId)
    {
        this.textAnswer = textAnswer;
        this.voiceId = voiceId;
        this.pictureId = pictureId;
    }
}
