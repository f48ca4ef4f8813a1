/*
 * Tag data: a localization id, a label and the filter type the tag belongs to.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public class StudyTagData : DataWithFilterType<StudyTagsFilters>
    {
        public StudyTagData(string tagLabelID, string label, StudyTagsFilters studyFilterType)
            : base(tagLabelID, label, studyFilterType) { }
    }
}
