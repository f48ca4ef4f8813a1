/*
 * Builds the subject filter's tags from the repository entry under SUBJECTS_TAG. Each id becomes a
 * StudyTagData with its localized label and this filter's holder type. The localized LABEL names
 * the filter when nothing is chosen.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;

namespace CL.UI.Filters
{
	public class SubjectFilter : LaboratoryFilter
    {
        const string SUBJECTS_TAG = "study_tag_subjects";

        const string LABEL = "newcl_label_1373";

        protected override List<StudyTagData> BuildListOfTags()
        {
            List<StudyTagData> tags = new List<StudyTagData>();

            foreach (string tag in TagRepository.Instance.TagById(SUBJECTS_TAG).tags)
            {
                tags.Add(new StudyTagData(tag, LanguageControl.languagecontrol.GetbyIndex(tag), GetTypeOfHolder()));
            }
            return tags;
        }

        public override string GetFilterTag()
        {
            return SUBJECTS_TAG;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }

    }
}
