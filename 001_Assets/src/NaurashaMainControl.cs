/*
 * Drives the main menu. Start plays an intro speech, applies deferred settings and registers this
 * as MainControl.mainControl. While no other window blocks the menu, Update counts idle time and
 * periodically plays the next idle speech. Volume and music changes play a spoken louder or
 * quieter cue before the base class applies them. StartMission plays the mission's speech and
 * hands the scene load a callback that reports whether that speech has completed. The window-mode
 * buttons persist the choice, apply it and show only the opposite button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NaurashaMainControl : GameMainControl
{
    [SerializeField] protected Button catalogBtn;
    [SerializeField] protected AudioClip[] idleClips;
    [SerializeField] protected GameObject blockedWindow;

    [SerializeField] protected Button windowModeOnBtn;
    [SerializeField] protected Button windowModeOffBtn;

    protected int idleClipIndex;

    /// <summary>
    /// The speech key played while each mission's scene loads. A mission missing from this map
    /// makes the lookup in StartMission throw.
    /// </summary>
    public static readonly Dictionary<MissionBox.Mission, string> missionDictionary = new()
    {
        { MissionBox.Mission.Mission1, "common_speech_5" },
        { MissionBox.Mission.Mission2, "common_speech_7" },
        { MissionBox.Mission.Mission3, "common_speech_6" },
        { MissionBox.Mission.Mission4, "common_speech_8" },
        { MissionBox.Mission.Mission5, "common_speech_11" },
        { MissionBox.Mission.Mission6, "common_speech_12" },
        { MissionBox.Mission.Mission7, "common_speech_10" },
        { MissionBox.Mission.Mission8, "common_speech_9" }
    };

    private readonly List<string> idleSpeeches = new()
    {
        "interface_15",
        "common_speech_1",
        "interface_10", 
        "common_speech_4",
        "interface_6",
        "interface_17"
    };

    public static new NaurashaMainControl instance => MainControl.mainControl as NaurashaMainControl;
    protected virtual List<string> IdleSpeeches => idleSpeeches;
    /// <summary>
    /// Idle speech is suppressed while the spam window or the authors box is showing.
    /// </summary>
    protected virtual bool isBlockedByOtherWindow => SpamController.Instance.SpamWindowShowed || autorsBox.activeSelf;
    
    private bool missionButtonPressed = false;

    protected override void Awake()
    {
        base.Awake();
        // Clearing the listeners leaves PlayChangeVolume as the only slider handler, replacing
        // whatever the base Awake attached.
        volumeSliderController.OnVolumeChanges.RemoveAllListeners();
        volumeSliderController.OnVolumeChanges.AddListener(PlayChangeVolume);
    }
    
    protected override void Start()
    {
        base.Start();
        PlayIntro();
        SettingsUpdateSetup();
        MainControl.mainControl = this;
    }

    protected virtual void Update()
    {
        if (isBlockedByOtherWindow) return;

        TryPlayIdle();
    }

    protected virtual void SettingsUpdateSetup()
    {
        if (SettingsController.Instance.HasNewSettings)
        {
            SettingsController.Instance.UpdateDefferedSettings();
        }
    }

    public void StartMission(MissionBox.Mission mission)
    {
        // This flag is private and never cleared in this class, so only the first call on this
        // instance starts a mission.
        if (missionButtonPressed) return;
        
        missionButtonPressed = true;
        // Resetting the idle timer keeps an idle speech from starting over the mission speech.
        currentIdleTime = 0;
        
        Debug.LogError($"Starting mission {mission}");
        SaveVolumeSettings();
        UpdateNotificationControl.Instance.Show(false);
        SpeechCashe.speechCashe.Stop();

        string missionName = mission.ToString();
        
        bool speechPlayed = false;
        // speechPlayed becomes true only when SpeechCashe invokes the callback passed here.
        SpeechCashe.speechCashe.Play(missionDictionary[mission], null, _ => { speechPlayed = true; });
        SceneLoadController.Instance.LoadScene
        (
            missionName,
            (out string loadingError) =>
            {
                // The loader receives a localized error text and learns from speechPlayed whether
                // the mission speech has completed.
                loadingError = LanguageControl.languagecontrol.GetbyIndex("interface_label_168");
                return speechPlayed;
            }
        ); 
        PlayerSettings.SetCurrentScene(missionName);
    }

    protected override void InitButtons()
    {
        base.InitButtons();
        catalogBtn.onClick.AddListener(CatalogShow);
        windowModeOnBtn.onClick.AddListener(WindowModeOn);
        windowModeOffBtn.onClick.AddListener(WindowModeOff);
    }

    public override void ExitGame()
    {
        PlayOutro();
        base.ExitGame();
    }

    public void UploadOnExit()
    {
        SettingsController.Instance.SaveAndUploadSavesSettings();
    }

    public virtual void PlayChangeVolume(bool louder)
    {
        const string soundWasLouderItemName = "common_speech_13";
        const string soundWasQuietItemName = "common_speech_14";
        ChangeParamsSpeechPlay(louder, soundWasLouderItemName, soundWasQuietItemName);
    }

    public virtual void PlayChangeMusic(bool louder)
    {
        const string musicWasLouderItemName = "interface_1";
        const string musicWasQuietItemName = "interface_2";
        ChangeParamsSpeechPlay(louder, musicWasLouderItemName, musicWasQuietItemName);
    }

    public override void ChangeVolume(float value)
    {
        // When the value equals the current volume to within 1e-7, the direction comes from the
        // saved volume instead. For example, with current 0.5, new 0.5 and saved 0.7, the quieter
        // cue plays.
        bool louder = value > AudioListener.volume;
        if (Math.Abs(value - AudioListener.volume) < 0.0000001f)
        {
            PlayChangeVolume(!(value < saveVolumeVal));
        }
        else
        {
            PlayChangeVolume(louder);
        }

        base.ChangeVolume(value);
    }

    public override void ChangeMusicVolume(float value)
    {
        bool louder = value > musicVolume;
        // An unchanged value counts as louder. For example, 0.3 to 0.3 plays the louder cue.
        PlayChangeMusic(Mathf.Abs(value - musicVolume) < 0.0000001f || louder);
        
        base.ChangeMusicVolume(value);
    }

    protected void PlayIntro()
    {
        const string introVoiceItemName = "common_speech_1";
        SpeechCashe.speechCashe.Play(introVoiceItemName);
    }

    protected void PlayOutro()
    {
        const string outroVoiceItemName = "common_speech_15";
        SpeechCashe.speechCashe.Play(outroVoiceItemName);
    }

    protected void TryPlayIdle()
    {
        // Update skips this call while the menu is blocked, so idle time does not accumulate then.
        currentIdleTime += Time.deltaTime;
        if (currentIdleTime > idleTime)
        {
            currentIdleTime = 0;
            PlayIdle();
        }
    }

    protected virtual void PlayIdle()
    {
        // If a clip is already playing, the idle turn is skipped. The timer was already reset, so
        // the next attempt waits a full idleTime.
        if (SpeechCashe.speechCashe.PlayingClip.Item1) return;
        
        // The wrap uses the smaller of the idleClips length and the IdleSpeeches count, so the
        // index stays within IdleSpeeches.
        if (idleClipIndex >= Mathf.Min(idleClips.Length, IdleSpeeches.Count)) idleClipIndex = 0;
        // With 4 idle clips and 6 speeches, the rotation covers only the first four keys.
        SpeechCashe.speechCashe.Play(IdleSpeeches[idleClipIndex]);
        idleClipIndex++;
    }

    public void ShowBlockedWindow(bool state)
    {
        blockedWindow.SetActive(state);
    }

    /// <summary>
    /// The menu is blocked while its blocked window is shown.
    /// </summary>
    public bool blocked => blockedWindow.activeSelf;

    public override void InitSettings()
    {
        // The buttons are set from the saved window mode before the base settings load.
        SetWindowModeButtons(PlayerSettings.GetWindowModeState());
        base.InitSettings();
    }

    protected void WindowModeOn()
    {
        PlayerSettings.SetWindowModeState(true);
        WindowSettings.Instance.GoToWindowMode();
        SetWindowModeButtons(true);
    }

    protected void WindowModeOff()
    {
        PlayerSettings.SetWindowModeState(false);
        WindowSettings.Instance.GoToFullScreen();
        SetWindowModeButtons(false);
    }

    public void SetWindowModeButtons(bool windowModeEnabled)
    {
        // Only one button is visible at a time: the off button in window mode and the on button in
        // full screen.
        windowModeOffBtn.gameObject.SetActive(windowModeEnabled);
        windowModeOnBtn.gameObject.SetActive(!windowModeEnabled);
    }
}
