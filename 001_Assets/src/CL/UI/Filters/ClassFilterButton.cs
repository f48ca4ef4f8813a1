/*
 * Filter button listing class tags. Its chosen tag's Id is written to ChosenTags.ClassID, or an
 * empty string when nothing is chosen.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.Tags;
using TALVITOR.Tags;

namespace CL.UI.Filters
{
    public class ClassFilterButton : FilterButtonWithStudyTagsList
    {
        private const string LABEL = "classroom_label";

        protected override List<StudyTagData> BuildListOfTags()
        {
            return StudyTagsHolder.Instance.GetListOfClassesTags();
        }

        public override void VisitFilterButton(ref ChosenTags chosenTags)
        {
            StudyTagData data;
            // An empty string here means "no class filter". The module filter treats it that way.
            chosenTags.ClassID = TryGetChosenData(out data) ? data.Id : string.Empty;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
