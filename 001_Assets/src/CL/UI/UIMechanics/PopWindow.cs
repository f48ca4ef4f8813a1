/*
 * Hover popup that closes on a timer. Leaving the popup outside the window's world rectangle
 * starts a countdown that hides the window unless it is pinned. Entering cancels the countdown and
 * clears the pin. TurnOnWindow shows the window, sets the pin and stops any pending countdown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class PopWindow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] protected GameObject window;
        [SerializeField] protected RectTransform rectOfWindow;

        private const float LOW_COUNTDOWN_TIME = 0.1f;
        private const float MEDIUM_COUNTDOWN_TIME = 0.4f;

        /// <summary>
        /// Delay before hiding, 0.4 s by default; SetLowCountdownTime shortens it to 0.1 s for
        /// later countdowns.
        /// </summary>
        private float countdownTime = MEDIUM_COUNTDOWN_TIME;

        (bool exist, Vector3[] cornersOfWindow) cornersOfWindow = (false, new Vector3[4]);

        Coroutine countdownCoroutine;
        protected bool isPinned = false;

        public void SetLowCountdownTime()
        {
            countdownTime = LOW_COUNTDOWN_TIME;
        }

        public virtual void TurnOnWindow(bool isPinned)
        {
            SetStateToPinned(isPinned);
            window.SetActive(true);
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
            StartCoroutineOfTurningOffWindow();
        }
        public void TurnOffWindow()
        {
            window.SetActive(false);
        }
        System.Collections.IEnumerator StartCountdownBeforeTurnOff()
        {
            yield return new WaitForSeconds(countdownTime);
            TurnOffWindow();
        }
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if(isPinned)
            {
                // Entering unpins the window, so the next exit can start the countdown.
                SetStateToPinned(false);
            }
            StopCoroutineOfTurningOffWindow();
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!IsStillHoveringWindow(eventData))
            {
                StartCoroutineOfTurningOffWindow();
            }
        }

        private bool IsStillHoveringWindow(PointerEventData eventData)
        {
            // Uses Camera.main to map the pointer into world space so it can be compared with the
            // world corners.
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(eventData.position);
            if (!cornersOfWindow.exist)
            {
                rectOfWindow.GetWorldCorners(cornersOfWindow.cornersOfWindow);
            }
            Vector3[] corners = cornersOfWindow.cornersOfWindow;
            // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so this
            // checks x between corners 0 and 3 and y between corners 0 and 1.
            return (corners[0].x < mousePosition.x && corners[0].y < mousePosition.y) && (corners[1].y > mousePosition.y && corners[3].x > mousePosition.x);
        }

        void StartCoroutineOfTurningOffWindow()
        {
            if (!isPinned)
            {
                // Pinned windows start no countdown and stay open until TurnOffWindow is called
                // directly.
                countdownCoroutine = StartCoroutine(StartCountdownBeforeTurnOff());
            }
        }

        protected void StopCoroutineOfTurningOffWindow()
        {
            if(countdownCoroutine != null)
                StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }
    }
}
