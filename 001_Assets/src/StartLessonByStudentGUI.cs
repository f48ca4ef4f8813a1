/*
 * Shows one student's row for starting a downloaded lesson. A continue button appears when that
 * student's latest result for the lesson is partial. Start and continue look up the lesson in
 * PupilsManager.DownloadedLessons and hand it, with this student's id, to SearchLessonById.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartLessonByStudentGUI : DataHolderGUI<LessonByStudentData>
{
    [SerializeField] private Text mainText;
    [SerializeField] private GameObject continueLesson;
    const string START_LESSON = "interface_label_802";

    private LessonResults results;
    public override void SetData(LessonByStudentData data)
    {
        base.SetData(data);
        if (data == null)
        {
            return;
        }
        SetText();
        // FindLast takes the newest matching result. No match leaves results null and hides
        // continue.
        results = PupilLessonPlayerController.Instance.LessonsResults.FindLast(res => res.lesson == data.lesson && res.student == data.studentId)?.results;
        continueLesson.SetActive(results != null && results.partial);
    }

    private void SetText()
    {
        mainText.text = LanguageControl.languagecontrol.GetbyIndex(START_LESSON)+ " " + data.studentName;
    }

    public void StartLesson()
    {
        GoToLesson(null);
    }

    public void ContinueLesson()
    {
        // Resumes from the stored element results. Continue is shown only when a partial result
        // was found.
        GoToLesson(results.elementResults);
    }

    private void GoToLesson(System.Collections.Generic.List<LessonPlayerController.PassedElementData> prevResults)
    {
        // The pupil-choice window is hidden before the lesson is prepared.
        SearchLessonById.Instance.HideChoosePupilWindow();
        MediaLessonResponseData lesson = PupilsManager.Instance.DownloadedLessons.Find(les => les.Lesson.id == data.lesson).Lesson;
        SearchLessonById.Instance.PrepareAndStartLessonAfterLoad(lesson, prevResults, data.studentId);
    }
}
