/*
 * Moves the bottom anchor of the rect to the pressed or default value while keeping its horizontal
 * anchor.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class YMinAnchorUpdater : AnchorUpdater
    {
        public override void UpdateButtonState(bool isActive)
        {
            var newAnchor = isActive ? pressedAnchor : defaultAnchor;
            rect.anchorMin = new Vector2(rect.anchorMin.x, newAnchor);
        }
    }
}
