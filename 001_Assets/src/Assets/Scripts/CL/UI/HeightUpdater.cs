/*
 * Moves and resizes a button's rect vertically between a pressed state and a default state.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;

    public class HeightUpdater : ButtonUpdater
    {
        [SerializeField] private float pressedStatePosY = -35.46f;
        [SerializeField] private float pressedStateHeight = 57.56f;
        [SerializeField] private float defaultStatePosY = -30.0101f;
        [SerializeField] private float defaultStateHeight = 45f;
        [SerializeField] private RectTransform rectOfButton;

        public override void UpdateButtonState(bool isActive)
        {
            // Only y and height change; the x position and width are kept. With the defaults,
            // isActive true gives y -35.46 and height 57.56.
            var (newYPos, newHeight) = isActive ? (pressedStatePosY, pressedStateHeight) : (defaultStatePosY, defaultStateHeight);
            rectOfButton.anchoredPosition = new Vector2(rectOfButton.anchoredPosition.x, newYPos);
            rectOfButton.sizeDelta = new Vector2(rectOfButton.sizeDelta.x, newHeight);
        }
    }
}
