/*
 * Shows a loading screen while a scene loads asynchronously and reports progress on one of several
 * styled slider bars. LoadScene starts the Load coroutine. Load holds scene activation until Unity
 * reports 0.9, then polls the optional job and sceneJob delegates each frame while animating the
 * bar. It then activates the scene, hides the screen and fires OnSceneLoaded once. Phase, set
 * along the way, decides what Progress returns. At Start the build picks a style, and SetStyle
 * loads the matching background and selects the bar that all later progress updates write to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SceneLoadController : MonoBehaviour
{
    [SerializeField] private GameObject root;
    [SerializeField] private List<LoadingSliderData> sliders;
    [SerializeField] private SpriteRenderer backGround;

    /// <summary>
    /// Set in Awake with no duplicate check, so the last instance to wake wins.
    /// </summary>
    public static SceneLoadController Instance;

    public Phase Phase { get; private set; }

    public event Action OnSceneLoaded;

    private AsyncOperation _async;
    private Slider _slider;
    private Text _text;

    private const string PREFIX = "image/loaders/";
    private const string FILE_NAME = "/back";

    public const string hideProgressBar = "hideProgressBar";

    private string _currentTheme;
    private string _currentLanguage;

    private string _message;

    private const float SLIDER_SPEED = 0.01f;

    #region Unity API

    private void Awake()
    {
        SceneLoadController.Instance = this;
        // Done makes Progress report 1 until a load begins.
        Phase = Phase.Done;
    }

    private void Start()
    {
        switch (VersionController.Instance.Build)
        {
            case Build.Taldania:
                // Taldania and unrecognised builds wait for game settings, because their
                // background depends on the chosen language.
                StartCoroutine(SetBackGroundAsync(Style.classic));
                break;
            case Build.Robot:
                SetStyle(Style.robot);
                break;
            case Build.Obolochka:
                SetStyle(Style.station);
                break;
            case Build.Cards:
                // Cards builds always use the Russian background, whatever the settings say.
                SetStyle(Style.cards, Language.Russian.ToString());
                break;
            case Build.CL:
                SetStyle(Style.newCL);
                break;
            default:
                StartCoroutine(SetBackGroundAsync(Style.classic));
                break;
        }
    }

    #endregion

    public void LoadScene(string name, FlagDelegate job, FlagDelegate sceneJob = null)
    {
        try
        {
            // Logging the leave event is best effort: any exception is only logged, so the load
            // still starts.
            EventProcessor.Instance.AddEvent(UserEventType.EventType.Out, SceneManager.GetActiveScene().name);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        StartCoroutine(Load(name, job, sceneJob));
    }

    private IEnumerator Load(string name, FlagDelegate job, FlagDelegate sceneJob)
    {
        Show(true);

        Phase = Phase.Load;

        _async = SceneManager.LoadSceneAsync(name);
        // With activation off, Unity stops the load at 0.9 progress, which is why the first wait
        // tests 0.9 rather than 1.
        _async.allowSceneActivation = false;

        _message = null;

        yield return new CustomWaitForBoolean(() => _async.progress < 0.9f, progress: ShowProgress);

        Phase = Phase.Processing;

        // The condition is false at once when job is null. Otherwise it stays true while job
        // returns false, and each call may write a status message into _message.
        yield return new CustomWaitForBoolean(
            () => job != null && !job(out _message),
            progress: () =>
            {
                // Wraps the bar to 0 so it loops while the job runs. ShowProgress then overwrites
                // the value with 0.95 unless _message is set, so the loop is visible only while a
                // message is shown.
                if (_slider.value >= 1.0f)
                {
                    _slider.value = 0.0f;
                }

                this._slider.gameObject.SetActive(_message != hideProgressBar);

                _slider.value += SLIDER_SPEED;
                ShowProgress();
            }
        );

        yield return new CustomWaitForBoolean(
            () => sceneJob != null && !sceneJob(out _message),
            progress: () =>
            {
                if (_slider.value >= 1.0f)
                {
                    _slider.value = 0.0f;
                }

                _slider.value += SLIDER_SPEED;
                ShowProgress();
            }
        );

        // The scene may activate, and progress move past 0.9, only after both jobs finish.
        _async.allowSceneActivation = true;

        yield return new CustomWaitForBoolean(() => _async.progress < 1.0f, progress: ShowProgress);

        EventProcessor.Instance.AddEvent(UserEventType.EventType.In, name);

        Phase = Phase.Done;
        Show(false);
        OnSceneLoaded?.Invoke();
        // Handlers are dropped after one call, so subscribers must re-subscribe for each load.
        ClearOnSceneLoaded();
    }

    public void ClearOnSceneLoaded()
    {
        OnSceneLoaded = null;
    }

    public void Show(bool state)
    {
        root.SetActive(state);
    }

    public void SetAllowSceneActivation()
    {
        // Stopping the coroutine leaves Phase, the visible loading screen and OnSceneLoaded
        // untouched, because the end of Load never runs.
        StopAllCoroutines();
        if (_async != null)
            _async.allowSceneActivation = true;
    }

    public void SetLoadingText(string text)
    {
        _text.text = text;
    }
    
    public float Progress
    {
        get
        {
            float progress = 0.0f;

            switch (Phase)
            {
                case Phase.Unload:
                {
                    // Unload maps async progress into 0.7–1.0; for example, 0.5 gives 0.7 + 0.15 =
                    // 0.85.
                    progress = 0.7f + 0.3f * _async.progress;
                    break;
                }
                case Phase.Load:
                {
                    progress = _async.progress;
                    break;
                }
                case Phase.Processing:
                {
                    progress = 0.95f;
                    break;
                }
                default:
                {
                    progress = 1.0f;
                    break;
                }
            }

            return progress;
        }
    }

    public void SetStyle(Style style, string language = null)
    {
        // The background is keyed by the style's enum name, so each Style needs a matching folder
        // under the loader prefix.
        SetBackGround(style.ToString(), language);

        switch (style)
        {
            case Style.robot:
                SetBarStyle(BarStyle.Space);
                break;
            case Style.station:
                SetBarStyle(BarStyle.Space);
                break;
            case Style.baloon:
                SetBarStyle(BarStyle.Space);
                break;
            case Style.cards:
                SetBarStyle(BarStyle.Cards);
                break;
            case Style.newCL:
                SetBarStyle(BarStyle.NewCL);
                break;
            default:
                SetBarStyle(BarStyle.Classic);
                break;
        }
    }

    public void SetBarStyle(BarStyle style)
    {
        DisableAllBars();

        // First throws if no configured slider has this style. The chosen entry's text becomes the
        // target of SetLoadingText and ShowProgress.
        var styleX = sliders.First(data => data.style == style);
        _slider = styleX.slider;
        _slider.gameObject.SetActive(true);
        _text = styleX.sliderText;
    }

    private void DisableAllBars()
    {
        foreach (var data in sliders)
        {
            data.slider.gameObject.SetActive(false);
        }
    }

    public void UpdateBackGround(Language language)
    {
        SetBackGround(_currentTheme, language.ToString());
    }

    public void SetBackGround(string theme, string language = null)
    {
        // Asking again for the current theme and language does nothing, so no sprite is reloaded.
        if (theme == _currentTheme && language == _currentLanguage)
        {
            return;
        }

        // Paths are image/loaders/<theme>/back or image/loaders/<theme>/<language>/back. When that
        // sprite is missing, the English one for the theme is loaded instead.
        backGround.sprite = language == null
            ? Resources.Load<Sprite>(PREFIX + theme + FILE_NAME)
            : Resources.Load<Sprite>(PREFIX + theme + "/" + language + FILE_NAME);
        if (backGround.sprite == null)
        {
            Debug.LogError("No sprite for Loading Screen");
            backGround.sprite = Resources.Load<Sprite>(PREFIX + theme + "/" + Language.English + FILE_NAME);
        }

        _currentTheme = theme;
        _currentLanguage = language;
    }

    private IEnumerator SetBackGroundAsync(Style style)
    {
        // The from callback reads GameSettings._language, so the wait keeps going while the
        // settings are still null.
        yield return new CustomWaitForBoolean(
            () => SettingsController.GameSettings == null,
            from: () => SetStyle(style, SettingsController.GameSettings._language.ToString()));
    }

    private void ShowProgress()
    {
        ShowProgress(Progress);
    }

    private void ShowProgress(float value)
    {
        // Nothing is shown until SetBarStyle has picked a bar.
        if (_text == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(_message))
        {
            // With no message the bar mirrors Progress, clamped to 1, and the label shows it as a
            // percentage with up to two decimals; for example, 0.4567 becomes "45.67%".
            _slider.value = value;

            if (_slider.value > 1.0f)
            {
                _slider.value = 1.0f;
            }

            _text.text = string.Format("{0:0.##}", _slider.value * 100.0f) + "%";
        }
        else
        {
            // A job's message replaces the percentage text.
            _text.text = _message;
        }
    }
}
