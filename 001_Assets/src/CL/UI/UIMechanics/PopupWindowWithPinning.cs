/*
 * A popup window whose pin button toggles the pinned state, and whose pointer enter only stops the
 * pending close. Opening it never clears an existing pin: the requested state is applied only
 * while the window is unpinned.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class PopupWindowWithPinning : PopWindow
    {
        [SerializeField] private ButtonWithExtendedGUIUpdate pinButton;

        private new void Awake()
        {
            pinButton.RemoveAllAndAddNewListener(UpdateStateOfPin);
        }
        
        private void UpdateStateOfPin()
        {
            SetStateToPinned(!isPinned);
        }

        protected override void SetStateToPinned(bool state)
        {
            base.SetStateToPinned(state);
            pinButton.SetStateToButton(state);
        }
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            StopCoroutineOfTurningOffWindow();
        }
        
        public override void TurnOnWindow(bool isPinned = false)
        {
            // this.isPinned is the field; the unqualified isPinned is the argument.
            if (!this.isPinned)
            {
                SetStateToPinned(isPinned);
            }
            
            window.SetActive(true);
            StopCoroutineOfTurningOffWindow();
        }
    }
}
