/*
 * Drives the laboratory study search: the user picks a DLC, may pick tag filters, and the study
 * list is rebuilt from that DLC's studies. Choosing a DLC, choosing a tag and resetting the
 * filters all end in UpdateSearchWindowResults, which passes the DLC's studies through the
 * search-text filter and then the tag filter before showing them. The chosen DLC is kept in
 * currentDlc, and its data id selects which studies are searched, so a DLC has to be chosen before
 * results can be computed.
 */
using System.Collections.Generic;
using CL.Tags;
using CL.UI;
using CL.UI.Filters;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class LaboratoryTagsManagerWindow : FilterWindow<FilterButtonWithStudyTagsList, StudyTagsFilters, StudyTagData, global::CL.Tags.StudyTagsFilterManager>
    {
        public static LaboratoryTagsManagerWindow Instance { get; private set; }
        
        [SerializeField] private DlcsView dlcsView;
        [SerializeField] private GameObject tagsFiltersBlocker;
        
        [SerializeField] protected SearchStudiesFilter searchStudiesFilter;
        [SerializeField] protected GameObject emptySearchMsg;
        [SerializeField] protected StudiesTabEntryClickableListView studiesView;
        
        /// <summary>
        /// Item1 records whether any DLC has been chosen yet; Item2 is the chosen element.
        /// </summary>
        private (bool, DlcAsSubjectGUI) currentDlc = 
            new (false, null);

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => { Instance = newInstance; });
            
            dlcsView.Init();
            // Resetting the filters refreshes the shown studies through the same path as choosing
            // a filter.
            filterManager.SetOnFilterResetedAction(UpdateSearchWindowResults);
        }

        private void Start()
        {
        }

        public void ChooseDlcAsSubject(DlcAsSubjectGUI gui)
        {
            // Only one DLC element is shown as active: the previous one is switched off before the
            // new one is switched on.
            if (currentDlc.Item1)
            {
                currentDlc.Item2.SetStateOfActiveness(false);
            }

            currentDlc.Item1 = true;
            currentDlc.Item2 = gui;
            currentDlc.Item2.SetStateOfActiveness(true);
            
            // Nothing in this class activates the blocker again, so after the first DLC choice it
            // stays off.
            tagsFiltersBlocker.SetActive(false);
            
            UpdateSearchWindowResults();
        }

        private void LoadDlcDataElements()
        {
            List<string> repositoriesIds = ClDlcRepositoryContainer.Instance.GetDlcRepositoriesIds();
            List<DlcAsSubjectData> listOfSubjects = new List<DlcAsSubjectData>();
            foreach (var repositoriesId in repositoriesIds)
            {
                listOfSubjects.Add(new DlcAsSubjectData(repositoriesId));
            }
            dlcsView.DataElements = listOfSubjects;
        }

        public override void ChooseTagAndCloseFilterWindow(StudyTagData data)
        {
            base.ChooseTagAndCloseFilterWindow(data);
            
            UpdateSearchWindowResults();
        }

        public override void UpdateSearchWindowResults()
        {
            UpdateSearchedStudiesViewByChosenFilters(currentDlc.Item2.GetData().Id, 
                filterManager.GetAllChosenFiltersIDs());
        }
        
        /// <summary>
        /// Отображение всех подходящих мастерских, подходящих под выбранные фильтры
        /// </summary>
        private void UpdateSearchedStudiesViewByChosenFilters(string dlcId, List<string> filters)
        {
            // The studies are narrowed in a fixed order: the DLC's studies, then the search text,
            // then the chosen tag filter ids; an empty result turns on the empty-search message.
            List<StudiesTabEntryData> studiesWithThisTagAndByDlc = DLCStudiesController.Instance.GetStudiesForDLC(dlcId);
            List<StudiesTabEntryData> searchFiltered = searchStudiesFilter.GetDataFilteredBySearch(studiesWithThisTagAndByDlc);
            
            List<StudiesTabEntryData> dataSetOfStudies = FilterByTags(searchFiltered, filters);
            
            emptySearchMsg.SetActive(dataSetOfStudies.Count == 0);
            studiesView.DataElements = dataSetOfStudies;
        }
    }
}
