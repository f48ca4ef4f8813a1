/*
 * Turns a click on a swatch button into an event that carries the color its image shows at click
 * time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public class ColorHolder : MonoBehaviour
    {
        [SerializeField] private Button holderButton;
        [SerializeField] private Image holderImage;


        /// <summary>
        /// The empty default handler lets the event fire with no subscribers.
        /// </summary>
        public event Action<Color> OnColorHolderClick = color => { };

        private void Awake()
        {
            holderButton.onClick.RemoveAllListeners();
            holderButton.onClick.AddListener(() => OnColorHolderClick(holderImage.color));
        }
    }
}
