/*
 * Fills a studies list with the studies from StudiesTabControllerAtEnterWindow, narrowed by the
 * search filter. UpdateWindow is the public entry point. It reads the controller's studies, passes
 * them through SearchStudiesFilter.GetDataFilteredBySearch and assigns the result to the list
 * view's DataElements.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ListWithStudiesWindow : MonoBehaviour
    {
        [SerializeField] private StudiesTabEntryListView studiesTabEntryListView;
        [SerializeField] private SearchStudiesFilter searchStudiesFilter;

        public void UpdateWindow()
        {
            UpdateStudyList();
        }

        private void UpdateStudyList()
        {
            List<StudiesTabEntryData> chosenStudies = StudiesTabControllerAtEnterWindow.Instance.GetMyStudies();
            List<StudiesTabEntryData> chosenStudiesFilteredBySearch = searchStudiesFilter.GetDataFilteredBySearch(chosenStudies);
            studiesTabEntryListView.DataElements = chosenStudiesFilteredBySearch;
        }
    }
}
