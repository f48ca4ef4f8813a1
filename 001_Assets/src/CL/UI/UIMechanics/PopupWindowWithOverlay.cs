/*
 * Registers itself with ActivePopupClickController when opened and calls the controller's Reset
 * when closed, each after the base class has shown or hidden the content.
 */
using UnityEngine;

namespace CL.UI.UIMechanics
{
    public class PopupWindowWithOverlay : PopupWindow
    {
        public override void TurnOnWindow()
        {
            base.TurnOnWindow();
            
            SetStateToClickController(true);
        }

        public override void TurnOffWindow()
        {
            base.TurnOffWindow();
            
            SetStateToClickController(false);
        }

        private void SetStateToClickController(bool state)
        {
            if (state == true)
                ActivePopupClickController.Instance.SetCurrentPopupInfo(this);
            else
                ActivePopupClickController.Instance.Reset();
        }
    }
}
