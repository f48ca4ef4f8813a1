/*
 * Project-work study entry that shows moderator controls for moderator-tab entries. Entries from
 * other tabs keep the base click handler and show a plus icon. Moderator entries clear the main
 * button's listeners and show a content button and a draft button. The content button is hidden
 * for drafts; it fetches the study and opens it for content moderation. The draft button opens the
 * study for draft moderation. The width of moderator entries comes from a dummy layout rect.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.Studies
{
    public class ModeratorStudyUnitGUIAtProjectWork : StudyUnitGUI
    {
        [SerializeField] private Button getContentButton;
        [SerializeField] private Button getDraftButton;
        [SerializeField] private GameObject moderatorButtons;
        [SerializeField] private GameObject plusIcon;

        [SerializeField] protected RectTransform rectOfModeratorPrefabDummy;

        public override void OnClick() { }

        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            // Listeners are removed before new ones are added, so repeated UpdateGUI calls do not
            // stack handlers on the same buttons.
            if (data.TabType != StudiesTabEntryData.StudyTabType.ForModerator)
            {
                moderatorButtons.gameObject.SetActive(false);
                plusIcon.SetActive(true);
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

            getContentButton.onClick.AddListener(OpenContentForModerator);
            getDraftButton.onClick.AddListener(() => OpenDraft(new EditMode(ModeIntention.Edit_DraftModeration)));
        }

        private void OpenContentForModerator()
        {
            LoadingProgress.isOn = true;
            TemporaryStudyRepository.Instance.GetStudyWithMedia(data.ID, getDraft: false, badResponse: null,
                successResponse: (study) =>
                {
                    // The fetched study is given this entry's ID before it is loaded in
                    // content-moderation edit mode.
                    study.SetID(data.ID);

                    var mode = new EditMode(ModeIntention.Edit_ContentModeration);

                    CanvasCL.Instance.LoadStudy(study, mode);
                    Debug.Log($"loaded study {data.ID}");
                    LoadingProgress.isOn = false;
                });
        }

        public override float GetGUIWidthWithNoText()
        {
            // Moderator entries use the dummy rect's width minus the side paddings; all other
            // entries use the base width.
            return data.TabType == StudiesTabEntryData.StudyTabType.ForModerator
                ? rectOfModeratorPrefabDummy.rect.width - GetSidePaddingsSum()
                : base.GetGUIWidthWithNoText();
        }
    }
}
