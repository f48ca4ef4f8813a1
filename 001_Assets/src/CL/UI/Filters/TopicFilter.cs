/*
 * Reads topic entries of the form topic:module into tags and into a private topic list, then
 * filters that list by module. GetFilteredListOfTags keeps topics whose ModuleID equals the given
 * id, or all topics for an empty string, in repository order. BuildListOfTags must have run first.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;

namespace CL.UI.Filters
{
	public class TopicFilter : LaboratoryFilter
    {
        const string TOPICS_TAG = "study_tag_topics";

        const string LABEL = "cardsapp_label_2";

        const int INDEX_OF_TOPIC_ID = 0;
        const int INDEX_OF_MODULE_ID = 1;

        private class Topic
        {
            public string TopicID;
            public string ModuleID;

            public Topic(string topicID, string moduleID)
            {
                TopicID = topicID;
                ModuleID = moduleID;
            }
        }
        /// <summary>
        /// Filled by BuildListOfTags and not cleared there, so each call appends its topics again.
        /// </summary>
        private List<Topic> decomposedListOfTopic = new List<Topic>();

        public List<StudyTagData> GetFilteredListOfTags(string moduleID)
        {
            var topicsWithModule =
                    decomposedListOfTopic
                    .Where(t => moduleID == string.Empty || t.ModuleID == moduleID);

            var result =
                    topicsWithModule
                    .Select(t => new StudyTagData(
                            t.TopicID,
                            LanguageControl.languagecontrol.GetbyIndex(t.TopicID),
                            GetTypeOfHolder()))

                    .ToList();

            SetOpenedStateToStudyTagIfNecessary();

            return result;
        }

        protected override List<StudyTagData> BuildListOfTags()
        {
            List<StudyTagData> tags = new List<StudyTagData>();
            foreach (string unZippedTopic in TagRepository.Instance.TagById(TOPICS_TAG).tags)
            {
                // Needs at least two colon-separated parts; parts after the second are ignored.
                var topicInfo = unZippedTopic.Split(':');

                tags.Add(new StudyTagData(
                    topicInfo[INDEX_OF_TOPIC_ID], 
                    LanguageControl.languagecontrol.GetbyIndex(topicInfo[INDEX_OF_TOPIC_ID]),
                    GetTypeOfHolder()));

                decomposedListOfTopic.Add(new Topic(topicInfo[INDEX_OF_TOPIC_ID], topicInfo[INDEX_OF_MODULE_ID]));
            }
            return tags;
        }

        public override string GetFilterTag()
        {
            return TOPICS_TAG;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
