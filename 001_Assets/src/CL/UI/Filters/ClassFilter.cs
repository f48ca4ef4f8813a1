/*
 * Builds the class filter's tags from the repository entry under CLASSES_TAG. Each id becomes a
 * StudyTagData with its localized label and this filter's holder type. The localized LABEL names
 * the filter when nothing is chosen.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;

namespace CL.UI.Filters
{
	public class ClassFilter : LaboratoryFilter
    {
        const string CLASSES_TAG = "study_tag_classes";

        const string LABEL = "classroom_label";
        
        protected override List<StudyTagData> BuildListOfTags()
        {
            List<StudyTagData> tags = new List<StudyTagData>();

            foreach (string tag in TagRepository.Instance.TagById(CLASSES_TAG).tags)
            {
                tags.Add(new StudyTagData(tag, LanguageControl.languagecontrol.GetbyIndex(tag), GetTypeOfHolder() ));
            }
            return tags;
        }

        public override string GetFilterTag()
        {
            return CLASSES_TAG;
        }

        protected override string GetDefaultName()
        {
            return LanguageControl.languagecontrol.GetbyIndex(LABEL);
        }
    }
}
