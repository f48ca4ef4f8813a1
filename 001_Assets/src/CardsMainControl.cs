/*
 * Menu controller for the cards scene, built on ObolochkaMainControl. Start registers it as the
 * shared MainControl when none exists, then either applies stored settings or pauses and shows the
 * license agreement. Closing that window counts as acceptance and runs the same setup. Other
 * methods open and close the account, avatar, privacy, license, settings and rate-us windows,
 * apply and save sound and music levels through PlayerSettings and GameMainControl statics, and
 * gray out the account buttons when there is no internet.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CardsMainControl : ObolochkaMainControl
{
    [Header("CardsMainControl")]
    [SerializeField]
    protected Button changeLoginButton, changeAccountButton;
    [SerializeField]
    protected Text changeLoginText;
    [SerializeField]
    protected ExitWindowAccount exitAccountWindow;
    [SerializeField]
    protected GameObject currentUsername,
        avatarsViewWindow,    
        settingsWindow,
        privacyPolicyWindow,
        licenseContract,
        licenseAgreementWindow,
        rateUsWindow;
    [SerializeField]
    protected SpamUserRegistration spamUserRegistration;
    [SerializeField]
    protected Text licenseContractText;
    [SerializeField]
    protected ContentSizeFitter licenseContractSizeFitter;
    [SerializeField]
    protected NPCAnimations authorsNorlalinAnimation;
    [SerializeField]
    protected Image[] noInternetImages;

    /// <summary>
    /// RateApp appends Application.identifier to this, forming a store details link for the app's
    /// package.
    /// </summary>
    private const string MARKET_URL = "market://details?id=";
    /// <summary>
    /// Minimum span of server time between registration prompts in CheckAndShowRegWindow.
    /// </summary>
    private static TimeSpan threeDays = new TimeSpan(3, 0, 0, 0);
    public const int CARDS_COUNT_FOR_AUTO_RATE_US = 30;

    public override bool SettingsWindowIsShowed => settingsWindow.activeSelf;
    protected override string AuthorsShowSpeech => "common_speech_1004";

    /// <summary>
    /// This is null when no MainControl is registered or when the registered one is not a
    /// CardsMainControl.
    /// </summary>
    public static CardsMainControl instance
    {
        get
        {
            return MainControl.mainControl as CardsMainControl;
        }
    }

    protected override void Start()
    {
        // An already registered controller is kept, not replaced.
        if (MainControl.mainControl == null)
        {
		    MainControl.mainControl = this;
		}
        
        if (PlayerSettings.GetLicenseAgreementAccepted())
        {
            InitSettings();
        }
        else
        {
            PauseController.instance.Pause();
            LicenceAgreementShow(true);
        }
        
        // The text is filled whether or not the license was already accepted.
        licenseContractText.text = LanguageControl.languagecontrol.GetbyIndex("license_agreement_tutor_norlalin");
    }

    protected override void OnApplicationPause(bool pause)
    {
        // Saving waits for acceptance, because before it InitSettings has not yet applied the
        // stored levels.
        if (pause && PlayerSettings.GetLicenseAgreementAccepted())
        {
            SaveVolumeSettings();
        }
    }

    /// <summary>
    /// Hiding the window is treated as acceptance: the game unpauses, the flag is persisted, and
    /// then settings are applied.
    /// </summary>
    public void LicenceAgreementShow(bool show)
    {        
        licenseAgreementWindow.SetActive(show);
        
        if (!show)
        {
            PauseController.instance.UnPause();
            PlayerSettings.SetLicenseAgreementAccepted(true);
            InitSettings();
        }
    }

    public void ExitAccountWindowShow(bool show)
    {
        AudioManager.ClickSound();
        if (show)
        {
            exitAccountWindow.Show();
        }
        else
        {
            exitAccountWindow.Hide();
        }
    }

    public void AvatarsWindowShow(bool show)
    {
        AudioManager.ClickSound();
        avatarsViewWindow.SetActive(show); 
    }

    public void PrivacyPolicyWindowShow(bool show)
    {
        AudioManager.ClickSound();
        privacyPolicyWindow.SetActive(show);
    }

    public void LicenseContractWindowShow(bool show)
    {
        AudioManager.ClickSound();
        licenseContract.SetActive(show);
        StartCoroutine(UpdateLicenseContract(show));
    }

    private IEnumerator UpdateLicenseContract(bool show)
    {
        // The fitter is switched one fixed-update step after the window's activation changed, not
        // in the same call.
        yield return new WaitForFixedUpdate();
        licenseContractSizeFitter.enabled = show;
    }

    /// <summary>
    /// Runs from Start once the license is accepted, or when the license window closes; it
    /// reapplies stored sound and music levels, account state, balloon mode and avatar.
    /// </summary>
    public override void InitSettings()
    {        
        UpdateAppVersionText();

        SimpleChangeVolume(PlayerSettings.GetVolume());
        SimpleChangeMusicVolume(PlayerSettings.GetMusicVolume());
        
        ShowRegistrationButton();

        SharedGUIBaloon.ChangeMode4All(Scenes.SchoolNorlalin);
        SetAvatar();
       
    }

    /// <summary>
    /// Empty override, so the base class's slider setup does not run for this controller.
    /// </summary>
    protected override void InitVolumeSliders()
    {
    }

    public void CheckAndShowRegWindow()
    {
        // Example: last shown on day 1 at noon with server time day 4 at 13:00 gives 3 days 1
        // hour, which is over the limit, so the new time is recorded and settings are saved; email
        // logins are never counted.
        if (!Authorization.OfflineLicenseController.UsernameIsEmail() &&
           ((TimeChecker.LastTimeFromServer.Subtract(spamUserRegistration.lastShowUserRegistration)) > threeDays))
        {
            spamUserRegistration.SetLastShowDateTime(TimeChecker.LastTimeFromServer);
            SettingsController.Instance.Save();
        }
    }

    public void ShowRegistrationButton()
    {
        // An email username means a registered account, so the login button hides and the username
        // is shown.
        if (Authorization.OfflineLicenseController.UsernameIsEmail())
        {
            changeLoginButton.gameObject.SetActive(false);
            changeLoginText.text = StringExtension.GetLocalization("authorization_label_70");
            currentUsername.SetActive(true);
            currentUsername.GetComponent<Text>().text = Authorization.OfflineLicenseController.Username;
            
        }
        else
        {
            changeLoginButton.gameObject.SetActive(true);
            changeLoginText.text = StringExtension.GetLocalization("authorization_label_11");
        }
        UpdateStateAccountButtons();
    }

    public void UpdateStateAccountButtons()
    {
        // Colors and icons update inside the callback, whenever the check completes.
        InternetChecker.CheckInternetWithCallback((bool hasInternet)=> 
        {
            var targetGraphicColor = (hasInternet) ? Color.white : Color.gray;

            changeLoginButton.targetGraphic.color = targetGraphicColor;
            changeAccountButton.targetGraphic.color = targetGraphicColor;

            foreach (var img in noInternetImages)
            {
                img.enabled = !hasInternet;
            }
        }, null);
    }

  
    public override void SilentMuteSounds ()
	{
	    // The current level is stored first so it can be restored. The mixer's name serves as the
	    // exposed parameter name, and -80 dB is the mixer's floor.
	    musicMixer.GetFloat(musicMixer.name, out previousMusicValue);
	    musicMixer.SetFloat (musicMixer.name, -80);
	}
    
    protected override void PlaySpeechOnAuthorsShow()
    {
        // The first callback starts the speaking animation and the completion callback stops it.
        SpeechCashe.speechCashe.Play(AuthorsShowSpeech,
          (_) =>
          {
              authorsNorlalinAnimation.Say();
          },
          (bool _) =>
          {
              authorsNorlalinAnimation.Stop();
          }
      );
    }
 
    public override void SimpleChangeVolume (float value)
	{
        // While the slider is silent, as during a drag, the base handling is used instead.
        if(volumeSliderController.IsSilent)
        {
            base.SimpleChangeVolume(value);
            return;
        }
        
        AudioListener.volume = value;
        // The off button appears while sound is audible, and the on button when it is muted.
        volumeOffBtn.gameObject.SetActive(AudioListener.volume > 0f);
        volumeOnBtn.gameObject.SetActive(AudioListener.volume <= 0f);
        GameMainControl.saveVolumeVal = value;
	}

	public override void SimpleChangeMusicVolume(float value)
    {
        musicVolume = value;
        // Levels at or below 0.001848 count as muted for button display.
        musicOffBtn.gameObject.SetActive(value > 0.001848f);
        musicOnBtn.gameObject.SetActive(value <= 0.001848f);
        GameMainControl.saveMusicVal = value;
    }

    public override void SaveVolumeSettings()
    {
        // Writes the values last stored by SimpleChangeVolume and SimpleChangeMusicVolume.
        PlayerSettings.SetMusicVolume(GameMainControl.saveMusicVal, true);
        PlayerSettings.SetVolume(GameMainControl.saveVolumeVal, true);
    }

    /// <summary>
    /// Each toggle below applies its level and saves at once; switching on uses 0.5.
    /// </summary>
    public override void VolumeOff()
    {
        AudioManager.ClickSound();
        SimpleChangeVolume(0);
        SaveVolumeSettings();
    }

    public override void VolumeOn()
    {        
        AudioManager.ClickSound();
        SimpleChangeVolume(0.5f);
        SaveVolumeSettings();
    }

    public override void MusicOn()
    {
        AudioManager.ClickSound();
        SimpleChangeMusicVolume(0.5f);
        SaveVolumeSettings();
    }

    public override void MusicOff()
    {
        AudioManager.ClickSound();
        SimpleChangeMusicVolume(0);
        SaveVolumeSettings();
    }

    public void ClickSound()
    {
        AudioManager.ClickSound();
    }

    public override void ShowOptionsMenu(bool state)
    {
        AudioManager.ClickSound();
        // A press while an overlay is open only closes that overlay and leaves the settings window
        // as it is.
        if (OpenedWindowsAndClosing()) return;
        
        // The decks and theme window hides while settings are shown and returns when they close.
        ContentController.Instance.SetActiveDecksAndThemeWindow(!state);
        if (state)
        {
            PauseController.instance.Pause();
        }
        else
        {
            PauseController.instance.UnPause();
        }

        EventProcessor.Instance.AddEvent(state ? UserEventType.EventType.In : UserEventType.EventType.Out, "OptionsMenu");
        settingsWindow.SetActive(state);
    }

    public override void ExitGame()
    {
        base.ExitGame();
        // Quitting is handed to a statistics coroutine after the base exit steps.
        StartCoroutine(Statistics.DelayedQuit());
    }

    /// <summary>
    /// Checks the overlays in a fixed order and closes only the first open one, so repeated presses
    /// close them one at a time; returns false when none is open.
    /// </summary>
    protected virtual bool OpenedWindowsAndClosing()
    {
        if (missInternet.activeSelf)
        {
            ShowNoInternetWindow(false);
            return true;
        }
        if (exitAccountWindow.gameObject.activeSelf)
        {
            ExitAccountWindowShow(false);
            return true;
        }
        if (avatarsViewWindow.activeSelf)
        {
            AvatarsWindowShow(false);
            return true;
        }
        if (SendFeedback.Instance.SendMessageShowed)
        {
            SendFeedback.Instance.CloseSendWindow();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pauses while the window is shown, unpauses when it hides, and records each showing in
    /// PlayerSettings.
    /// </summary>
    public void ShowRateUsWindow(bool show = true)
    {
        if (show)
        {
            PauseController.instance.Pause();
        }
        else
        {
            PauseController.instance.UnPause();
        }
        
        rateUsWindow.SetActive(show);
        
        if (show)
        {
            PlayerSettings.ShowedRateUsWindow();
        }
    }

    public void RateApp()
    {
        Application.OpenURL(MARKET_URL + Application.identifier);
    }

  
}
