/*
 * Singleton tab controller that lists the maquette studies from the repository as tab entries and
 * opens one in demo mode by its position in that list. Opening records the study ID as the current
 * maquette and rebuilds the entry list before the study is loaded with a media check.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.Maquettes;
using Assets.Scripts.CL.UI;
using CL;
using CL.Studies;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class MaquetteTabController : TabControllerUnitView<StudiesTabEntryData, MaquetteUnitGUI, MaquettesClickableListView>
    {
        [SerializeField] private Transform blocksRoot;

        public const int DEFAULT_MAQUETTE_ID = 0;
        public const int TWO_GRAPHS_MAQUETTE_ID = 1;

        private (bool, long) currentOpenedMaquette = (false, 0);

        private SensorDataForWidget sensorDataForWidget;

        public static MaquetteTabController Instance { get; private set; }

        protected override void Awake()
        {
            // A later instance takes over only when PreloaderContent.outOfAccount is set.
            // Otherwise it destroys its own GameObject and returns before base.Awake, so it never
            // initializes.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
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

            base.Awake();
        }

        protected override List<StudiesTabEntryData> BuildUnitsOfGroupList()
        {
            List<StudiesTabEntryData> entries = new List<StudiesTabEntryData>();
            List<StudyResponseData> studyList = MaquettesStudyRepository.Instance.GetStudyList();
            foreach (StudyResponseData studyResponse in studyList)
            {
                Study study = studyResponse.GetStudyWithDraftPriority(false);
                entries.Add(new StudiesTabEntryData(study.Label, study.ID, studyResponse.author,
                    StudiesTabEntryData.StudyTabType.Maquette, study.Tags, false));
            }

            return entries;
        }

        public void SetMaquette(int maquetteID)
        {
            // maquetteID is an index into the repository's study list, not a study ID; an index
            // outside the list throws ArgumentOutOfRangeException.
            var study = MaquettesStudyRepository.Instance.GetStudyList()[maquetteID].GetStudyWithDraftPriority(false, out var gotDraft);
            UpdateNewOpenedMaquette(study.ID);
            CanvasCL.Instance.LoadStudyWithMediaCheck(study, gotDraft, "", new DemoMode());
        }

        public void UpdateNewOpenedMaquette(long studyID)
        {
            // The study ID, not the list index, is stored as the current maquette.
            currentOpenedMaquette = (true, studyID);
            UpdateUnitsOfGroupList();
        }
    }
}
