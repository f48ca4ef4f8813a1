/*
 * Shows a pupil's scheduled lesson card: a greeting or a completion summary, a completed marker,
 * and start, continue or download buttons depending on whether the lesson is downloaded. SetData
 * binds a ScheduleResponseData and looks up PupilsManager.DownloadedLessons by lesson id. The card
 * also listens to LessonForPupilEvent, so a load finishing elsewhere refreshes its buttons. Start
 * and continue hand the resolved lesson to SearchLessonById, and continue also passes the element
 * results of the newest completion.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class StartLessonByScheduleGUI : DataBinded
{
    [SerializeField] private Text mainText;
    [SerializeField] private GameObject completeThisLesson;
    [SerializeField] private ShduchenLessonLoadingContentGUI lessonLoadingContentGUI;
    [SerializeField] private GameObject downloadLessonButton;
    [SerializeField] private GameObject startLessonButton;
    [SerializeField] private GameObject continueLesson;

    const string WARNING = "cardsapp_label_351";
    const string IN_CLASS = "cardsapp_label_352";
    const string START_LESSON = "cardsapp_label_353";
    const string COMPLETE_LESSON = "interface_label_658";
    const string REPEAT_LESSON = "interface_label_659";
    const string REPEAT_OR_CONTINUE_LESSON = "interface_label_953";

    private ScheduleResponseData ScheduleData;
    private MediaLessonResponseData lesson;

    private void Awake()
    {
        // Paired with the removal in OnDestroy, so the singleton keeps no handler for a destroyed
        // card.
        PupilsManager.Instance.LessonForPupilEvent += LessonForPupil;
    }

    private void OnDestroy()
    {
        PupilsManager.Instance.LessonForPupilEvent -= LessonForPupil;
    }

    private void LessonForPupil(MediaLessonResponseData lessonData, PupilsManager.LessonForPupilState loadingEvent)
    {
        // Before any data is bound, ScheduleData?.lesson is null, the comparison is false, and
        // events are ignored.
        if (lessonData.id == ScheduleData?.lesson)
        {
            SetLesson(lessonData);
            // Start is offered only when the event reports Loaded for a lesson.
            SetUpButtons(lesson != null && loadingEvent == PupilsManager.LessonForPupilState.Loaded);
            lessonLoadingContentGUI.SetUpNotLoadingLessonContent(lesson, null);
        }
    }

    public override void SetData(object data)
    {
        ScheduleData = data as ScheduleResponseData;
        // Clears the previous lesson first, so a card bound to new data does not keep the last
        // lesson.
        SetLesson(null);
        base.SetData(data);
        // With null data the card stops after the base binding, with its lesson cleared.
        if(data == null)
        {
            return;
        }
        SetMainText();
        SetCompleteThisLesson();
        SetUpDownloadGUI();
    }

    private void SetMainText()
    {
        if (ScheduleData.completed)
        {
            // The completed summary counts, in the newest completion, the elements with at least
            // one complete attempt against all elements. For example, 3 passed out of 5 shows 3
            // and then 5. The text ends with the repeat-or-continue label when that completion was
            // partial.
            mainText.text = ScheduleData.name + "! " + LanguageControl.languagecontrol.GetbyIndex("interface_label_657") + " «" + ScheduleData.label + "» " + 
                LanguageControl.languagecontrol.GetbyIndex(IN_CLASS).ToLower() + " «" + ScheduleData.class_name + "» " +
                LanguageControl.languagecontrol.GetbyIndex(COMPLETE_LESSON) + ". " + LanguageControl.languagecontrol.GetbyIndex("interface_label_637") + " " +
                ScheduleData.completions.Last().elementResults.Count(element => element.Attempts != null && element.Attempts.Any(attempt => attempt.Complete)).ToString() + " " + LanguageControl.languagecontrol.GetbyIndex("interface_label_639") + " " +
                LanguageControl.languagecontrol.GetbyIndex("interface_label_638") +" " + ScheduleData.completions.Last().elementResults.Count.ToString() + ". " +
                LanguageControl.languagecontrol.GetbyIndex(ScheduleData.completions.Last().partial ? REPEAT_OR_CONTINUE_LESSON :  REPEAT_LESSON);
        }
        else
        {
            mainText.text = LanguageControl.languagecontrol.GetbyIndex(WARNING) + " " + ScheduleData.name + "! " + LanguageControl.languagecontrol.GetbyIndex(IN_CLASS) + " «" + ScheduleData.class_name + "» " + LanguageControl.languagecontrol.GetbyIndex(START_LESSON) + " «" + ScheduleData.label + "»";
        }
    }

    private void SetCompleteThisLesson()
    {
        completeThisLesson.SetActive(ScheduleData.completed);
    }
    public void SetUpDownloadGUI()
    {
        // Matches by lesson id. The entry's State then decides whether the lesson is ready to
        // start.
        PupilsManager.LessonForPupil findLesson = PupilsManager.Instance.DownloadedLessons.Find(les => les.Lesson.id == ScheduleData.lesson);
        if (findLesson == null)
        {
            SetLesson(null);
            SetUpButtons(false);
        }
        else
        {
            SetLesson(findLesson.Lesson);
            SetUpButtons(findLesson.State == PupilsManager.LessonForPupilState.Loaded);
        }
        lessonLoadingContentGUI.SetUpNotLoadingLessonContent(lesson, null);
    }

    private void SetUpButtons(bool loadedLesson)
    {
        startLessonButton.SetActive(loadedLesson);
        // Continue appears only for a loaded lesson whose newest completion is partial.
        continueLesson.SetActive(loadedLesson && ScheduleData.completed && ScheduleData.completions.Last().partial);
        downloadLessonButton.SetActive(!loadedLesson);
    }

    private void SetLesson(MediaLessonResponseData lessonResponseData)
    {
        lesson = lessonResponseData;
    }

    public void DownloadLesson()
    {
        // Starts loading the lesson with its media for this schedule's student.
        SearchLessonById.Instance.GetLessonWithMedia(ScheduleData.lesson, ScheduleData.student, null);
    }

    public void GoToLesson()
    {
        SearchLessonById.Instance.PrepareAndStartLessonAfterLoad(lesson, null, ScheduleData.student);
    }

    public void ContinueLesson()
    {
        // Resumes from the element results of the newest completion.
        SearchLessonById.Instance.PrepareAndStartLessonAfterLoad(lesson, ScheduleData.completions.Last().elementResults, ScheduleData.student);
    }
}
