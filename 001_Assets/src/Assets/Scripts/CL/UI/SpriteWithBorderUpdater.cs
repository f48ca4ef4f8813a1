/*
 * Shows a button's active state by swapping two images at once, a border and an inner image, each
 * between its own pressed and default sprite. Active picks both pressed sprites, and inactive
 * picks both defaults.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SpriteWithBorderUpdater : ButtonUpdater
    {
        [SerializeField] private Image borderImage;

        [SerializeField] private Image innerImage;

        [SerializeField] private Sprite pressedBorderSprite;
        [SerializeField] private Sprite defaultBorderSprite;
        [SerializeField] private Sprite pressedInnerSprite;
        [SerializeField] private Sprite defaultInnerSprite;

        public override void UpdateButtonState(bool isActive)
        {
            var borderSprite = isActive ? pressedBorderSprite : defaultBorderSprite;
            var innerSprite = isActive ? pressedInnerSprite : defaultInnerSprite;
            borderImage.sprite = borderSprite;
            innerImage.sprite = innerSprite;
        }
    }
}
