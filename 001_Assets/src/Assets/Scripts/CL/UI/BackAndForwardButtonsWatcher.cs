/*
 * Drives a pair of back/forward arrow buttons. Init hands each callback to its
 * ArrowHoldingProcessor and registers pointer handlers, so pressing a button enables its processor
 * and releasing it disables the processor again. EnableX/DisableX switch the pointer watcher, the
 * Button's interactable flag and its tint together, and disabling also turns the processor off.
 * Init must run before any press reaches these handlers.
 */
using System;
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class BackAndForwardButtonsWatcher : MonoBehaviour
    {
        [SerializeField] private Button backButton;
        [SerializeField] private Button forwardButton;
        [SerializeField] private ArrowHoldingProcessor backArrowHoldingProcessor;
        [SerializeField] private ArrowHoldingProcessor forwardArrowHoldingProcessor;
        [SerializeField] private OnPointerUpAndDownWatcher backButtonWatcher;
        [SerializeField] private OnPointerUpAndDownWatcher forwardButtonWatcher;

        /// <summary>
        /// Tint applied while a button is interactable; disabledColor is used otherwise, both
        /// picked through GetColorByState.
        /// </summary>
        private readonly Color32 activeColor = new Color32(0xE7, 0x1F, 0x2A, 0xFF);

        private readonly Color32 disabledColor = new Color32(0xFF, 0xFF, 0xFF, 0xFF);

        public void Init(Action backButtonCallback, Action forwardButtonCallback)
        {
            // The callbacks go to the processors, not the watchers; the watchers only flip the
            // processors' enabled flag on press and release.
            backArrowHoldingProcessor.Init(backButtonCallback);
            forwardArrowHoldingProcessor.Init(forwardButtonCallback);
            backButtonWatcher.Init(OnBackPointerUp, OnBackPointerDown);
            forwardButtonWatcher.Init(OnForwardPointerUp, OnForwardPointerDown);
        }

        private void OnBackPointerDown()
        {
            backArrowHoldingProcessor.enabled = true;
        }

        private void OnForwardPointerDown()
        {
            forwardArrowHoldingProcessor.enabled = true;
        }

        private void OnBackPointerUp()
        {
            backArrowHoldingProcessor.enabled = false;
        }

        private void OnForwardPointerUp()
        {
            forwardArrowHoldingProcessor.enabled = false;
        }

        /// <summary>
        /// Enabling leaves the processor off; it is switched on only by the next pointer-down.
        /// </summary>
        public void EnableBackButton()
        {
            backButtonWatcher.enabled = true;
            SetStateToButton(backButton, true);
        }

        public void EnableForwardButton()
        {
            forwardButtonWatcher.enabled = true;
            SetStateToButton(forwardButton, true);
        }

        public void DisableBackButton()
        {
            backButtonWatcher.enabled = false;
            // Switching the processor off here too, not only on pointer-up, leaves it off even
            // when the button is disabled while still pressed.
            backArrowHoldingProcessor.enabled = false;
            SetStateToButton(backButton, false);
        }

        public void DisableForwardButton()
        {
            forwardButtonWatcher.enabled = false;
            forwardArrowHoldingProcessor.enabled = false;
            SetStateToButton(forwardButton, false);
        }

        private void SetStateToButton(Button button, bool state)
        {
            button.interactable = state;
            button.image.color = GetColorByState(state);
        }

        private Color32 GetColorByState(bool state)
        {
            return state ? activeColor : disabledColor;
        }
    }
}
