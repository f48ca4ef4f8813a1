/*
 * Adds a timed feedback prompt to the SendFeedback base. Once Timer has waited 5 seconds, AskTest
 * opens the send window instead of running its callback, unless feedback was already sent, and
 * stores the callback and optional cancel callback for later. A message must have at least 5
 * characters. Success, failure and closing each end by calling the stored onSend or onCancel,
 * while a missing connection only shows an error. The message body is cleared whenever a scene
 * loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Naurasha
{
    public class SendFeedbackHome : SendFeedback
    {
        /// <summary>
        /// Null when the base Instance is not a SendFeedbackHome.
        /// </summary>
        public static SendFeedbackHome sendFeedbackHome => Instance as SendFeedbackHome;
        
        protected System.Action onSend;
        protected System.Action onCancel;

        private bool shouldAsk;
        protected const int MIN_SYMBOLS_IN_MESSAGE = 5;

        protected override void Awake()
        {
            base.Awake();
            Subscribe();
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        protected virtual void Subscribe()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _body.text = "";
        }
        
        public IEnumerator Timer()
        {
            yield return new CustomWaitForSeconds(5f, () =>
            {
                shouldAsk = true;
            });
        }

        /// <summary>
        /// Before Timer has finished, or once feedback is sent, callback runs at once and nothing
        /// is stored.
        /// </summary>
        public void AskTest(System.Action callback, System.Action cancelCallback = null)
        {
            if (shouldAsk && !SettingsController.GameSettings.feedbackSent)
            {
                ShowSendWindow();

                onSend = callback;
                onCancel = cancelCallback;
            }
            else
            {
                callback();
            }
        }

        public void OnMessageChanged()
        {
            // Runs of whitespace collapse and leading whitespace is removed, so spaces at the
            // start cannot make up the 5-character minimum.
            _body.text = StringExtension.RemoveMultiplyWhiteSpaces(_body.text).TrimStart();
        }

        public override void CloseSendWindow()
        {
            AudioManager.ClickSound();
            base.CloseSendWindow();

            onCancel?.Invoke();
        }

        public override void SendMessage()
        {
            if (!TryPrepareToSend())
            {
                return;
            }

            ProcessSending();

        }

        protected override bool IsNotValidMessage()
        {
            // For example, a body of "abcd" has length 4, which is under 5, so the red message is
            // shown and sending stops.
            if (_body.text.Length < MIN_SYMBOLS_IN_MESSAGE)
            {
                LoadingProgress.instance.RedProgramMessageShow(LanguageControl.languagecontrol.GetbyIndex(MIN_QUANTITY_SYMBOLS_TEXT) + " " + MIN_SYMBOLS_IN_MESSAGE.ToString() + " " +
                                                               LanguageControl.languagecontrol.GetbyIndex("interface_label_410"), null, 2f, false);
                return true;
            }

            return false;
        }

        protected override void ProcessSending()
        {
            SendEventFeedback();
            LoadingProgress.isOn = true;
            CheckInternetToSendMessageToSupport();
        }

        protected override MessageRequest CreateMessageRequest()
        {
            return new MessageRequest
            {
                subject = "Отзыв",
                body = _body.text,
                email = Authorization.OfflineLicenseController.Username
            };
        }

        protected override void OnSendMessageSuccess(BaseResponse responce)
        {
            LoadingProgress.isOn = false;
            ClearInvolvedFields();
            messageWindow.SetActive(false);

            onSend?.Invoke();
        }

        /// <summary>
        /// The body is kept on failure, but onSend still runs, just as on success.
        /// </summary>
        protected override void OnSendMessageFailed(BaseResponse noOk, ResponseParser.BadResponseStatus status)
        {
            LoadingProgress.isOn = false;
            onSend?.Invoke();
        }

        /// <summary>
        /// Neither onSend nor onCancel is called on this path.
        /// </summary>
        protected override void OnNoInternetReaction()
        {
            Debug.LogError("Can't send message. Not internet connection.");
            LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3f, true);

            if (blockedWindow != null)
            {
                blockedWindow.SetActive(false);
            }

            LoadingProgress.isOn = false;      
        }

        protected override void ClearInvolvedFields()
        {
            _body.text = string.Empty;
        }

        /// <summary>
        /// Uses GameMainControl's window when it is set, otherwise the one from SettingsController.
        /// </summary>
        protected override GameObject GetNoInternetWindow()
        {
            return GameMainControl.gameMainControl.missInternet != null 
                ? GameMainControl.gameMainControl.missInternet
                : SettingsController.Instance.NoInternetWindow;
        }
    }
}
