/*
 * Sets the rect's anchorMax.x to the pressed value when active and to the default value otherwise,
 * and leaves anchorMax.y unchanged.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class XMaxAnchorUpdater : AnchorUpdater
    {
        public override void UpdateButtonState(bool isActive)
        {
            var newAnchorValue = isActive ? pressedAnchor : defaultAnchor;

            rect.anchorMax = new Vector2(newAnchorValue, rect.anchorMax.y);
        }
    }
}
