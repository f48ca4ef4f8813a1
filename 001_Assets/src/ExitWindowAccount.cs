/*
 * Shows the account exit window, with a log-out button that records a LogOut event and returns to
 * the preloader. Show turns the loading indicator on while it checks the internet connection, then
 * activates the window with a title and message picked by the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitWindowAccount: MonoBehaviour
{
    [SerializeField]
    protected Button logOutButton;
    
    [SerializeField]
    protected Text exitWindowText;
    
    [SerializeField]
    protected Text exitWindowTitle;
    //localization tag
    private const string HAS_INTERNET_EXIT_WINDOW_MESSAGE = "interface_label_346";
    private const string NO_INTERNET_EXIT_WINDOW_MESSAGE = "cardsapp_label_459";
    private const string TITLE_HAS_INTERNET = "interface_label_345";
    private const string TITLE_NO_INTERNET = "cardsapp_label_460";

    private void Awake()
    {
        // Registered once in Awake. If the object starts inactive, Unity runs Awake on the first
        // activation in Show, so the listener exists before the button can be clicked.
        logOutButton.onClick.AddListener(() => {
            EventProcessor.Instance.AddEvent(UserEventType.EventType.LogOut);
            GameMainControl.OutInPreloader();
        });
    }

    public async void Show()
    {
        LoadingProgress.isOn = true;
        // The window only appears after the check finishes. Because Show is async void, callers
        // cannot await it and continue at once.
        bool hasInternet = await InternetChecker.CheckInternet();
        gameObject.SetActive(true);
        UpdateTexts(hasInternet);
        LoadingProgress.isOn = false;
    }

    private void UpdateTexts(bool hasInternet)
    {
        // Both texts follow the same flag, so the title and the message always describe the same
        // connection state.
        exitWindowText.text = hasInternet ? HAS_INTERNET_EXIT_WINDOW_MESSAGE.GetLocalization() : NO_INTERNET_EXIT_WINDOW_MESSAGE.GetLocalization();
        exitWindowTitle.text = hasInternet ? TITLE_HAS_INTERNET.GetLocalization() : TITLE_NO_INTERNET.GetLocalization();
    }

    public void Hide() => gameObject.SetActive(false);
}
