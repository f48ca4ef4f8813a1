/*
 * Shows one of two study lists in the same list view: the user's authored studies, read directly
 * from AuthoredStudiesController, or studies available for editing, delivered by a callback from
 * MainStudyRepository. Both paths run the entries through the search filter, show the empty-search
 * message when nothing is left, and hand the result to the list view. The showingEditorStudies
 * flag picks the path, and the two button handlers set it and redraw. While enabled, the tab also
 * redraws whenever the repository reports a deleted study.
 */
using CL.UI.Tabs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class EditorStudiesTab : MonoBehaviour
    {
        [SerializeField] StudiesTabEntryClickableListView studiesTabEntryClickableListView;
        [SerializeField] SearchStudiesFilter searchStudiesFilter;
        [SerializeField] Button createStudyButton;
        [SerializeField] Button authoredStudiesButton;
        [SerializeField] Button studiesForEditorButton;
        [SerializeField] protected GameObject emptySearchMsg;

        /// <summary>
        /// False by default, so a freshly enabled tab lists authored studies.
        /// </summary>
        private bool showingEditorStudies;

        private void OnEnable()
        {
            UpdateWindow();
            // Unsubscribed in OnDisable, so deletions only trigger redraws while the tab is
            // active.
            MainStudyRepository.Instance.OnStudyDeleted += UpdateWindow;
        }

        private void OnDisable()
        {
            MainStudyRepository.Instance.OnStudyDeleted -= UpdateWindow;
        }

        public void OnShowAuthoredStudiesPressed()
        {
            showingEditorStudies = false;
            UpdateWindow();
        }

        public void OnShowStudiesForEditorPressed()
        {
            showingEditorStudies = true;
            UpdateWindow();
        }

        private void UpdateWindow()
        {
            // Each mode shows only the button that switches to the other mode, and the create
            // button is shown only in authored mode.
            if (!showingEditorStudies)
            {
                authoredStudiesButton.gameObject.SetActive(false);
                studiesForEditorButton.gameObject.SetActive(true);
                createStudyButton.gameObject.SetActive(true);
                ShowAuthoredStudies();
            }
            else
            {
                authoredStudiesButton.gameObject.SetActive(true);
                studiesForEditorButton.gameObject.SetActive(false);
                createStudyButton.gameObject.SetActive(false);
                ShowStudiesForEditing();
            }          
        }     

        /// <summary>
        /// Refreshes the current mode's list without touching the button states.
        /// </summary>
        public void UpdateFoundStudiesResults()
        {
            if (showingEditorStudies)
                ShowStudiesForEditing();
            else
                ShowAuthoredStudies();
        }

        private void ShowAuthoredStudies()
        {
            List<StudiesTabEntryData> entryDatas = AuthoredStudiesController.Instance.GetMyStudies();
            List<StudiesTabEntryData> dataFilteredBySearch = searchStudiesFilter.GetDataFilteredBySearch(entryDatas);
            emptySearchMsg.SetActive(dataFilteredBySearch.Count == 0);
            studiesTabEntryClickableListView.DataElements = dataFilteredBySearch;
        }

        private void ShowStudiesForEditing()
        {
            // The list and the empty message are updated inside the callback, so they change only
            // when the repository delivers the studies.
            MainStudyRepository.Instance.GetEditorStudies((studies) =>
            {
                List<StudiesTabEntryData> entryDatas = GetEntryDatas(studies);
                List<StudiesTabEntryData> dataFilteredBySearch = searchStudiesFilter.GetDataFilteredBySearch(entryDatas);
                emptySearchMsg.SetActive(dataFilteredBySearch.Count == 0);
                studiesTabEntryClickableListView.DataElements = dataFilteredBySearch;
            });
        }

        List<StudiesTabEntryData> GetEntryDatas(List<StudyResponseData> responseDataList)
        {
            List<StudiesTabEntryData> entryDatas = new List<StudiesTabEntryData>();
            foreach (var responseData in responseDataList)
            {
                // A study whose data raises NullReferenceException is logged and skipped, so one
                // broken entry doesn't empty the whole list.
                try
                {
                    var study = responseData.GetStudyWithDraftPriority(true);
                    entryDatas.Add(new StudiesTabEntryData(
                        study.Label,
                        study.ID,
                        responseData.author,
                        StudiesTabEntryData.StudyTabType.ForEditor,
                        study.Tags,
                        false));
                }
                catch (NullReferenceException e)
                {
                    Debug.LogError(e);
                }
            }
            
            return entryDatas;
        }

        
    }
}
