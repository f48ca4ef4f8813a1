/*
 * Passes a button's active state to the linker of button and popup window as its interaction
 * state. The FormerlySerializedAs attributes let values saved under the names popupWindow or
 * hoverPopupWindow load into this field.
 */
using CL.UI.UIMechanics;
using UnityEngine;
using UnityEngine.Serialization;

namespace CL.UI.ButtonGUIUpdaters
{
    public class PopupWindowInteractionUpdater : Assets.Scripts.CL.ButtonUpdater
    {
        [FormerlySerializedAs("popupWindow")]
        [FormerlySerializedAs("hoverPopupWindow")]
        [SerializeField]
        private DefaultLinkerOfButtonAndPopupWindow linkerOfButtonAndPopupWindow;

        public override void UpdateButtonState(bool isActive)
        {
            linkerOfButtonAndPopupWindow.SetInteractionState(isActive);
        }
    }
}
