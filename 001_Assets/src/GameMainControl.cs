/*
 * Runs the settings side of the main screen: it binds the settings buttons, keeps sound volume,
 * music volume and subtitles in step between PlayerSettings, the audio system and the UI, and
 * opens and closes the authors and catalog windows. Sound volume goes to AudioListener.volume, and
 * music goes to the mixer's "Music" parameter in decibels. The static saveVolumeVal and
 * saveMusicVal keep the last audible levels so the On buttons can restore them. ApplySoundSettings
 * reloads the same state as InitSettings without adding button listeners again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public abstract class GameMainControl : MainControl, IMainControl
{
    #region UI elements

    [Header("Элементы интерфейса")]
    [SerializeField]
    protected Button volumeOffBtn;
    [SerializeField]
    protected Button volumeOnBtn;
    [SerializeField]
    protected Button musicOffBtn;
    [SerializeField]
    protected Button musicOnBtn;
    [SerializeField]
    protected GameObject autorsBox;
    [SerializeField]
    protected Button autorsBtn;
    [SerializeField]
    protected Button autorsCloseBtn;
    [SerializeField]
    protected Button subtitleOffTextBtn;
    [SerializeField]
    protected Button subtitleOnTextBtn;
    [SerializeField]
    protected Button exitBtn;
    [SerializeField]
    protected AudioMixer musicMixer;
    [SerializeField]
    protected ChangeVolumeController volumeSliderController;
    [SerializeField]
    protected ChangeMusicVolume musicSliderController;

    #endregion

    /// <summary>
    /// This is null when the registered main control is not a GameMainControl, because it casts
    /// with as.
    /// </summary>
    public static GameMainControl gameMainControl => MainControl.mainControl as GameMainControl;

    protected virtual string AuthorsShowSpeech { get { return "common_speech_16"; } }
    protected virtual string CatalogShowSpeech { get { return "interface_14"; } }
    protected virtual string SubtitlesOnSpeech { get { return "common_speech_3"; } }
    protected virtual string SubtitlesOffSpeech { get { return "common_speech_2"; } }

    public List<MissionBox.Mission> blockedScene;
    public GameObject missInternet;

    private const string PLAYER_LOG = "Player.log";

    /// <summary>
    /// Set back to zero whenever the authors or catalog window closes.
    /// </summary>
    protected float currentIdleTime = 0f;
    protected float idleTime = 30;  

    protected virtual void OnApplicationPause(bool pause)
    {
        if (pause)
            SaveVolumeSettings();
    }

    /// <summary>
    /// Both slider values are written; the music value and any audible sound value are captured as
    /// restore targets. Only the second write passes true.
    /// </summary>
    public virtual void SaveVolumeSettings()
    {
        saveMusicVal = musicSliderController.SliderValue;
        float volumeVal = volumeSliderController.SliderValue;
        if (volumeVal > 0)
            saveVolumeVal = volumeVal;

        PlayerSettings.SetMusicVolume(saveMusicVal,false);
        PlayerSettings.SetVolume(volumeVal,true);
    }

    /// <summary>
    /// Subtitle buttons are set from the stored state, then sliders get the stored levels, then
    /// listeners are added. Each call adds a listener, so running this twice would fire each
    /// handler twice.
    /// </summary>
    public override void InitSettings()
    {
        if (PlayerSettings.GetSubtitlesState())
            SetSubtitlesOn();
        else
            SetSubtitlesOff();

        InitVolumeSliders();
        InitButtons();

        base.InitSettings();
    }

    public virtual void ApplySoundSettings()
    {
        if (PlayerSettings.GetSubtitlesState())
            SetSubtitlesOn();
        else
            SetSubtitlesOff();

        InitVolumeSliders();
    }

    protected virtual void InitVolumeSliders()
    {
        SilentChangeVolume(PlayerSettings.GetVolume());
        SilentChangeMusicVolume(PlayerSettings.GetMusicVolume());
    }

    protected virtual void InitButtons()
    {
        volumeOffBtn.onClick.AddListener(VolumeOff);
        volumeOnBtn.onClick.AddListener(VolumeOn);
        musicOffBtn.onClick.AddListener(MusicOff);
        musicOnBtn.onClick.AddListener(MusicOn);
        subtitleOffTextBtn.onClick.AddListener(SubtitlesOff);
        subtitleOnTextBtn.onClick.AddListener(SubtitlesOn);
        autorsBtn.onClick.AddListener(AutorsShow);
        autorsCloseBtn.onClick.AddListener(AutorsClose);
        exitBtn.onClick.AddListener(ExitGame);
    }

    protected void ChangeParamsSpeechPlay(bool state, string trueId, string falseId)
    {
        SpeechCashe.speechCashe.Play(state ? trueId : falseId);
    }

    public virtual void ChangeVolume(float value)
    {
        SimpleChangeVolume(value);
        // Persists the level actually applied to AudioListener, not the argument.
        PlayerSettings.SetVolume(AudioListener.volume,true);
    }

    /// <summary>
    /// Shows the mute button while sound is audible and the unmute button at zero. Only a nonzero
    /// level becomes the restore target.
    /// </summary>
    public virtual void SimpleChangeVolume(float value)
    {
        AudioListener.volume = value;

        bool soundsOff = AudioListener.volume <= 0;

        volumeOffBtn.gameObject.SetActive(!soundsOff);
        volumeOnBtn.gameObject.SetActive(soundsOff);

        if (!soundsOff)
            saveVolumeVal = value;
    }

    protected void SilentChangeVolume(float value)
    {
        volumeSliderController.ChangeVolumeSilent(value);
    }

    /// <summary>
    /// Restores the last audible level, or 0.5 if none was recorded, by moving the slider, then
    /// persists both levels.
    /// </summary>
    public virtual void VolumeOn()
    {
        if (saveVolumeVal == 0)
            saveVolumeVal = DEFAULT_VOLUME_VALUE;

        volumeSliderController.SetSliderValue(saveVolumeVal);
        
        SaveVolumeSettings();
    }

    
    /// <summary>
    /// Remembers the value of the mixer parameter named after the mixer itself, drops it to -80 dB,
    /// stops speech and hides subtitles. A second call before SilentUnMuteMusic overwrites the
    /// remembered value with -80.
    /// </summary>
    public virtual void SilentMuteSounds()
    {
        musicMixer.GetFloat(musicMixer.name, out previousMusicValue);
        musicMixer.SetFloat(musicMixer.name, -80);
        SpeechCashe.speechCashe.Stop();
        SubtitlesBox.StateSubs(false);
    }

    public virtual void SilentUnMuteMusic()
    {
        musicMixer.SetFloat(musicMixer.name, previousMusicValue);
    }

    /// <summary>
    /// SaveVolumeSettings leaves saveVolumeVal alone here because zero is not above zero, so
    /// VolumeOn can bring the old level back.
    /// </summary>
    public virtual void VolumeOff()
    {
        SilentChangeVolume(0);
        SaveVolumeSettings();
    }

    /// <summary>
    /// The getter converts the "Music" parameter from decibels to a linear level and yields 0 if
    /// the parameter can't be read. The setter converts the other way, writes the parameter and
    /// stores the level with false.
    /// </summary>
    protected float musicVolume
    {
        get
        {
            // Получить громкость музыки
            float dB;
            if (!(musicMixer.GetFloat("Music", out dB)))
            {
                return 0;
            }
            return VolumeControl.DecibelToLinear(dB);
        }
        set
        {
            // Установить музыку
            float dB = VolumeControl.LinearToDecibel(value);
            musicMixer.SetFloat("Music", dB);
            PlayerSettings.SetMusicVolume(value,false);
        }
    }

    public virtual void ChangeMusicVolume(float value)
    {
        SimpleChangeMusicVolume(value);
        PlayerSettings.SetMusicVolume(value,true);
    }

    public virtual void SimpleChangeMusicVolume(float value)
    {
        musicVolume = value;

        // The level is read back through the decibel round trip. Anything at or below 0.001848
        // counts as music off for the buttons and is not kept as a restore target.
        var musicOff = musicVolume <= 0.001848f;

        musicOffBtn.gameObject.SetActive(!musicOff);
        musicOnBtn.gameObject.SetActive(musicOff);

        if (!musicOff)
            saveMusicVal = value;
    }

    protected void SilentChangeMusicVolume(float value)
    {
        musicSliderController.ChangeVolumeSilent(value);
    }

    /// <summary>
    /// Saved levels below 0.02 fall back to 0.5. For example, a saved 0.01 restores at 0.5, while
    /// 0.3 restores at 0.3.
    /// </summary>
    public virtual void MusicOn()
    {
        if (saveMusicVal < MIN_MUSIC_VALUE)
            saveMusicVal = DEFAULT_VOLUME_VALUE;

        musicVolume = saveMusicVal;

        musicSliderController.SetSliderValue(saveMusicVal);

        SaveVolumeSettings();
    }

    public virtual void MusicOff()
    {
        // The current level is kept first so MusicOn can bring it back after the mixer is set to
        // zero.
        saveMusicVal = musicVolume;
        musicVolume = 0;

        PlayerSettings.SetMusicVolume(musicVolume, true);
        SilentChangeMusicVolume(musicVolume);
    }
    
    public void ChangeVolumeSliderPosition(float position)
    {
        volumeSliderController.SetSliderValue(position);
    }

    public virtual void SubtitlesOn()
    {
        SetSubtitlesOn();
        PlayerSettings.SetSubtitlesState(true);

        SpeechCashe.speechCashe.Play(SubtitlesOnSpeech);
    }

    /// <summary>
    /// With subtitles on, the turn-off button is shown and the turn-on button is hidden;
    /// SetSubtitlesOff does the reverse.
    /// </summary>
    private void SetSubtitlesOn()
    {
        subtitleOffTextBtn.gameObject.SetActive(true);
        subtitleOnTextBtn.gameObject.SetActive(false);
    }
    
    public virtual void SubtitlesOff()
    {
        // The subtitle box is hidden first so no caption stays on screen once subtitles are off.
        SubtitlesBox.ChangeStateSubs(false);
        
        SetSubtitlesOff();
        PlayerSettings.SetSubtitlesState(false);

        SpeechCashe.speechCashe.Play(SubtitlesOffSpeech);
    }

    private void SetSubtitlesOff()
    {
        subtitleOffTextBtn.gameObject.SetActive(false);
        subtitleOnTextBtn.gameObject.SetActive(true);
    }
        
    public virtual void AutorsShow()
    {
        PlaySpeechOnAuthorsShow();
        UpdateNotificationControl.Instance.Show(false);
        autorsBox.SetActive(true);
        autorsBox.GetComponentInChildren<AutoScrollBar>().Restart();
    }

    protected virtual void PlaySpeechOnAuthorsShow()
    {
        SpeechCashe.speechCashe.Play(AuthorsShowSpeech);
    }

    public virtual void AutorsClose()
    {
        SpeechCashe.speechCashe.Stop();
        ProcessSubsOnWindowClose();
        currentIdleTime = 0;
        autorsBox.SetActive(false);
    }

    public virtual void CatalogShow()
    {
        UpdateNotificationControl.Instance.Show(false);
        SpamController.Instance.ShowVitrine();
        // Logs an In event for "catalog"; CatalogClose logs the matching Out event.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, "catalog");
        SpeechCashe.speechCashe.Play(CatalogShowSpeech);
    }

    public virtual void CatalogClose()
    {
        SpeechCashe.speechCashe.Stop();
        ProcessSubsOnWindowClose();
        currentIdleTime = 0;
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "catalog");
    }

    protected virtual void ProcessSubsOnWindowClose()
    {
        SubtitlesBox.ChangeStateSubs(false);
    }

    public virtual void ShowNoInternetWindow(bool show)
    {
        missInternet.SetActive(show);
    }

    private const float DEFAULT_VOLUME_VALUE = 0.5f;
    private const float MIN_MUSIC_VALUE = 0.02f;

    /// <summary>
    /// These are static, so the restore targets are shared by every GameMainControl.
    /// </summary>
    public static float saveVolumeVal, saveMusicVal;

    protected float previousMusicValue;
    /// <summary>
    /// ExitGame and GoToPreloader both run this before leaving.
    /// </summary>
    protected virtual void StopGame()
    {
        SaveController.Instance.ShowInfo();
        gameMainControl.SaveVolumeSettings();
        Statistics.statistics.Stop();
    }
    public override void ExitGame()
    {
        StopGame();
        StartCoroutine(Statistics.DelayedQuit());
    }

    public static void OutInPreloader()
    {
        GoToPreloader();
    }

    /// <summary>
    /// Resets the language to the initial one, stops the game, allows scene activation, waits 1.5
    /// s, wipes persistent data and then loads the Preloader scene. Its callback sets the loading
    /// message, logs leaving the game and saves the events.
    /// </summary>
    protected static async void GoToPreloader()
    {
        SettingsController.GameSettings.ChangeLanguage(GameSettings.InitialLanguage);
        gameMainControl.StopGame();
        SceneLoadController.Instance.SetAllowSceneActivation();
        await UniTask.Delay(1500);
        CleanPersistentDataPath();
        SceneLoadController.Instance.LoadScene("Preloader", null,
            (out string msg) =>
            {
                msg = LanguageControl.languagecontrol.GetbyIndex("interface_label_5");
                EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, "game");
                EventProcessor.Instance.Save();
                return true;
            });
    }

    /// <summary>
    /// Deletes every folder and file directly under persistentDataPath except those whose full path
    /// contains "events" or "Player.log". The match is a substring test, so a folder named
    /// old_events_copy is kept too.
    /// </summary>
    public static void CleanPersistentDataPath()
    {
        foreach (string folder in Directory.GetDirectories(Application.persistentDataPath)
            .Where(path => !path.Contains("events")))
            new DirectoryInfo(folder).Delete(true);

        foreach (string file in Directory.GetFiles(Application.persistentDataPath)
            .Where(path => !path.Contains(PLAYER_LOG)))
            new FileInfo(file).Delete();

    }

    public void UnloadUnusedResources()
    {
        Resources.UnloadUnusedAssets();
    }

    public void ShowTeachersWindow()
    {
        TeachersController.Instance.Show();
    }

    public void ShowSchoolDataWindow()
    {
        SchoolDataController.Instance.Show();
    }
}
