/*
 * Shows the chosen swatch color in colorPicked and passes that color to the callback set by Init.
 * Before Init, the callback does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CL.Blocks.Text
{
    public class ColorPickerPanel : MonoBehaviour
    {
        [SerializeField] private Image colorPicked;

        private Action<Color> onColorPicked = (_) => { };

        public void Init(Action<Color> onColorPicked)
        {
            this.onColorPicked = onColorPicked;
        }

        public void OnChoosedNewColor(Image colorImage)
        {
            colorPicked.color = colorImage.color;
            onColorPicked(colorImage.color);
        }
    }
}
