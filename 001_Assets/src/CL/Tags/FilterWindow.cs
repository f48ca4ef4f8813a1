/*
 * A base for filter windows that pass tag choices and resets on to their filter manager and filter
 * study entries by tags. The file also declares a tag group element that closes the laboratory tag
 * filter window when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.Tags
{
    public abstract class FilterWindow<U, T, D, F> : MonoBehaviour
        where U : UI.Filters.FilterButton<T, D>
        where T : Enum
        where D : UI.Filters.DataWithFilterType<T>
        where F : FilterManager<U, T, D>
    {
        [SerializeField] protected F filterManager;

        public abstract void UpdateSearchWindowResults();

        public void UpdateOpenedFilterTagList()
        {
            filterManager.UpdateOpenedFilterTagList();
        }

        public void ChooseTagAndOpenNextFilterWindow(D data)
        {
            filterManager.ChooseTagAndOpenNextFilter(data);
        }

        public virtual void ChooseTagAndCloseFilterWindow(D data)
        {
            filterManager.ChooseTagAndCloseFilterWindow(data);
        }

        public virtual void ResetAllFilters()
        {
            filterManager.ResetAllFilters();
        }

        protected List<StudiesTabEntryData> FilterByTags(List<StudiesTabEntryData> toFilter,
            List<string> filters)
        {
            // With no filters, the input list itself is returned, not a copy.
            if (filters.Count == 0)
            {
                return toFilter;
            }

            return toFilter.Where(data => StudyTagsContainAllFilters(data.Tags, filters)).ToList();
        }

        /// <summary>
        /// A study passes only if every filter equals the second colon-separated segment of at
        /// least one of its tags. Example: tags {"grade:7"} pass filters ["7"] but not
        /// ["7","math"]. A study with no tags fails any non-empty filter list.
        /// </summary>
        private bool StudyTagsContainAllFilters(HashSet<string> studyTags, List<string> filters)
        {
            foreach (var entry in filters)
                if (studyTags.All(tagOfStudy => tagOfStudy.Split(':')[1] != entry))
                {
                    return false;
                }

            return true;
        }
    }

    public class StudyTagAtLaboratoryFilterVariantsWindow : Studies.StudyTagGroupGUI
    {
        public override void OnClick()
        {
            LaboratoryTagsManagerWindow.Instance.ChooseTagAndCloseFilterWindow(data);
        }
    }
}
