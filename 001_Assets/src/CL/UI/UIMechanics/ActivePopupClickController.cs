/*
 * Tracks the single open popup and closes it when the mouse clicks outside its areas. Awake hands
 * the close routine to ClickOutOfWindowChecker. SetCurrentPopupInfo registers a popup, closing any
 * other one first, and switches the checker on with that popup's rectangles. Reset switches the
 * checker off and forgets the popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class ActivePopupClickController : MonoBehaviour
    {
        [SerializeField] private ClickOutOfWindowChecker clickOutOfWindowChecker;

        /// <summary>
        /// The flag is true only while a popup is registered; Reset sets it back to false with no
        /// window.
        /// </summary>
        private (bool, PopupWindow) currentPopupWindow = (false, null);
        public static ActivePopupClickController Instance { get; private set; }

        private void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, newInstance => Instance = newInstance);
            clickOutOfWindowChecker.InitClickAction(ClosePopupAndResetClickChecker);
        }

        public void SetCurrentPopupInfo(PopupWindow openedPopupWindow)
        {
            // Registering the same popup again doesn't close it; a different popup closes the old
            // one first.
            if (currentPopupWindow.Item1 && currentPopupWindow.Item2 != openedPopupWindow)
            {
                ClosePopupAndResetClickChecker();
            }

            currentPopupWindow = (true, openedPopupWindow);
            clickOutOfWindowChecker.SetGetWindowParticipantsFunc(currentPopupWindow.Item2.GetWindowParticipantsRectLimits);
            ActivateClickChecker();
        }

        private void ClosePopupAndResetClickChecker()
        {
            if (currentPopupWindow.Item1)
            {
                currentPopupWindow.Item2.TurnOffWindow();
            }
            Reset();
        }

        public void Reset()
        {
            DeactivateClickChecker();
            currentPopupWindow = (false, null);
        }

        private void ActivateClickChecker()
        {
            clickOutOfWindowChecker.SetState(true);
        }

        private void DeactivateClickChecker()
        {
            clickOutOfWindowChecker.SetState(false);
            clickOutOfWindowChecker.ResetGetWindowParticipantsFunc();
        }
    }
}
