/*
 * Singleton that turns the studies held by ClDlcRepositoryContainer into list entries for the
 * study tabs. For each study, both methods take the content-priority version for label, ID and
 * tags, pair it with the stored author, and mark the entry as DLC. One method covers all DLCs and
 * the other a single DLC id. Each call builds and returns a new list.
 */
using System.Collections.Generic;
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.UI
{
    public class DLCStudiesController : MonoBehaviour
    {
        //управление данными
        public static DLCStudiesController Instance { get; private set; }

        protected void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
        }

        public List<StudiesTabEntryData> GetStudiesOfAllDLC()
        {
            var studiesAtDLC = new List<StudiesTabEntryData>();

            foreach (var study in ClDlcRepositoryContainer.Instance.GetStudiesOfAllDlcs())
            {
                var localStudy = study.GetStudyWithContentPriority(false);
                studiesAtDLC.Add(new StudiesTabEntryData
                (
                    localStudy.Label,
                    localStudy.ID,
                    study.author,
                    StudiesTabEntryData.StudyTabType.DLC,
                    localStudy.Tags
                ));
            }

            return studiesAtDLC;
        }

        /// <summary>
        /// Same mapping as GetStudiesOfAllDLC, limited to the studies that ClDlcRepositoryContainer
        /// returns for one DLC id, in the order they are returned.
        /// </summary>
        public List<StudiesTabEntryData> GetStudiesForDLC(string dlcId)
        {
            var studies = new List<StudiesTabEntryData>();
            var dlcStudies = ClDlcRepositoryContainer.Instance.GetStudiesOfDLC(dlcId);
            
            foreach (var studyData in dlcStudies)
            {
                var localStudy = studyData.GetStudyWithContentPriority(false);

                studies.Add( 
                    new StudiesTabEntryData(localStudy.Label,
                        localStudy.ID,
                        studyData.author,
                        StudiesTabEntryData.StudyTabType.DLC,
                        localStudy.Tags)
                    );
            }

            return studies;
        }
    }
}
