/*
 * Moves the top anchor of the rect to the pressed or default value while keeping its horizontal
 * anchor.
 */
using UnityEngine;

namespace  Assets.Scripts.CL
{
    public class YMaxAnchorUpdater : AnchorUpdater
    {
        public override void UpdateButtonState(bool isActive)
        {
            var newAnchor = isActive ? pressedAnchor : defaultAnchor;
            rect.anchorMax = new Vector2(rect.anchorMax.x, newAnchor);
        }
    }
}
