/*
 * Shows the user's own studies in a clickable list, narrowed by the search filter, and registers
 * itself as the static Instance through SingletonHelper. The list is rebuilt from
 * StudiesTabControllerAtEnterWindow whenever the object is enabled or UpdateStudyList is called.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using CL.UI;
using CL.UI.Filters;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
    public class ListWithAuthoredStudiesWindow : MonoBehaviour
    {
        [FormerlySerializedAs("studiesTabEntryListView")] [SerializeField]
        private StudiesTabEntryClickableListView studiesTabEntryClickableListView;

        [SerializeField] private SearchStudiesFilter searchStudiesFilter;

        public static ListWithAuthoredStudiesWindow Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => { Instance = newInstance; });
        }

        public void UpdateStudyList()
        {
            // Each call gets a freshly built list, so filtering it leaves the controller's data
            // untouched.
            List<StudiesTabEntryData> allStudyDatas =
                StudiesTabControllerAtEnterWindow.Instance.GetMyStudies();
            List<StudiesTabEntryData> filteredDatas = searchStudiesFilter.GetDataFilteredBySearch(allStudyDatas);
            studiesTabEntryClickableListView.DataElements = filteredDatas;
        }
        
        void OnEnable()
        {
            UpdateStudyList();
        }
    }
}
