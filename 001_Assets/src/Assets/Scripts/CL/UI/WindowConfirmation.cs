/*
 * Singleton confirmation dialog. Each Invoke call shows the background and window, rebinds the
 * confirm button (and optionally the cancel button) to the caller's action followed by HideWindow,
 * and sets the message. Listeners are cleared on every invocation, so only the latest actions
 * fire. The close button only hides the window. Hiding disables the background image and
 * deactivates the window through the state changer.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class WindowConfirmation : MonoBehaviour
    {
        [SerializeField] private Image backgroundImage = null;
        [SerializeField] private Button confirmButton = null;
        [SerializeField] private Button cancelButton = null;
        [SerializeField] private Button closeButton = null;
        [SerializeField] private TextMeshProUGUI textMessage = null;
        [SerializeField] private WindowConfirmationStateChanger windowConfirmationStateChanger = null;

        public static WindowConfirmation Instance { get; private set; }

        /// <summary>
        /// A second instance is normally destroyed, but when PreloaderContent.outOfAccount is set
        /// it replaces the static reference instead; the return keeps a destroyed duplicate from
        /// wiring its close button.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Debug.LogError($"Second instance of {nameof(WindowConfirmation)}!");
                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Clearing first keeps exactly one HideWindow listener even if Awake runs again.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(HideWindow);
        }

        private void HideWindow()
        {
            backgroundImage.enabled = false;
            SetWindowState(false);
        }

        private void SetWindowState(bool state)
        {
            windowConfirmationStateChanger.SetWindowState(state);
        }

        /// <summary>
        /// Listeners run in the order added, so the caller's action runs before the window is
        /// hidden.
        /// </summary>
        private void SetNewActionToConfirmButton(Action confirmationAction)
        {
            UnityEngine.Events.UnityAction confirmationMethodConverted = new UnityEngine.Events.UnityAction(confirmationAction);

            confirmButton.onClick.RemoveAllListeners();
            confirmButton.onClick.AddListener(confirmationMethodConverted);
            confirmButton.onClick.AddListener(HideWindow);
        }

        private void SetNewActionToCancelButton(Action cancelAction)
        {
            UnityEngine.Events.UnityAction cancelMethodConverted = new UnityEngine.Events.UnityAction(cancelAction);

            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(cancelMethodConverted);
            cancelButton.onClick.AddListener(HideWindow);
        }

        private void ResetCancelAction()
        {
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(HideWindow);
        }

        private void SetNewMessage(string msg)
        {
            textMessage.text = msg;
        }

        public void InvokeWindowConfirmation(Action confirmationAction, string msg)
        {
            // Clears any cancel action left by an earlier three-argument call, so cancel here only
            // hides the window.
            ResetCancelAction();
            SetBackgroundImageState(true);
            SetWindowState(true);
            SetNewActionToConfirmButton(confirmationAction);
            SetNewMessage(msg);
        }

        /// <summary>
        /// The reset is followed by SetNewActionToCancelButton, so cancel runs cancelAction and
        /// then hides the window.
        /// </summary>
        public void InvokeWindowConfirmation(Action confirmationAction, Action cancelAction, string msg)
        {
            ResetCancelAction();
            SetBackgroundImageState(true);
            SetWindowState(true);
            SetNewActionToConfirmButton(confirmationAction);
            SetNewActionToCancelButton(cancelAction);
            SetNewMessage(msg);
        }

        private void SetBackgroundImageState(bool state)
        {
            backgroundImage.enabled = state;
        }
    }
}
