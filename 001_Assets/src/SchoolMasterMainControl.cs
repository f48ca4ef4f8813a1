/*
 * Master-side main control for the school scene. It registers itself as the shared MainControl
 * after base setup and holds back volume changes and idle playback while editor or tutor windows
 * are open. After a settings upload it marks sync as master and shows a sent or not-sent message.
 * It also updates the language toggles on a language change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class SchoolMasterMainControl : SchoolMainControl
{
    private const string SETTINGS_SENT = "interface_label_8";
    private const string SETTINGS_NOT_SENT = "interface_label_9";

    protected override bool isBlockedByOtherWindow
    {
        get { return SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf || TeachersController.Instance.Showed || SchoolDataController.Instance.Showed; }
    }

    public static SchoolMasterMainControl instance
    {
        get { return MainControl.maincontrol as SchoolMasterMainControl; }
    }

    

    protected override void Start()
    {
        base.Start();
        MainControl.maincontrol = this;
    }

    protected override void OnSettingsUpload(bool successUploadSettings)
    {
        SettingsController.GameSettings.sync = Sync.Master;
        // Sync is set to Master whatever the upload result. The message callback re-enables the
        // master settings buttons.
        StartCoroutine(MasterSettings.Instance.ShowMessageAndCallback(successUploadSettings, SETTINGS_SENT, SETTINGS_NOT_SENT, () => MasterSettings.Instance.SetButtonsInteractable(true), ignoreLockActive:true));
    }

    public override void PlayChangeVolume(bool louder)
    {
        if(!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed)
        base.PlayChangeVolume(louder);
    }

    public override void PlayChangeMusic(bool louder)
    {
        if (!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed)
            base.PlayChangeMusic(louder);
    }

    public override void MusicOn()
    {
        // When one of these windows is open and the saved music value is at or below the fixed
        // threshold, music is held at zero and base MusicOn is skipped. Otherwise the base
        // behaviour runs.
        if (MasterSettings.Instance.activeSelfTutorWindow || TaskEditor.Instance.ShowedAnyEditorWindow || TutorHelp.Instance.TutorHelpShowed)
        {
            if (MainControl.saveMusicVal <= 0.001848f)
            {
                musicVolume = 0.00f;
                musicSliderController.SetSliderValue(0.00f);
                return;
            }
        }
        base.MusicOn();
    }

    protected override void PlayIdle()
    {
        // Unlike the volume overrides, idle playback also waits while the tutor window is active.
        if (!TaskEditor.Instance.ShowedAnyEditorWindow && !TutorHelp.Instance.TutorHelpShowed && !MasterSettings.Instance.activeSelfTutorWindow)
            base.PlayIdle();
    }

    protected override void OnLanguageChanged() {
        base.OnLanguageChanged();
        SelectLanguageController.Instance.SetLanguageAndUpdateToggles(SettingsController.GameSettings._language);
    }

}
