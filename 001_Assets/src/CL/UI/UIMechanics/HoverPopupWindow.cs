/*
 * Popup that closes after a short countdown once the pointer leaves it, unless it is pinned.
 * Leaving starts the countdown, while entering or turning the window on cancels it, and a pinned
 * window starts none. Entering a pinned window unpins it, so the next exit closes it after the
 * delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using CL.UI.UIMechanics;

namespace CL.UI.UIMechanics
{
    public class HoverPopupWindow : PopupWindow, IPointerEnterHandler, IPointerExitHandler
    {
        private Coroutine countdownCoroutine;
        /// <summary>
        /// Defaults to 0.4 seconds; SetLowCountdownTime drops it to 0.1 seconds for all later
        /// countdowns.
        /// </summary>
        private float countdownTime = MEDIUM_COUNTDOWN_TIME;
        protected bool isPinned = false;
        private (bool, Vector3[]) cornersOfWindow = (false, new Vector3[4]);

        private const float LOW_COUNTDOWN_TIME = 0.1f;
        private const float MEDIUM_COUNTDOWN_TIME = 0.4f;

        public void SetLowCountdownTime()
        {
            countdownTime = LOW_COUNTDOWN_TIME;
        }

        public void TurnOnWindow()
        {
            SetStateToWindow(true);
            StopCoroutineOfTurningOffWindow();
        }

        public void TurnOnWindowPinned()
        {
            // SetStateToPinned runs only when the window was unpinned, so an override isn't called
            // again for an already pinned window.
            if (!isPinned)
            {
                SetStateToPinned(true);
            }
            SetStateToWindow(true);
            StopCoroutineOfTurningOffWindow();
        }

        protected virtual void SetStateToPinned(bool state)
        {
            isPinned = state;
        }

        public void ResetPinning()
        {
            SetStateToPinned(false);
        }

        public void TurnOffWindowWithDelay()
        {
            StopExistingAndTryStartNewCoroutineOfTurningOffWindow();
        }

        public void ResetPinningAndTurnOffWindowWithDelay()
        {
            ResetPinning();
            StopExistingAndTryStartNewCoroutineOfTurningOffWindow();
        }

        private IEnumerator StartCountdownBeforeTurnOff()
        {
            // WaitForSeconds uses scaled time, so a zero time scale holds the window open.
            yield return new WaitForSeconds(countdownTime);
            TurnOffWindow();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (isPinned)
            {
                SetStateToPinned(false);
            }
            StopCoroutineOfTurningOffWindow();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving into another participant rectangle of the same window counts as still
            // hovering, so no countdown starts.
            if (ClickOutOfWindowChecker.IsHoveringWindow(eventData, GetWindowParticipantsRectLimits()) == false)
            {
                StopExistingAndTryStartNewCoroutineOfTurningOffWindow();
            }
        }

        private void StopExistingAndTryStartNewCoroutineOfTurningOffWindow()
        {
            StopCoroutineOfTurningOffWindow();
            // A pinned window only loses its pending countdown here, and no new one is started.
            if (!isPinned)
            {
                countdownCoroutine = StartCoroutine(StartCountdownBeforeTurnOff());
            }
        }

        protected void StopCoroutineOfTurningOffWindow()
        {
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
            }
            // Clearing the handle lets the next stop skip StopCoroutine when nothing is pending.
            countdownCoroutine = null;
        }
    }
}
