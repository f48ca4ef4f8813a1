
namespace Assets.Scripts.Quests
{
    /// <summary>
    /// Talking quest that finishes when lesson data with the id from its PassLesson condition
    /// arrives as a result. Priority prepare attaches the quest to its NPC, parses the lesson id
    /// from the condition item and starts the NPC silently. StartLesson requests the lesson with
    /// media and falls back to a quest lesson stored locally. CompletePriorityQuest ignores every
    /// result except lesson data with the matching id.
    /// </summary>
    public class PassLessonQuest : TalkingQuest
    {
        protected long lessonIdForComplete;
        public const string PASS_LESSON = "PassLesson";

        protected override void PreparePriorityQuest()
        {
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            var conditionIndex = Data.conditions.FindIndex(condition => condition.type == PASS_LESSON);
            // Without a PassLesson condition the NPC is never started and the quest stays inert.
            if (conditionIndex < 0)
            {
                UnityEngine.Debug.LogError("Bad quest configuration. Pass lesson condition not found.");
                return;
            }
            try
            {
                // On a FormatException the error is logged and lessonIdForComplete keeps its
                // previous value, 0 on a fresh instance, while the NPC still starts below.
                lessonIdForComplete = System.Convert.ToInt64(Data.conditions[conditionIndex].item);
            }
            catch (System.FormatException ex)
            {
                UnityEngine.Debug.LogError("Not init lesson in PassLessonQuest. Condition item not have valid id: " + ex);
            }

            Npc.StartQuestSilent();
        }

        protected void StartLesson()
        {
            // The loading indicator stays on while the lesson is fetched; the local fallback turns
            // it off.
            LoadingProgress.isOn = true; 
                
            SearchLessonById.Instance.GetLessonWithMedia
            (
                lessonIdForComplete,
                StartLessonFromResources,
                lesson =>
                {
                    SearchLessonById.Instance.SuccessGetLessonWithMedia(lesson, -1, () =>
                    {
                        SearchLessonById.Instance.PrepareAndStartLessonAfterLoad(lesson, null, -1);
                    });
                }
            );
        }

        protected void StartLessonFromResources()
        {
            LoadingProgress.isOn = false;
            
            // The fallback only starts the lesson when the id is registered as a quest lesson;
            // otherwise it logs an error and nothing starts.
            if(!LessonsFromQuestsController.Instance.IsQuestLesson(lessonIdForComplete))
            {
                UnityEngine.Debug.LogError("Not found quest lesson in resources: " + lessonIdForComplete + ". This very bad. Go to support!");
                return;
            }
            LessonsFromQuestsController.Instance.StartLesson(lessonIdForComplete);
        }

        protected override void CompletePriorityQuest(object result)
        {
            // Any other result, including null, is dropped, so the quest stays active until the
            // matching lesson completes.
            if(result is CardsAppLessonData lessonData && lessonData.Id == lessonIdForComplete)
                base.CompletePriorityQuest(null);
        }
    }
}
