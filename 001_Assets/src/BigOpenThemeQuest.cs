/*
 * Lesson quest tied to a theme read from its Theme condition during priority preparation. Start
 * checks the quest data and lesson id, shows the label and the theme map, then has the NPC say the
 * theme's story line and a random start-lesson line before starting the lesson. Completion accepts
 * only the lesson with the expected id: it restores the map, adds each fact of the lesson as a
 * card marked Listened, clears the label and completes.
 */
using System;
using System.Linq;

public class BigOpenThemeQuest : PassLessonQuest
{
    protected const string STORY_TAG = "norlalinStoryAboutTheme";
    protected const string SAY_START_LESSON_TAG = "norlalinSayStartLesson";

    public const string THEME = "Theme";
    protected string theme;


    protected override void PreparePriorityQuest()
    {
        int indexOfTheme = Data.conditions.FindIndex(condition => condition.type == THEME);
        // With no theme condition, the base preparation is skipped as well.
        if (indexOfTheme < 0)
        {
            UnityEngine.Debug.LogError("Bad quest configuration. Pass lesson condition-theme not found.");
            return;
        }
        theme = Data.conditions[indexOfTheme].item;
        base.PreparePriorityQuest();
    }
    
    public override void Start()
    {
        if (Data == null || string.IsNullOrEmpty(Data.name) || Data.hidden || lessonIdForComplete < 0L)
        {
            UnityEngine.Debug.LogError("Bad init big open theme quest");
            return;
        }
        
        QuestGUI.Instance.SetCurrentQuestLabel(LanguageControl.languagecontrol.GetbyIndex(Data.name));

        TestMapController.Instance.ShowMapForNorlalinStory(theme);

        // Each story tag is comma-separated, and the first one whose first field equals the theme
        // supplies its last field; for example, theme a with tag a,b,c gives c. First throws when
        // no tag matches.
        string prevLessonFullTheme = TagRepository.Instance.TagById(STORY_TAG).tags
            .Select(tag => tag.Split(','))
            .First(tag => tag.First().Equals(theme))
            .Last();

        Npc.Say(prevLessonFullTheme, () =>
        {
            string sayStartLesson = TagRepository.Instance.TagById(SAY_START_LESSON_TAG).tags.GetRandomElement();
            Npc.Say(sayStartLesson, StartLesson);
        });
    }

    protected override void CompletePriorityQuest(object result)
    {
        CardsAppLessonData lessonByQuest = result as CardsAppLessonData;

        if (lessonByQuest == null || lessonByQuest.Id != lessonIdForComplete)
        {
            return;
        }

        TestMapController.Instance.AfterNorlalinStory();
		
        lessonByQuest.FactsInLesson().ForEach(fact =>
        {
            SaveController.Instance.GameDataContainer.AddCard(fact);
            SaveController.Instance.ChangeStateCard(fact, CardsState.Listened);
        });

        QuestGUI.Instance.SetCurrentQuestLabel(null);
        OnComplete(null, this, Npc);
    }
}
