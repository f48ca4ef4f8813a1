/*
 * Holds one scene-wide instance that controls a loading image, a transparent overlay and red and
 * green message banners. Messages either stay until they are hidden or hide themselves after a
 * delay, through a coroutine. Red labels are localized through GetLocalization and green labels
 * through LanguageControl, unless convertInputText is false.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingProgress : MonoBehaviour
{
    public static LoadingProgress instance { get; private set; }

    [SerializeField]
    private GameObject image = default;
    [SerializeField]
    private GameObject redMessage = default;
    [SerializeField]
    private GameObject greenMessage = default;
    [SerializeField]
    private GameObject transpatent = default;

    private const string UNREACHABLE_SERVER = "server_unreachable";
    private const string BLOCKED_USER_MESSAGE = "authorization_6";


    /// <summary>
    /// True while the red banner is showing.
    /// </summary>
    public bool RecordMessage => redMessage.activeSelf;
    public bool Transparant
    {
        get => transpatent.activeSelf;
        set => transpatent.SetActive(value);
    }

    public static bool isOn
    {
        // Static access that reads false, and ignores writes, while no instance exists.
        get => instance != null && instance.image.activeSelf;
        set
        {
            if (instance == null) return;
            instance.image.SetActive(value);
        }
    }

    void Awake()
    {
        // The first instance becomes the shared one. A later one destroys itself, unless
        // PreloaderContent.outOfAccount is set, in which case it replaces the earlier instance.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            if (!PreloaderContent.outOfAccount)
            {
                Destroy(gameObject); return;

            }
            instance = this;
        }
    }

    public void StaffRedMessageShow(bool show, string label = null, GameObject extraObj = null, bool convertInputText = true)
    {
        redMessage.SetActive(show);
        if (extraObj != null) extraObj.SetActive(show);
        // The text changes only when a banner is shown with a label, so hiding keeps the old text.
        if (show && label != null)
            redMessage.GetComponentInChildren<Text>().text =
                convertInputText ? label.GetLocalization() : label;
    }

    public void StaffGreenMessageShow(bool show, string label = null, bool convertInputText = true)
    {
        greenMessage.SetActive(show);
        if (show && label != null)
            greenMessage.GetComponentInChildren<Text>().text =
                convertInputText ? LanguageControl.languagecontrol.GetbyIndex(label) : label;
    }

    public void HideAllMessages()
    {
        redMessage.SetActive(false);
        greenMessage.SetActive(false);
    }

    public void RedProgramMessageShow(string label, GameObject extraObj = null, float delay = 3, bool convertInputText = true)
    {
        StartCoroutine(CloseRedMessageWithDelay(label, extraObj, delay, convertInputText));
    }
    
    public void GreenProgramMessageShow(string label, float delay = 3, bool convertInputText = true)
    {
        StartCoroutine(CloseGreenMessageWithDelay(label, delay, convertInputText));
    }

    public void ShowServerUnreachable()
    {
        RedProgramMessageShow(UNREACHABLE_SERVER);
    }

    public void ShowUserBlockedMessage()
    {
        RedProgramMessageShow(BLOCKED_USER_MESSAGE);
    }

    IEnumerator CloseRedMessageWithDelay(string label, GameObject extraObj = null, float delay = 3, bool convertInputText = true)
    {
        StaffRedMessageShow(true, label, extraObj, convertInputText);
        // The closure passed here hides the banner and extraObj again, with a null label so the
        // text is left as it is.
        yield return new CustomWaitForSecondsRealtime(delay, 
            () => StaffRedMessageShow(false, null, extraObj, true));
    }

    IEnumerator CloseGreenMessageWithDelay(string label, float delay = 3, bool convertInputText = true)
    {
        StaffGreenMessageShow(true, label, convertInputText);
        yield return new CustomWaitForSecondsRealtime(delay,
            () => StaffGreenMessageShow(false, null, true));
    }

    public void CloseMessage()
    {
        // Stopping the coroutines first keeps a pending delayed hide from acting on a later
        // message. extraObj is not touched here.
        StopAllCoroutines();
        StaffRedMessageShow(false);
        StaffGreenMessageShow(false);
    }
}
