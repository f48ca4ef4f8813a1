/*
 * Shows one lesson from a student's history with its completion state. SetData takes a
 * LessonInDecksData, which pairs a lesson with its report. It then sets the theme image, the name
 * and a localized result label. StartLesson sends quest lessons to the quest controller. Other
 * lessons are fetched with media and started for the report's student.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class LessonInDecksGUI : DataBinded
{
    [SerializeField] protected DeckImage deckImage;
    [SerializeField] protected GameObject defaultImage;
    [SerializeField] protected Text lessonName;
    [SerializeField] protected Text lessonResult;
    
    private const string NOT_COMPLETE_LESSON = "interface_label_820";
    private const string NOT_FULL_COMPLETE_LESSON = "interface_label_821";
    private const string COMPLETE_LESSON = "interface_label_822";
    
    public LessonInDecksData lessonInDecksData { get; private set; }

    public override void SetData(object data)
    {
        lessonInDecksData = data as LessonInDecksData;
        
        base.SetData(data);
        
        if (lessonInDecksData == null) 
            return;
        SetLogo();
        SetLessonName();
        SetLessonResult();
    }

    protected void SetLogo() 
    {
        // Uses the first theme's image, or the default image when the lesson has no themes.
        if(lessonInDecksData.lesson.Themes.Count > 0)
        {
            deckImage.SetImage(lessonInDecksData.lesson.Themes.First());
            defaultImage.SetActive(false);
        }
        else
        {
            defaultImage.SetActive(true);
        }
    }
    
    protected void SetLessonName()
    {
        lessonName.text = lessonInDecksData.lesson.Label;
    }

    protected void SetLessonResult()
    {
        // Starts at NoComplete, which remains only when there are no element results to check.
        LessonPlayerController.LessonResult result = LessonPlayerController.LessonResult.NoComplete;
        String resultLabel = "";

        var isQuestPracticeType = lessonInDecksData.lesson.QuestPracticeType;
        
        // For quest-practice lessons, only results whose position is in
        // QuestPracticeElementsIndexes are counted. That list is requested again for each element.
        var elementResults = isQuestPracticeType ? 
            lessonInDecksData.lessonResult.results.elementResults.Where((elem, i) => 
                lessonInDecksData.lesson.QuestPracticeElementsIndexes().Contains(i)) : 
            lessonInDecksData.lessonResult.results.elementResults;

        foreach (var elem in elementResults)
        {
            // The first element with no attempts, or with any incomplete attempt, makes the result
            // HalfComplete and ends the loop. For example, element 1 fully complete followed by
            // element 2 with a failed attempt gives HalfComplete. FullComplete holds only if every
            // counted element passes.
            if (elem.Attempts.Count < 1 || elem.Attempts.Any(attempt => !attempt.Complete))
            {
                result = LessonPlayerController.LessonResult.HalfComplete;
                break;
            }
            else
                result = LessonPlayerController.LessonResult.FullComplete;
        }
        
        switch (result)
        {
            case LessonPlayerController.LessonResult.NoComplete:
                resultLabel = LanguageControl.languagecontrol.GetbyIndex(NOT_COMPLETE_LESSON);
                break;
            case LessonPlayerController.LessonResult.HalfComplete:
                resultLabel = LanguageControl.languagecontrol.GetbyIndex(NOT_FULL_COMPLETE_LESSON);
                break;
            case LessonPlayerController.LessonResult.FullComplete:
                resultLabel = LanguageControl.languagecontrol.GetbyIndex(COMPLETE_LESSON);
                break;
        }
        lessonResult.text = resultLabel; 
    }

    public void StartLesson()
    {
        var lessonId = lessonInDecksData.lesson.Id;
        
        // Quest lessons are started by the quest controller and never fetched here.
        if (LessonsFromQuestsController.Instance.IsQuestLesson(lessonId))
        {
            LessonsFromQuestsController.Instance.StartLesson(lessonId);
            return;
        }
        
        SearchLessonById.Instance.GetLessonWithMedia(
            lessonInDecksData.lesson.Id,
            null,
            lesson =>
            {
                // The report's student is passed both to the success handler and to the start, so
                // the run is tied to that student.
                SearchLessonById.Instance.SuccessGetLessonWithMedia(lesson, lessonInDecksData.lessonResult.student, 
                    () => SearchLessonById.Instance.PrepareAndStartLessonAfterLoad(lesson,
                    null,
                    lessonInDecksData.lessonResult.student));
            });
    }

    public class LessonInDecksData
    {
        public CardsAppLessonData lesson;
        public ReportLessonRequest lessonResult;

        public LessonInDecksData(CardsAppLessonData lesson, ReportLessonRequest lessonResult)
        {
            this.lesson = lesson;
            this.lessonResult = lessonResult;
        }
    }
}
