/*
 * Builds the enter window's study list from every DLC repository, then narrows it by the search
 * filter and by the tag filters chosen in the tag filter manager, whose active tags also form the
 * group list. Awake keeps one static instance, runs Init and gives the unit view an empty list.
 * BuildUnitsOfGroupList then gathers, filters and returns the entries, and shows msgObj when
 * nothing is left.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using CL.Studies;
using UnityEngine;

namespace CL.UI
{
    public class StudiesTabControllerAtEnterWindow : StudiesTabController<StudyTagData, StudyTagGroupGUI, StudyTagClickableGroupsView>
    {
        [SerializeField] private GameObject msgObj;
        [SerializeField] private SearchStudiesFilter searchStudiesFilter;
        [SerializeField] private StudiesTabEntryClickableListView authoredStudiesListView;

        public static StudiesTabControllerAtEnterWindow Instance { get; private set; }

        protected override void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError("Second instance of StudiesTabControllerAtEnterWindow!");

                // A duplicate replaces the registered instance only when
                // PreloaderContent.outOfAccount is set; otherwise it is destroyed and never runs
                // Init.
                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }

            Init();

            unitsOfGroupActiveView.DataElements = new List<StudiesTabEntryData>();
        }

        /// <summary>
        /// Unlike the base version, this only pushes the tag list to the view, without marking an
        /// opened group or opening the first one.
        /// </summary>
        public override void UpdateGroupList()
        {
            List<StudyTagData> groupData = BuildGroupList();

            groupsActiveView.DataElements = groupData;
        }

        protected override List<StudyTagData> BuildGroupList()
        {
            return StudyTagsFilterManager.Instance.GetActiveTagList();
        }

        protected override List<StudiesTabEntryData> BuildUnitsOfGroupList()
        {
            List<StudiesTabEntryData> unitsOfGroupData = new List<StudiesTabEntryData>();
            
            GetStudiesForDLC(unitsOfGroupData);

            // Search runs first and tag filtering works on its result, so an entry must pass both.
            List<StudiesTabEntryData> filteredBySearch = searchStudiesFilter.GetDataFilteredBySearch(unitsOfGroupData);
            List<StudiesTabEntryData> filteredByTags = FilterByTags(filteredBySearch);
            
            msgObj.SetActive(filteredByTags.Count == 0);
            return filteredByTags;
        }

        protected override void GetStudiesForDLC(List<StudiesTabEntryData> unitsDatas)
        {
            foreach (StudyResponseData studyData in ClDlcRepositoryContainer.Instance.GetStudiesOfAllDlcs())
            {
                Study study = studyData.GetStudyWithContentPriority(true);
                unitsDatas.Add(
                    new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.DLC,
                        study.Tags));
            }
        }

        private List<StudiesTabEntryData> FilterByTags(List<StudiesTabEntryData> toFilter)
        {
            return toFilter.Where(data => StudyTagsContainAllFilters(data.Tags, 
                StudyTagsFilterManager.Instance.GetAllChosenFiltersIDs())).ToList();
        }

        /// <summary>
        /// Each filter ID must equal the second ':'-separated part of at least one study tag; for
        /// tags {"level:easy", "topic:grid"}, filters ["grid"] pass and ["grid", "hard"] fail. An
        /// empty filter list passes every study.
        /// </summary>
        private bool StudyTagsContainAllFilters(HashSet<string> studyTags, List<string> filters)
        {
            // A study with no tags fails as soon as any filter is chosen.
            if (studyTags.Count == 0 && filters.Count > 0)
            {
                return false;
            }
            
            foreach (var entry in filters)
            {
                if (studyTags.All(tagOfStudy => tagOfStudy.Split(':')[1] != entry))
                {
                    return false;
                }
            }
            
            return true;
        }
    }
}
