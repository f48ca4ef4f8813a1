/*
 * A filter manager for study tags whose filter buttons come from a list set in the inspector. Each
 * button builds its tag list on Start. The variants shown for a filter type are narrowed by the
 * tags already chosen on every button before they are pushed to the tag view.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using CL.UI.Filters;
using UnityEngine;
using TALVITOR.Tags;

namespace CL.Tags
{
    public class StudyTagsFilterManager : FilterManager<FilterButtonWithStudyTagsList, StudyTagsFilters,
        StudyTagData>
    {
        [SerializeField] private List<FilterButtonWithStudyTagsList> filterButtons;
        [SerializeField] protected Studies.StudyTagClickableGroupsView studyTagsView;

        protected override void BuildFiltersList()
        {
            this.filters = this.filterButtons;
        }

        protected void Start()
        {
            foreach (var filterButton in filters)
            {
                filterButton.CreateListOfFilterTags();
            }
        }

        /// <summary>
        /// Chosen tags are gathered from every button first, so the list offered for one type
        /// depends on the choices made in the others.
        /// </summary>
        protected override void UpdateActiveFilterVariantsListByFilterType(StudyTagsFilters filterType)
        {
            FilterButtonWithStudyTagsList filterByType = GetFilterButtonByFilterType(filterType);
            activeFilterVariantsList = filterByType.GetFilteredListOfTags(GetChosenTags());
            SetNewParentToFilterVariantsWindow(filterByType);
        }

        /// <summary>
        /// Returns null when no button reports the given type, as List.Find does.
        /// </summary>
        protected override FilterButtonWithStudyTagsList GetFilterButtonByFilterType(StudyTagsFilters filterType)
        {
            return filterButtons.Find(filter => filter.GetTypeOfHolder() == filterType);
        }

        private ChosenTags GetChosenTags()
        {
            var chosenTags = new ChosenTags();
            foreach (var filterButton in filterButtons)
            {
                filterButton.VisitFilterButton(ref chosenTags);
            }

            return chosenTags;
        }

        protected override void UpdateTagsList()
        {
            studyTagsView.DataElements = this.activeFilterVariantsList;
        }
    }
}
