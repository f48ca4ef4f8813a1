/*
 * Filter button listing subject tags. Its chosen tag's Id is written to ChosenTags.SubjectID, or
 * an empty string when nothing is chosen.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.Tags;
using TALVITOR.Tags;

namespace CL.UI.Filters
{
    public class SubjectFilterButton : FilterButtonWithStudyTagsList
    {
        private const string LABEL = "newcl_label_1373";

        public override void VisitFilterButton(ref ChosenTags chosenTags)
        {
            StudyTagData data;
            // An empty string here lets the module filter accept every subject.
            chosenTags.SubjectID = TryGetChosenData(out data) ? data.Id : string.Empty;
        }

        protected override List<StudyTagData> BuildListOfTags()
        {
            return StudyTagsHolder.Instance.GetListOfSubjectTags();
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
