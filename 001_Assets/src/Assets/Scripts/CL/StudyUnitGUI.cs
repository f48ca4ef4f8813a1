/*
 * Base class for a study entry in a list. It opens the study it holds in a given canvas mode from
 * one of three sources: the user's authored studies, a DLC repository, or the temporary repository
 * for drafts. It also deletes the study after a confirmation. When a progress check is requested
 * and saved progress exists, the progress window is shown first, and loading waits for its
 * callback.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public abstract class StudyUnitGUI : UnitOfGroupGUI<StudiesTabEntryData>
    {
        private const string REMOVE_STUDY_LABEL = "interface_label_1192";
        private const string STUDY_NOT_FOUND_IN_DLC = "newcl_label_1327";
        private const string YOU_ARE_NOT_AUTHOR = "newcl_label_1329";

        protected void OpenAuthoredStudy(CanvasMode mode, bool withProgressCheck)
        {
            // The study must be in the main repository and have either no author or the signed-in
            // username as author; any other case, including a missing study, falls through to the
            // error message.
            if (MainStudyRepository.Instance.ContainsStudy(data.ID))
            {
                if (string.IsNullOrEmpty(data.Author) || data.Author == Authorization.OfflineLicenseController.Username)
                {
                    bool personal;
                    // Authored studies are loaded with an empty dlc id, while DLC studies pass the
                    // id of the repository they were found in.
                    Study study = MainStudyRepository.Instance.StudyById(data.ID).GetStudyWithDraftPriority(false, out personal);

                    if (withProgressCheck)
                        OpenStudyWithProgressCheck(study, personal, "", mode);
                    else
                        CanvasCL.Instance.LoadStudyWithMediaCheck(study, personal, "", mode);
                    return;
                }
            }

            Debug.LogError($"Tried to open study {data.ID} by {data.Author}. Failed");
            LoadingProgress.instance.RedProgramMessageShow(YOU_ARE_NOT_AUTHOR, null, 3f);
        }
        
        protected void OpenDLCStudy(CanvasMode mode, bool withProgressCheck)
        {
            var result = ClDlcRepositoryContainer.Instance.TryFindStudy(data.ID);
            if (result.isFound)
            {
                Study study = ClDlcRepositoryContainer.Instance.GetDlcRepository(result.id).StudyById(data.ID).GetStudyWithContentPriority(false, out bool personal);

                if (withProgressCheck)
                    OpenStudyWithProgressCheck(study, personal, result.id, mode);
                else
                    CanvasCL.Instance.LoadStudyWithMediaCheck(study, personal, result.id, mode);
            }
            else
            {
                Debug.LogError($"Tried to open study {data.ID} from dlc. Failed");
                LoadingProgress.instance.RedProgramMessageShow(STUDY_NOT_FOUND_IN_DLC, null, 3f);
            }
        }
        
        private void OpenStudyWithProgressCheck(Study study, bool personal, string dlc, CanvasMode mode)
        {
            // Without saved progress the study loads at once and the enter window closes;
            // otherwise the progress window holds the load as its callback.
            if (!StudyProgressRepository.Instance.HasProgressesForStudy(data.ID))
            {
                CanvasCL.Instance.LoadStudyWithMediaCheck(study, personal, dlc, mode);
                EnterWindowTabsManager.Instance.CloseEnterWindow();
                return;
            }
            StudyProgressListController.Instance.ShowWindowForStudy(study, () => CanvasCL.Instance.LoadStudyWithMediaCheck(study, personal, dlc, mode));
        }
    
        protected void OpenDraft(CanvasMode mode)
        {
            LoadingProgress.isOn = true;
            // The draft comes from the cache if its media check passes and is downloaded
            // otherwise; the loaded study is given this entry's ID before it is loaded.
            TemporaryStudyRepository.Instance.GetStudyWithMedia(data.ID, true, null, study =>
            {
                study.SetID(data.ID);
                CanvasCL.Instance.LoadStudy(study, mode);
                Debug.Log($"loaded study {data.ID}");
                LoadingProgress.isOn = false;
            });
        }
        
        public void SpawnWindowAndTryDeleteStudy()
        {
            // DeleteStudy runs only if the confirmation is accepted; the prompt is the localized
            // label, a line break, then the study label.
            WindowConfirmation.Instance.InvokeWindowConfirmation(DeleteStudy, LanguageControl.languagecontrol.GetbyIndex(REMOVE_STUDY_LABEL) + "\n" + data.Label);
        }
        
        private void DeleteStudy()
        {
            MainStudyRepository.Instance.RemoveStudy(data.ID);
        }

        public override float GetGUIWidthWithNoText()
        {
            // For example, a dummy 300 wide with side paddings summing to 20 gives 280.
            return rectOfPrefabDummy.rect.width - GetSidePaddingsSum();
        }
    }
}
