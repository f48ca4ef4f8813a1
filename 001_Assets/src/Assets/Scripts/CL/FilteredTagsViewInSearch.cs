/*
 * Shows a popup of study tags that match the current search text, and hides it when nothing
 * matches or the search field is empty. InitTagList must run before UpdateTagList, because
 * filtering works over the stored tag list. Awake initialises the tag view before any update
 * reaches it.
 */
using System.Collections.Generic;
using CL.Studies;
using CL.UI.Filters;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FilteredTagsViewInSearch : MonoBehaviour
    {
        [SerializeField] private SearchTagsFilter searchTagsFilter;
        [SerializeField] private StudyTagsSearchView tagsView;
        [SerializeField] private GameObject window;
        
        private List<StudyTagData> allStudyTags;

        private void Awake()
        {
            tagsView.Init();
        }

        public void InitTagList(List<StudyTagData> allStudyTags)
        {
            this.allStudyTags = allStudyTags;
        }
        
        public void UpdateTagList()
        {
            
            List<StudyTagData> filteredDatas = searchTagsFilter.GetDataFilteredBySearch(allStudyTags);
            // The window stays hidden for an empty search even if the filter returns tags, but the
            // view still receives the filtered list.
            if (filteredDatas.Count == 0 || searchTagsFilter.IsFieldEmpty())
                window.SetActive(false);
            else
                window.SetActive(true);
            
            tagsView.DataElements = filteredDatas;
        }
        
        /// <summary>
        /// Closes the popup and resets the search filter through its silent reset.
        /// </summary>
        public void Reset()
        {
            TurnOffWindow();
            searchTagsFilter.SilentReset();
        }

        public void TurnOnWindow()
        {
            window.SetActive(true);
        }
        private void TurnOffWindow()
        {
            window.SetActive(false);
        }
    }
}
