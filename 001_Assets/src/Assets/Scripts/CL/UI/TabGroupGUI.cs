/*
 * Colors a tab group button from its data's opened flag. When opened, one pressed color is used
 * for both border and label; when closed, the border is white and the label black. SetData
 * refreshes and shows the view before applying the color, or hides it for null data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public abstract class TabGroupGUI<T> : TabElementGUI<T> where T : TabGroupData
    {
        [SerializeField] private Image borderImage;
        
        private readonly (byte r, byte g, byte b, byte a) defaultStateColorOfBorder = (255, 255, 255, 255);
        private readonly (byte r, byte g, byte b, byte a) defaultStateColorOfText = (0, 0, 0, 255);
        private readonly (byte r, byte g, byte b, byte a) pressedState = (235, 28, 35, 255);
        
        public override void OnClick()
        {
            // Does not flip IsOpened; it repaints from the flag, so the colors change only if
            // other code has already changed that flag.
            SetStateToButton(data.IsOpened);
        }

        public override void SetData(T data)
        {
            base.SetData(data);

            if (data != null)
            {
                UpdateGUI();
                ShowModel(true);
                SetStateToButton(data.IsOpened);
            }
            else
            {
                ShowModel(false);
            }
        }
        
        private void SetStateToButton(bool isOpened)
        {
            var rgbBorder = isOpened ? pressedState : defaultStateColorOfBorder;
            borderImage.color = new Color32(rgbBorder.r, rgbBorder.g, rgbBorder.b, rgbBorder.a);

            var rgbText = isOpened ? pressedState : defaultStateColorOfText;
            labelText.color = new Color32(rgbText.r, rgbText.g, rgbText.b, rgbText.a);
        }
    }
}
