/*
 * Opens a theme through a story. It reads the theme from a "Theme" condition, shows the map and
 * has the NPC tell the theme's story, then starts a lesson. When the matching lesson completes, it
 * unlocks the theme, saves and opens the lesson's facts and updates unlistened counters. Both the
 * normal and the priority paths run the same code.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class BigOpenThemeQuest : PassLessonQuest
    {
        protected const string STORY_TAG = "norlalinStoryAboutTheme";
        protected const string SAY_START_LESSON_TAG = "norlalinSayStartLesson";
        public const string THEME = "Theme";

        protected string theme;

        protected override void PreparePriorityQuest()
        {
            int idx = Data.conditions.FindIndex(condition => condition.type == THEME);

            // Without a Theme condition, base preparation is skipped entirely and theme stays
            // unset.
            if (idx < 0)
            {
                UnityEngine.Debug.LogError("Bad quest configuration. Pass lesson condition-theme not found.");
                return;
            }

            theme = Data.conditions[idx].item;

            base.PreparePriorityQuest();
        }

        protected override void PrepareQuest()
        {
            PreparePriorityQuest();
        }

        public override void Start()
        {
            // A negative lessonIdForComplete means no lesson was configured, so the quest refuses
            // to start.
            if (Data == null || string.IsNullOrEmpty(Data.name) || Data.hidden || lessonIdForComplete < 0)
            {
                UnityEngine.Debug.LogError("Bad init big open theme quest");
                return;
            }

            if (TestView.Instance.TestsIsShowed)
            {
                TestView.Instance.ShowTestView(false);
            }

            QuestGUI.Instance.SetCurrentQuestLabel(LanguageControl.languagecontrol.GetbyIndex(Data.name));


            TestMapController.Instance.ShowMapForNorlalinStory(theme);
            // Each story tag is comma-separated, with the theme first and the text last. For
            // example, "ocean,Waves story" gives "Waves story" for theme "ocean". First throws if
            // no tag matches.
            string NPCSayText = TagRepository.Instance.TagById(STORY_TAG).tags.Select(tag => tag.Split(',')).First(tag => tag.First().Equals(theme)).Last();
            Npc.Say(NPCSayText, fullListening =>
            {
                string phrase = TagRepository.Instance.TagById(SAY_START_LESSON_TAG).tags.GetRandomElement();

                Npc.Say(phrase, fullListen =>
                {
                    // Only the second phrase's fullListen decides whether the lesson starts; the
                    // first phrase's flag is ignored.
                    if (fullListen)
                    {
                        StartLesson();
                    }
                });
            });
        }
        protected override void CompletePriorityQuest(object result)
        {
            var lessonData = result as CardsAppLessonData;
            // Results from other lessons, or results that are not lessons, are ignored, so the
            // quest stays open.
            if (lessonData != null && lessonData.Id == lessonIdForComplete)
            {
                ContentController.Instance.UnlockTheme(theme);

                TestMapController.Instance.AfterNorlalinStory();
                List<string> factThemes = new List<string>();

                lessonData.FactsInLesson().ForEach(fact =>
                {
                    FactsController.Instance.AddCardToSave(fact);
                    FactsController.Instance.ChangeStateCard(fact, CardsState.Opened);
                    // Tags already collected from earlier facts are skipped, so the counter update
                    // gets each tag once.
                    factThemes.AddRange(fact.tags.Where(tg => !factThemes.Contains(tg)));
                });

                CardsViewBase.Instance.UpdateUnListenCounter(factThemes);
                OnComplete.Invoke(null, this);
            }
        }

        protected override void CompleteQuest(object result)
        {
            CompletePriorityQuest(result);
        }
    }
}
