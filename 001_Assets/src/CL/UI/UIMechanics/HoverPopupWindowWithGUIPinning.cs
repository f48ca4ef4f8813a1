/*
 * Hover popup whose pin is toggled by a button, and that button also shows the pin state.
 */
using UnityEngine;
using Assets.Scripts.CL;
using UnityEngine.EventSystems;

namespace CL.UI.UIMechanics
{
    public class HoverPopupWindowWithGUIPinning : HoverPopupWindow
    {
        [SerializeField] private ButtonWithExtendedGUIUpdate pinButton;

        private void Awake()
        {
            pinButton.RemoveAllAndAddNewListener(UpdateStateOfPin);
        }

        private void UpdateStateOfPin()
        {
            SetStateToPinned(!isPinned);
        }

        /// <summary>
        /// Unlike the base, entering keeps the pin and only cancels the pending close, so a pinned
        /// window stays pinned while hovered.
        /// </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            StopCoroutineOfTurningOffWindow();
        }

        protected override void SetStateToPinned(bool state)
        {
            base.SetStateToPinned(state);
            pinButton.SetStateToButton(state);
        }
    }
}
