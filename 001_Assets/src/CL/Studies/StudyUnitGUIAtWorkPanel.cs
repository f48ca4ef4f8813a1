/*
 * Study card on the work panel whose buttons depend on the tab type. Outside the moderator tab,
 * the card's main button opens the study for editing after the canvas check. In the moderator tab
 * the main button gets no listener; separate content and draft buttons are shown instead, and the
 * content button appears only for studies that are not drafts. The content button loads the study
 * with its media and opens it in edit mode as moderator.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.Studies
{
    public partial class StudyUnitGUIAtWorkPanel : StudyUnitGUI
    {
        [SerializeField] Button getContentButton;
        [SerializeField] Button getDraftButton;
        [SerializeField] GameObject moderatorButtons;
        [SerializeField] GameObject plusIcon;
        [SerializeField] protected RectTransform rectOfModeratorPrefabDummy;

        public override void OnClick()
        {
            CanvasCL.Instance.CheckAndResetCanvas(() => ProcessData(CanvasCL.Mode.Edit));
        }

        protected override void UpdateGUI()
        {
            base.UpdateGUI();

            if (data.TabType != StudiesTabEntryData.StudyTabType.ForModerator)
            {
                moderatorButtons.gameObject.SetActive(false);
                plusIcon.SetActive(true);
                // Listeners are cleared before adding, so repeated UpdateGUI calls on a reused
                // card do not stack handlers.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(OnClick);
                return;
            }

            button.onClick.RemoveAllListeners();
            plusIcon.SetActive(false);

            moderatorButtons.gameObject.SetActive(true);
            getContentButton.gameObject.SetActive(!data.IsDraft);

            getContentButton.onClick.RemoveAllListeners();
            getDraftButton.onClick.RemoveAllListeners();

            getContentButton.onClick.AddListener(GetContentForModerator);
            getDraftButton.onClick.AddListener(GetDraftForModerator);
        }

        void GetContentForModerator()
        {
            // The loading indicator is cleared on success and on error.
            LoadingProgress.isOn = true;
            TemporaryStudyRepository.Instance.GetStudyWithMedia(data.ID, edit: false, onError: delegate { LoadingProgress.isOn = false; }, (Study study) =>
            {
                // Sets the entry's ID on the loaded study before handing it to the canvas.
                study.SetID(data.ID);
                CanvasCL.Instance.LoadStudy(study, CanvasCL.Mode.Edit, moderator: true);
                Debug.Log($"loaded study {data.ID}");
                LoadingProgress.isOn = false;
            });
        }

        public override float GetGUIWidthWithNoText()
        {
            if(data.TabType== StudiesTabEntryData.StudyTabType.ForModerator)
            {
                // Moderator cards measure from the moderator dummy rect, minus side paddings,
                // instead of the base layout.
                return rectOfModeratorPrefabDummy.rect.width - GetSidePaddingsSum();
            }    

            return base.GetGUIWidthWithNoText();
        }
    }
}
