/*
 * A single shared instance that turns every study in MainStudyRepository into an Authored tab
 * entry, reading each study through GetStudyWithDraftPriority(false).
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Assets.Scripts.CL;

namespace CL.UI.Tabs
{
    public class AuthoredStudiesController : MonoBehaviour
    {
        public static AuthoredStudiesController Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        public List<StudiesTabEntryData> GetMyStudies()
        {
            var myStudies = new List<StudiesTabEntryData>();
            foreach (var studyData in MainStudyRepository.Instance.GetStudyList())
            {
                // A study that throws NullReferenceException while being read is logged and left
                // out. The result can therefore be shorter than the repository list, or empty.
                try
                {
                    var study = studyData.GetStudyWithDraftPriority(false);
                    myStudies.Add(new StudiesTabEntryData(study.Label, study.ID, studyData.author, StudiesTabEntryData.StudyTabType.Authored, study.Tags, false));
                }
                catch (NullReferenceException exception)
                {
                    Debug.LogError(exception);
                }
            }

            return myStudies;
        }
    }
}
