/*
 * Shows the user's own authored studies, narrowed by the search text, in the reverse of the order
 * they come back in. The list is rebuilt whenever the window is enabled. While the window stays
 * enabled, it is also rebuilt whenever the main study repository reports a deleted study; the
 * subscription is dropped again on disable.
 */
using System.Collections.Generic;
using CL.UI;
using CL.UI.Tabs;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ProjectWorkTagsManagerWindow : MonoBehaviour
    {
        [SerializeField] protected SearchStudiesFilter searchStudiesFilter;
        [SerializeField] protected GameObject emptySearchMsg;
        [SerializeField] protected StudiesTabEntryClickableListView studiesView;

        private void OnEnable()
        {
            OnProjectWindowTurnedOn();
        }

        private void OnDisable()
        {
            OnProjectWindowTurnedOff();
        }

        private void OnProjectWindowTurnedOn()
        {
            UpdateStudyListByFilters();

            // The subscription exists only while the window is enabled, and the matching removal
            // is in OnProjectWindowTurnedOff, so handlers don't pile up across enable and disable
            // cycles.
            MainStudyRepository.Instance.OnStudyDeleted += UpdateStudyListByFilters;
        }

        private void OnProjectWindowTurnedOff()
        {
            MainStudyRepository.Instance.OnStudyDeleted -= UpdateStudyListByFilters;
        }
        
        
        /*
        Применение на текущий набор данных фильтра поиска.
        */
        public void UpdateStudyListByFilters()
        {
            List<StudiesTabEntryData> filterStudies = FilterStudies();
            
            SetEmptySearchMessage(filterStudies);

            // The list is reversed in place after the empty check, which the reversal can't
            // change; for example [A, B, C] is shown as [C, B, A].
            ReverseStudiesData(filterStudies);
            
            // Обновление отображения мастерских
            studiesView.DataElements = filterStudies;
        }

        private void ReverseStudiesData(List<StudiesTabEntryData> filterStudies)
        {
            filterStudies.Reverse();
        }

        /*
        Формирование сообщения, если был запрошен фильтр, не удовлетворяющий ни одной мастерской.
        */
        private void SetEmptySearchMessage(List<StudiesTabEntryData> filterStudies)
        {
            emptySearchMsg.SetActive(filterStudies.Count == 0);
        }

        /*
        Преимение самого фильтра поиска к набору данных.
        */
        private List<StudiesTabEntryData> FilterStudies()
        {
            // Получение изначального набора данных
            var allMyData = AuthoredStudiesController.Instance.GetMyStudies();
            // Обращение к фильтру поиска с передачей набора данных 
            return searchStudiesFilter.GetDataFilteredBySearch(allMyData);
        }
    }
}
