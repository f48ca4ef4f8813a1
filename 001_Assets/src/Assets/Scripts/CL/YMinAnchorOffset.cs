/*
 * Moves the bottom edge of the rect between a default offset and a pressed offset when the button
 * state changes.
 */
using UnityEngine;

namespace  Assets.Scripts.CL
{
    public class YMinAnchorOffset : ButtonUpdater
    {
        [SerializeField] protected RectTransform rect;
        [SerializeField] protected float defaultOffset;
        [SerializeField] protected float pressedOffset;
        
        public override void UpdateButtonState(bool isActive)
        {
            var newAnchor = isActive ? pressedOffset : defaultOffset;
            // Only the y part of offsetMin changes, so the bottom edge shifts relative to its
            // anchor while x stays as it was.
            rect.offsetMin = new Vector2(rect.offsetMin.x, newAnchor);
        }
    }
}
