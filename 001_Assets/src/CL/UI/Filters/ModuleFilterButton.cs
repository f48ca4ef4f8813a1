/*
 * Module filter button. BuildListOfTags also caches the module records behind the tags.
 * GetFilteredListOfTags narrows those records by the chosen subject and class, and turns each
 * remaining module into a tag with a localized label.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using CL.Tags;
using TALVITOR.Tags;

namespace CL.UI.Filters
{
    public class ModuleFilterButton : FilterButtonWithStudyTagsList
    {
        private const string LABEL = "fact_label_260";

        private List<Module> decomposedListOfModules = new List<Module>();

        public override List<StudyTagData> GetFilteredListOfTags(ChosenTags chosenTags)
        {
            // Only the empty string counts as "no filter"; a null ID would be compared literally.
            // Example: SubjectID "s1" with an empty ClassID keeps every module whose SubjectID is
            // "s1", whatever its classes.
            var filteredDecomposedList = decomposedListOfModules
                .Where(m => (chosenTags.SubjectID == string.Empty || m.SubjectID == chosenTags.SubjectID) && 
                            (chosenTags.ClassID == string.Empty || m.ClassIDs.Contains(chosenTags.ClassID)));

            // ToList evaluates the lazy Where immediately, so the result is fixed before the
            // opened state is updated.
            var filteredTagsList = filteredDecomposedList.Select(m => new StudyTagData(m.ModuleID,
                LanguageControl.languagecontrol.GetbyIndex(m.ModuleID), GetTypeOfHolder())).ToList();

            SetOpenedStateToStudyTagIfNecessary();

            return filteredTagsList;
        }

        protected override List<StudyTagData> BuildListOfTags()
        {
            var (tagsList, decomposedList) = StudyTagsHolder.Instance.GetListsOfModuleTagsAndDecomposedModules();
            // The cache stays an empty list until this runs, so filtering before the build returns
            // no tags.
            decomposedListOfModules = decomposedList;

            return tagsList;
        }

        public override void VisitFilterButton(ref ChosenTags chosenTags)
        {
            StudyTagData data;
            chosenTags.ModuleID = TryGetChosenData(out data) ? data.Id : string.Empty;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
