/*
 * Project-work entry whose edit button picks an edit intention and opens the study through
 * ProcessData without a progress check. Editor-tab entries open for review and editing. A study
 * with an empty dlc value opens for content creation at once. Otherwise the study status is
 * fetched first, and a written status shows a message for three seconds instead of opening the
 * study.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.Studies
{
    public class StudyUnitGUIAtProjectWork : StudyUnitGUIAtEnterWindow
    {
        [SerializeField] private Button startEditingButton;
        
        //Локализация
        private const string STUDY_IS_BEING_EDITED_LABEL = "newcl_label_1492";

        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            startEditingButton.onClick.RemoveAllListeners();
            // Clearing the listeners first keeps a single handler on the button across repeated
            // UpdateGUI calls.
            startEditingButton.onClick.AddListener(TryOpenStudyInEditMode);
        }

        private void TryOpenStudyInEditMode()
        {
            if (data.TabType == StudiesTabEntryData.StudyTabType.ForEditor)
            {
                OpenStudyInEditMode(ModeIntention.Edit_ReviewAndEdit);
                return;
            }

            if (string.IsNullOrEmpty(MainStudyRepository.Instance.StudyById(data.ID).dlc))
            {
                OpenStudyInEditMode(ModeIntention.Edit_ContentCreation);
                return;
            }

            MainStudyRepository.Instance.GetStudyStatus(data.ID, status =>
            {
                if (status == StudyStatus.written)
                {
                    LoadingProgress.instance.RedProgramMessageShow(STUDY_IS_BEING_EDITED_LABEL, null, 3f);
                    return;
                }

                OpenStudyInEditMode(ModeIntention.Edit_ContentCreation);
            }, () =>
            {
                OpenStudyInEditMode(ModeIntention.Edit_ContentCreation);
            });
        }
        private void OpenStudyInEditMode(ModeIntention intention)
        {
            var mode = new EditMode(intention);
            ProcessData(mode, false);
        }
    }
}
