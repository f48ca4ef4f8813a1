/*
 * Toggles a popup window when its button is clicked, unless interaction has been switched off.
 */
using UnityEngine;
using CL.UI.UIMechanics;

namespace CL.UI.UIMechanics
{
    public class DefaultLinkerOfButtonAndPopupWindow : MonoBehaviour
    {
        [SerializeField] protected PopupWindow popupWindow;
        [SerializeField] private ButtonInteractionWatcher buttonInteractionButtonWatcher;
        /// <summary>
        /// Serialized default is true; while it is false, clicks are ignored and the window is not
        /// toggled.
        /// </summary>
        [SerializeField] private bool isInteractable = true;
        
        public void SetInteractionState(bool state)
        {
            isInteractable = state;
        }

        /// <summary>
        /// Subclasses that override Awake must call this base to keep the click wired.
        /// </summary>
        protected virtual void Awake()
        {
            buttonInteractionButtonWatcher.InitClickAction(UpdateStateOfWindow);
        }

        private void UpdateStateOfWindow()
        {
            if (isInteractable)
            {
                popupWindow.UpdateStateOfWindow();
            }
        }
    }
}
