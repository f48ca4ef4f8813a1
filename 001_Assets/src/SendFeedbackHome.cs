/*
 * Feedback dialog with a delayed prompt. Once Timer has waited five seconds, AskTest shows the
 * send window instead of running the callback directly, unless feedback was already sent.
 * SendMessage checks the length and internet access, fetches the username and posts the text. On
 * an expired response it refreshes and restarts the whole send. The stored callbacks run after a
 * send or when the window closes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SendFeedbackHome : SendFeedback
{
    /// <summary>
    /// Uses an as-cast, so it yields null when the shared instance is a different SendFeedback
    /// subclass.
    /// </summary>
    public static new SendFeedbackHome Instance => SendFeedback.Instance as SendFeedbackHome;
    private Action onSend;
    private Action onCancel;

    private bool shouldAsk;

    private const int MIN_SYMBOLS_IN_MESSAGE = 5;
    
    protected override void Awake()
    {
        if (SendFeedback.Instance == null)
        {
            SendFeedback.Instance = this;
        }
        else
        {
            // Destroy is deferred, so the subscription below still happens and OnDestroy removes
            // it again.
            Destroy(this);
        }
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        _body.text = "";
    }
    public IEnumerator Timer()
    {
        yield return new CustomWaitForSeconds(5, () => { shouldAsk = true; });

    }

    public void AskTest(Action callback, Action cancelCallback = null)
    {
        // While shouldAsk is false the callback runs at once, so calls before the timer fires
        // never show the window.
        if (shouldAsk && !SettingsController.GameSettings.feedbackSent)
        {
            ShowSendWindow();
            onSend = callback;
            onCancel = cancelCallback;
        }
        else
            callback.Invoke();

    }

    public void OnEditting()
    {
        // The last text typed without Escape is kept so that OnEndEdit can restore it, and Escape
        // discards the edit.
        if (!Input.GetKeyDown(KeyCode.Escape))
            stringEdit = _body.text;
    }

    public void OnEndEdit()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            _body.text = stringEdit;
            return;
        }

    }

    public void OnMessageChanged()
    {
        // Runs on every change, trimming leading whitespace after the repeated-space removal.
        _body.text = StringExtension.RemoveMultiplyWhiteSpaces(_body.text).TrimStart();
    }

    public override void SendMessage()
    {
        AudioManager.instance.Play("Click");
        StopAllCoroutines();

        // The length is checked after that cleanup, so a four-character text is rejected and the
        // message quotes the minimum of 5.
        if (_body.text.Length < MIN_SYMBOLS_IN_MESSAGE)
        {
            LoadingProgress.instance.RedProgramMessageShow(LanguageControl.languagecontrol.GetbyIndex(MIN_QUANTITY_SYMBOLS_TEXT)+" "+ MIN_SYMBOLS_IN_MESSAGE+" "+LanguageControl.languagecontrol.GetbyIndex("interface_label_410")
                , null, 2, false);
            return;
        }
        LoadingProgress.isOn = true;
        Statistics.CheckInternetWithCallback(internetConnect =>
        {
            if (internetConnect)
            {
                Statistics.statistics.GetUsernameFromServer(
                    username =>
                    {
                        SendMessageToSupport(new MessageRequest
                        {
                            subject = "Отзыв",
                            body = _body.text,
                            email = username
                        }, res =>
                        {
                            if (Statistics.IsResponseWithExpired(res))
                            {
                                // The retry reruns SendMessage from the top, replaying the click
                                // sound and length check while the loader stays on.
                                Statistics.statistics.RefreshAndCallback(SendMessage);
                                return;
                            }

                            LoadingProgress.isOn = false;
                            
                            ConnectionStatus.Instance.ShowMessageByResponse(res, null,
                                isOk =>
                                {
                                    if (isOk)
                                    {
                                        _body.text = "";
                                        messageWindow.SetActive(false);
                                    }
                                });
                            // onSend runs after any non-expired response, whether or not the
                            // message was accepted.
                            onSend?.Invoke();
                        });
                    }, null);
            }
            else
            {
                // Without internet, only the loader and the optional blocked window are turned
                // off; onSend is not invoked.
                if (blockedWindow != null)
                {
                    blockedWindow.SetActive(false);
                }

                LoadingProgress.isOn = false;
            }
        }, MainControl.maincontrol.missInternet != null ? MainControl.maincontrol.missInternet: SettingsController.Instance.NoInternetWindow);
    }

    public override void CloseSendWindow()
    {
        AudioManager.instance.Play("Click");
        base.CloseSendWindow();
        onCancel?.Invoke();
    }

}
