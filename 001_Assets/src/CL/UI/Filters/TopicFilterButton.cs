/*
 * Topic filter button. BuildListOfTags caches the topic records behind the tags.
 * GetFilteredListOfTags keeps the topics of the chosen module, or all topics when no module is
 * chosen, and turns each into a tag with a localized label.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using CL.Tags;
using TALVITOR.Tags;

namespace CL.UI.Filters
{
    public class TopicFilterButton : FilterButtonWithStudyTagsList
    {
        private const string LABEL = "cardsapp_label_2";

        private List<Topic> decomposedListOfTopic = new List<Topic>();

        public override void VisitFilterButton(ref ChosenTags chosenTags)
        {
            StudyTagData data;
            chosenTags.TopicID = TryGetChosenData(out data) ? data.Id : string.Empty;
        }

        public override List<StudyTagData> GetFilteredListOfTags(ChosenTags chosenTags)
        {
            // Only the empty string disables the module filter. Example: ModuleID "m2" keeps just
            // the topics whose ModuleID is "m2".
            var filteredDecomposedList = decomposedListOfTopic
                    .Where(t => chosenTags.ModuleID == string.Empty || t.ModuleID == chosenTags.ModuleID);

            var filteredTagsList = filteredDecomposedList.Select(t => 
                new StudyTagData(t.TopicID, LanguageControl.languagecontrol.GetbyIndex(t.TopicID), GetTypeOfHolder())).ToList();

            SetOpenedStateToStudyTagIfNecessary();

            return filteredTagsList;
        }

        protected override List<StudyTagData> BuildListOfTags()
        {
            var (tagsList, decomposedList) = StudyTagsHolder.Instance.GetListsOfTopicTagsAndDecomposedTopics();
            // The cache stays empty until this runs, so earlier filtering yields no tags.
            decomposedListOfTopic = decomposedList;

            return tagsList;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
