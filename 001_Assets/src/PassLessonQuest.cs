/*
 * Completes when a lesson whose id comes from the "PassLesson" condition is finished. Preparation
 * replaces the base setup: it binds the NPC, reads the lesson id and starts the NPC's silent
 * quest. StartLesson shows loading, then fetches the lesson online or loads it from bundled
 * resources. Completion is accepted only for a result naming the same lesson.
 */
using UnityEngine;
using System;
using Debug = UnityEngine.Debug;

public class PassLessonQuest : TalkingQuest
{
    public const string PASS_LESSON = "PassLesson";
    protected long lessonIdForComplete;

    protected override void PreparePriorityQuest()
    {
        Npc.SetNpcQuest(this);
        StartRecordDetails();

        int conditionIndex = Data.conditions.FindIndex(condition => condition.type == PASS_LESSON);
        
        if (conditionIndex < 0)
        {
            Debug.LogError("Bad quest configuration. Pass lesson condition not found.");
            return;
        }

        try
        {
            // If parsing fails, the error is logged and lessonIdForComplete keeps its previous
            // value, yet the NPC quest is still started below.
            lessonIdForComplete = Convert.ToInt64(Data.conditions[conditionIndex].item);
        }
        catch (FormatException ex)
        {
            Debug.LogError("Not init lesson in PassLessonQuest. Condition item not have valid id: " + ex);
        }
        Npc.StartQuestSilent();
    }

    /// <summary>
    /// Being async void, exceptions here are not returned to the caller; the loading indicator
    /// stays on until StartLessonFromResources clears it.
    /// </summary>
    public virtual async void StartLesson()
    {
        LoadingProgress.isOn = true;
        
        var online = await Statistics.CheckInternetAsync();

        if (online)
            SearchLessonById.Instance.GetAndStartMediaLessonById(lessonIdForComplete, -1, StartLessonFromResources);
        else
            StartLessonFromResources();
    }

    protected void StartLessonFromResources()
    {
        LoadingProgress.isOn = false;
        
        // With a missing lesson the method returns early, after the loading indicator was already
        // cleared.
        if (!LessonsFromQuestsController.Instance.LessonsContainer.ContainsLesson(lessonIdForComplete))
        {
            Debug.LogError("Not found quest lesson in resources: " + lessonIdForComplete +  ". This very bad. Go to support!");
            return;
        }

        LessonResponseData questLesson = LessonsFromQuestsController.Instance.LessonsContainer.Lessons[lessonIdForComplete];
        
        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        SearchLessonById.Instance.CreateAlienLesson(questLesson);
        
        LessonPlayerController.Instance.StartLesson(questLesson.content);
        Statistics.statistics.AddEvent(UserEventType.EventType.LessonLoaded, questLesson.id + "");
    }

    protected override void CompletePriorityQuest(object result)
    {
        // Results of other types or for other lessons are ignored, leaving the quest open.
        if(result is CardsAppLessonData && (result as CardsAppLessonData).Id == lessonIdForComplete)
            base.CompletePriorityQuest();
    }
}
