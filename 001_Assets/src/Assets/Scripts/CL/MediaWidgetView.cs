/*
 * Widget view for a MediaBlock. Init hands the block its choose and expand buttons, a callback
 * that sets the choose button's localized label, the pupil-mode button and two notification
 * handlers. The block then calls back through those handlers: choosing the block resets the
 * settings buttons, and a pupil-mode change swaps the button sprite and the pupil edit objects.
 */
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class MediaWidgetView : BaseWidgetWithShowModeEditingView<MediaBlock>
    {
        [SerializeField] private TextMeshProUGUI chooseMediaButtonText;
        [SerializeField] private ChosenBlockButtonsUpdater chosenBlockButtonsUpdater;
        [SerializeField] private Button chooseMediaButton;
        [SerializeField] private Button expandMediaButton;
        [SerializeField] private Button pupilModeButton;
        [SerializeField] private Image pupilModeButtonImage;
        [SerializeField] private Sprite teacherSprite;
        [SerializeField] private Sprite pupilSprite;
        private MediaBlock cachedBlock;

        private const string CHOOSE_MEDIA_LABEL = "newcl_label_1321";
        private const string CHANGE_MEDIA_LABEL = "newcl_label_1322";


        public override void Init(MediaBlock entity)
        {
            base.Init(entity);
            cachedBlock = entity;
            // A true state means the block is empty, so the button reads as choose; otherwise it
            // reads as change.
            cachedBlock.Init(chooseMediaButton, expandMediaButton, state =>
            {
                chooseMediaButtonText.text =
                    LanguageControl.languagecontrol.GetbyIndex(state ? CHOOSE_MEDIA_LABEL : CHANGE_MEDIA_LABEL);
            });
            entity.InitPupilModeButtonEntityAction(pupilModeButton);
            entity.InitActions(OnMediaBlockChosen, OnPupilModeChanged);

            ChangePupilModeButtonSprite();

            // Cleared before adding, so a repeated Init leaves one handler that forwards to the
            // cached block.
            chooseMediaButton.onClick.RemoveAllListeners();
            chooseMediaButton.onClick.AddListener(() => OnChooseFilePressed());
        }

        /// <summary>
        /// Shows the pupil sprite while the block is in pupil editing and the teacher sprite
        /// otherwise; runs on Init and after each mode change.
        /// </summary>
        private void ChangePupilModeButtonSprite()
        {
            if (cachedBlock.GetPupilEditing())
                pupilModeButtonImage.sprite = pupilSprite;
            else
                pupilModeButtonImage.sprite = teacherSprite;
        }

        private void OnMediaBlockChosen()
        {
            chosenBlockButtonsUpdater.SwitchSettingsToDefaultState();
        }

        private void OnPupilModeChanged(bool state)
        {
            ChangePupilModeButtonSprite();
            chosenBlockButtonsUpdater.SwitchPupilEditObjects(state);
        }


        private void OnChooseFilePressed()
        {
            cachedBlock.OnChooseFilePressed();
        }
    }
}
