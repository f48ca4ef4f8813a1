/*
 * Teacher panel version that enables or disables the save-name button and tints its image to
 * match: red while it can be pressed and pale near-white while it cannot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class TeacherGuiCl : TeacherGui
    {
        [SerializeField] private Image saveNameImage;
        
        private readonly Color32 ENABLED_IMAGE_COLOR = new Color32(235, 28, 35, 255);
        private readonly Color32 DISABLED_IMAGE_COLOR = new Color32(240, 240, 255, 255);
        
        protected override void SetSaveButttonInteractable(bool state)
        {
            saveNameButton.interactable = state;
            saveNameImage.color = state ? ENABLED_IMAGE_COLOR : DISABLED_IMAGE_COLOR;
        }
    }
}
