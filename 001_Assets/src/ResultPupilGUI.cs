/*
 * One row in a pupil results list. It binds a PupilWithOneResultData and shows the lesson name,
 * completion date and time, a solved-task count and two markers. The viewed state comes from
 * ClassesManager, and opening details hands the row itself to ClassesManager.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ResultPupilGUI : DataBinded
{
    [SerializeField]
    private Text dateCompleteLesson;
    [SerializeField]
    private Text timeCompleteLesson;
    [SerializeField]
    private Text lessonName;
    [SerializeField]
    private Text lessonResult;
    [SerializeField]
    private GameObject completeMarker;
    [SerializeField]
    private GameObject viewedMarker;
    public PupilWithOneResultData ResultData { get; private set; }

    public const string SOLVED = "interface_label_637";
    public const string BY = "interface_label_638";
    public const string TASKS = "interface_label_639";
    public const string VIEWED_REPORT = "interface_label_842";

    /// <summary>
    /// ResultData is set before base.SetData and is null for data of another type. With null data
    /// the texts are left as they were.
    /// </summary>
    public override void SetData(object data)
    {
        ResultData = data as PupilWithOneResultData;

        base.SetData(data);

        if (data == null)
            return;
        
        SetLessonName();
        SetDateComplete();
        SetTimeComplete();
        CreateResultText();
    }
    
    private void SetDateComplete()
    {
        dateCompleteLesson.text = Calendar.ConvertToDateWithPoint(ResultData.result.time); 
    }
    
    private void SetTimeComplete()
    {
        timeCompleteLesson.text = Calendar.ConvertToShortTime(ResultData.result.time); 
    }

    private void SetLessonName()
    {
        lessonName.text = ResultData.name;
    }

    /// <summary>
    /// With no element results, the text and markers are left untouched. A task counts as solved if
    /// any of its attempts is complete. The complete marker shows when all tasks are solved, which
    /// includes an empty list. Example: five tasks with three solved gives the labels in the order
    /// solved, 3, tasks, by, 5.
    /// </summary>
    private void CreateResultText()
    {
        if (ResultData.result.elementResults == null)
            return;
        
        if (ClassesManager.Instance.CheckViewedReport(ResultData))
        {
            SetActiveViewedMarker(true);
        }
        else
        {
            SetActiveViewedMarker(false);
        }

        var successAttempt = ResultData.result.elementResults.Count(element => element.Attempts != null && element.Attempts.Any(attempt => attempt.Complete));
        SetActiveCompleteMarker(successAttempt == ResultData.result.elementResults.Count);
        lessonResult.text =
            LanguageControl.languagecontrol.GetbyIndex(SOLVED) + " " + successAttempt + " " +
            LanguageControl.languagecontrol.GetbyIndex(TASKS) + " " +
            LanguageControl.languagecontrol.GetbyIndex(BY) + " " +
            ResultData.result.elementResults.Count;
    }

    private void SetActiveCompleteMarker(bool active)
    {
        completeMarker.SetActive(active);
    }
    
    public void SetActiveViewedMarker(bool show)
    {
        viewedMarker.SetActive(show);
    }

    /// <summary>
    /// Recomputes the result text and both markers.
    /// </summary>
    public void UpdateResultAndViewedMarker()
    {
        CreateResultText();
    }

    /// <summary>
    /// Plays the click sound, then hands this row to ClassesManager to show its detailed results.
    /// </summary>
    public void ShowDetailsResults()
    {
        CardsAppSchoolController.Instance.ClickSound();
        
        ClassesManager.Instance.SetAndShowDetailsResults(this);
    }
}
