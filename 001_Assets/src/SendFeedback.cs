/*
 * Runs the support feedback window, and opening it pauses the running mission. Sending checks that
 * all three fields are filled, shows a blocking overlay, checks the internet connection and posts
 * the message as JSON to the messages endpoint through the statistics thread pool. The success
 * callback clears the fields and closes the window, while the failure callback only hides the
 * overlay and loading state; both unpause the mission. With no connection the window is simply
 * closed. Virtual hooks let subclasses change the validation, the request, the result handling and
 * the no-internet window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SendFeedback : MonoBehaviour
{
    public bool SendMessageShowed => messageWindow.activeSelf;

    public static SendFeedback Instance { get; protected set; }

    [SerializeField] protected InputField _email;
    [SerializeField] protected InputField _subject;
    [SerializeField] protected InputField _body;
    [SerializeField] protected GameObject messageWindow;
    [SerializeField] protected GameObject blockedWindow;

    protected string stringEdit = "";

    private const string MESSAGE_URL = "/game/messages";

    public const string MIN_QUANTITY_SYMBOLS_TEXT = "interface_label_411";
    public const string EVENT_LOCATION = "SendFeedback";

    protected virtual void Awake()
    {
        // Passes the current Instance and a setter so SingletonHelper can assign this object.
        SingletonHelper.TrySetInstance<SendFeedback, SendFeedback>(Instance, this, newInstance => Instance = newInstance);
    }

    /// <summary>
    /// Fills email and subject with the offline username and sends with null callbacks, so the
    /// outcome of a crash report is not observed.
    /// </summary>
    public static void SendCrashMessage(string message, string fileId)
    {
        MessageRequest messageRequest = new MessageRequest();
        messageRequest.email = Authorization.OfflineLicenseController.Username;
        messageRequest.subject = Authorization.OfflineLicenseController.Username;
        messageRequest.body = message + " Username: " + Authorization.OfflineLicenseController.Username + " fileId: " + fileId;
        SendMessageToSupport(messageRequest, null, null);
    }

    /// <summary>
    /// The fact is closed and the mission paused before the window opens. CloseSendWindow and both
    /// send callbacks undo the pause through TryUnPauseOnSettingsClose.
    /// </summary>
    public void ShowSendWindow()
    {
        AudioManager.ClickSound();
        UpdateNotificationControl.Instance.Show(false);
        Assets.Scripts.Naurasha.MissionControl.CloseFact();

        if (Assets.Scripts.Naurasha.MissionControl.missionControl != null)
        {
            Assets.Scripts.Naurasha.MissionControl.missionControl.PauseGame();
            StopAllCoroutines();
        }
        messageWindow.SetActive(true);
    }

    public virtual void CloseSendWindow()
    {
        messageWindow.SetActive(false);
        LoadingProgress.isOn = false;
        CloseBlockedWindow();

        if (Assets.Scripts.Naurasha.MissionControl.missionControl != null)
        {
            Assets.Scripts.Naurasha.MissionControl.missionControl.TryUnPauseOnSettingsClose();
        }
    }

    /// <summary>
    /// Static, so crash reports can be sent without the window. The request is serialized with
    /// JsonUtility, so only its serializable fields reach the body.
    /// </summary>
    public static void SendMessageToSupport(MessageRequest messageRequest, Action<BaseResponse> callback, Action<BaseResponse, ResponseParser.BadResponseStatus> noOkCallback)
    {
        //отправляем
   
       Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(MESSAGE_URL, Statistics.HttpMethod.POST, JsonUtility.ToJson(messageRequest), callback, noOkCallback));
    }

    public void OnEditting()
    {
        // Saves a copy of the body on each edit except on a frame where Escape is down, so
        // OnEndEdit can restore the text from before the key was pressed.
        if (!Input.GetKeyDown(KeyCode.Escape))
            stringEdit = _body.text;
    }

    public void OnEndEdit()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            _body.text = stringEdit;
    }

    public virtual void SendMessage()
    {
        if (!TryPrepareToSend())
        {
            return;
        }
        ProcessSending();
    }

    protected bool TryPrepareToSend()
    {
        AudioManager.ClickSound();
        StopAllCoroutines();
        if (IsNotValidMessage())
        {
            return false;
        }
        return true;
    }

    protected virtual bool IsNotValidMessage()
    {
        // If any of the three fields is empty, validation fails and a message with the given label
        // key is shown instead of sending.
        if (string.IsNullOrEmpty(_body.text) || string.IsNullOrEmpty(_email.text) || string.IsNullOrEmpty(_subject.text))
        {
            LoadingProgress.instance.RedProgramMessageShow("interface_label_173");
            return true;
        }
        return false;
    }

    protected virtual void ProcessSending()
    {
        // CloseSendWindow and both send callbacks set this back to false.
        LoadingProgress.isOn = true;

        if (blockedWindow != null)
        {
            blockedWindow.SetActive(true);
        }

        CheckInternetToSendMessageToSupport();
    }


    protected virtual void ClearInvolvedFields()
    {
        _subject.text = string.Empty;
        _email.text = string.Empty;
        _body.text = string.Empty;
    }

    protected void SendEventFeedback()
    {
        EventProcessor.Instance.AddEvent(UserEventType.EventType.SendFeedback, EVENT_LOCATION);
    }

    protected void CheckInternetToSendMessageToSupport()
    {
        // The request is built before the asynchronous check, so edits made while the check runs
        // are not sent.
        MessageRequest messageRequest = CreateMessageRequest();
        GameObject noInternetWindow = GetNoInternetWindow();

        InternetChecker.CheckInternetWithCallback(internetConnect =>
        {
            if (internetConnect)
            {
                SendMessageToSupport(messageRequest, OnSendMessageSuccess, OnSendMessageFailed);
            }
            else
            {
                OnNoInternetReaction();
            }
        }, noInternetWindow);
    }

    protected virtual MessageRequest CreateMessageRequest()
    {
        return new MessageRequest()
        {
            subject = _subject.text,
            body = _body.text,
            email = _email.text
        };
    }

    protected virtual void OnSendMessageSuccess(BaseResponse responce)
    {
        LoadingProgress.isOn = false;
        CloseBlockedWindow();
        Debug.LogError("Send message result: " + responce);
        ClearInvolvedFields();
        messageWindow.SetActive(false);

        if (Assets.Scripts.Naurasha.MissionControl.missionControl != null)
        {
            Assets.Scripts.Naurasha.MissionControl.missionControl.TryUnPauseOnSettingsClose();
        }
    }

    /// <summary>
    /// Unlike the success path, the fields and the window are left as they are, so the same message
    /// can be sent again.
    /// </summary>
    protected virtual void OnSendMessageFailed(BaseResponse noOk, ResponseParser.BadResponseStatus status)
    {
        LoadingProgress.isOn = false;
        CloseBlockedWindow();
        Debug.LogError("Send message result: " + noOk.details);

        if (Assets.Scripts.Naurasha.MissionControl.missionControl != null)
        {
            Assets.Scripts.Naurasha.MissionControl.missionControl.TryUnPauseOnSettingsClose();
        }
    }

    protected virtual void OnNoInternetReaction()
    {
        CloseSendWindow();
    }

    protected virtual GameObject GetNoInternetWindow()
    {
        return SettingsController.Instance.NoInternetWindow;
    }

    private void CloseBlockedWindow()
    {
        if (blockedWindow != null)
        {
            blockedWindow.SetActive(false);
        }
    }
}
