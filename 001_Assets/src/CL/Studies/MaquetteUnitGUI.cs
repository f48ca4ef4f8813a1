/*
 * List entry for a maquette study. On top of the base entry UI, it wires the walkthrough start and
 * continue buttons and refreshes them for this entry's ID. A click on the entry or on either
 * button opens the study from MaquettesStudyRepository in a new DemoMode, so continuing starts
 * fresh, just like starting.
 */
using CL.UI.ListView;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Maquettes;
using Debug = UnityEngine.Debug;

namespace CL.Studies
{
    public class MaquetteUnitGUI : StudyUnitGUI
    {
        [UnityEngine.SerializeField] private WalkthroughButtonsUpdaterForMaquettes walkthroughButtonsUpdater;

        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            
            //WalkThrough: запуск/продолжение
            walkthroughButtonsUpdater.InitializeButtons(OnStartWalkthroughClicked, OnContinueWalkthroughClicked);
            walkthroughButtonsUpdater.UpdateButtons(data.ID);
        }

        public override void OnClick()
        {
            StartMaquetteAsNew();
        }

        private void OnStartWalkthroughClicked()
        {
            StartMaquetteAsNew();
        }

        private void OnContinueWalkthroughClicked()
        {
            StartMaquetteAsNew();
        }

        private void StartMaquetteAsNew()
        {
            var walkthroughMode = new DemoMode();
            OpenMaquetteStudy(walkthroughMode);
        }

        private void OpenMaquetteStudy(CanvasMode mode)
        {
            // When the ID is missing from the repository, nothing opens; only an error naming the
            // ID and author is logged.
            if (MaquettesStudyRepository.Instance.ContainsStudy(data.ID))
            {
                var study = MaquettesStudyRepository.Instance.StudyById(data.ID)
                    .GetStudyWithDraftPriority(false, out var checkModeratedDraft);
            
                // The draft flag returned by GetStudyWithDraftPriority is passed on to the
                // media-checking loader together with the chosen study.
                CanvasCL.Instance.LoadStudyWithMediaCheck(study, checkModeratedDraft, "", mode);
            }
            else
            { 
                Debug.LogError($"Tried to open maquette {data.ID} by {data.Author}. Failed"); 
            }
        }
    }
}
