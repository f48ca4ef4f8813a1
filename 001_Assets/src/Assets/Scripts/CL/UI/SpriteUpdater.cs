/*
 * Swaps one image between a pressed and a default sprite according to the button's active state.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SpriteUpdater : ButtonUpdater
    {
        /// <summary>
        /// FormerlySerializedAs keeps references that were saved under the field's earlier name,
        /// borderImage.
        /// </summary>
        [FormerlySerializedAs("borderImage")] [SerializeField] private Image image;
        [SerializeField] private Sprite pressedSprite;
        [SerializeField] private Sprite defaultSprite;

        public override void UpdateButtonState(bool isActive)
        {
            var sprite = isActive ? pressedSprite : defaultSprite;
            image.sprite = sprite;
        }
    }
}
