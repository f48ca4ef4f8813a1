/*
 * Abstract base for the scene's main MonoBehaviour. Awake registers mainControl through
 * SingletonHelper, and Start calls InitSettings, which shows the app version caption.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class MainControl : MonoBehaviour
{
    [SerializeField] protected Text appVersionText;
   
    public static MainControl mainControl { get; set; }

    private const string APP_VERSION_TEXT = "common_label_151";

    protected virtual void Awake()
    {
        SingletonHelper.TrySetInstance(mainControl, this, (newInstance) => mainControl = newInstance);
    }

    protected virtual void Start()
    {
        InitSettings();
    }

    public virtual void InitSettings()
    {
        UpdateAppVersionText();
    }

    public void UpdateAppVersionText()
    {
        // The result is the localized caption, then a space, then the version from Statistics.
        appVersionText.text = APP_VERSION_TEXT.GetLocalization() + " " + Statistics.statistics.AppVersion.ToString();
    }

    public abstract void ExitGame();
}
