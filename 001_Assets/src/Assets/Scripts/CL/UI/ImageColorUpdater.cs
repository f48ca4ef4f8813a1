/*
 * Switches a border image between the pressed and default colors as the button state changes.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ImageColorUpdater : ButtonUpdater
    {
        [SerializeField]
        private Image borderImage;
        [SerializeField]
        private Color32 defaultColor;
        [SerializeField]
        private Color32 pressedColor;

        public override void UpdateButtonState(bool isActive)
        {
            borderImage.color = isActive ? pressedColor : defaultColor;
        }
    }
}
