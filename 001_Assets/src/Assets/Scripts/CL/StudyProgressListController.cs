/*
 * Single-instance controller for the progress selection window. ShowWindowForStudy remembers the
 * study and the delegate that opens it, fills the list from the repository, and shows the window
 * only when at least one snapshot exists. The rows later call OpenAwaitingStudy, RefreshList and
 * HideWindow, which all work on that remembered pair.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.CL
{
    public class StudyProgressListController : MonoBehaviour
    {
        [SerializeField] private StudyProgressListView progressList = null;
        [SerializeField] private GameObject window = null;

        private (Study study, Action loadStudyDelegate) currentStudy;

        public static StudyProgressListController Instance;

        /// <summary>
        /// A second instance is destroyed, except when PreloaderContent.outOfAccount is set; in
        /// that case the newest instance takes over.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                }
                else
                {
                    Instance = this;
                }
            }
        }

        private void Start()
        {
            progressList.Init();
        }

        public void ShowWindowForStudy(Study study, Action loadStudyDelegate)
        {
            // The pair is stored even when no snapshots exist and the window stays closed.
            currentStudy = (study, loadStudyDelegate);
            if(ShowUserProgressForStudy(study.ID) > 0) window.SetActive(true);
        }

        public void OpenAwaitingStudy()
        {
            Debug.Log("OpenAwaitingStudy");
            currentStudy.loadStudyDelegate();
        }

        public void RefreshList()
        {
            ShowUserProgressForStudy(currentStudy.study.ID);
        }

        public void HideWindow()
        {
            currentStudy = (null, null);
            window.SetActive(false);
        }

        /// <summary>
        /// Returns the snapshot count so that ShowWindowForStudy can decide whether to open the
        /// window.
        /// </summary>
        private int ShowUserProgressForStudy (long studyID)
        {
            List<StudyProgress> progresses = StudyProgressRepository.Instance.GetProgressesForStudy(studyID);
            progressList.SetData(progresses);
            return progresses.Count;
        }
    }
} 
