using UnityEngine;

namespace CL.UI.Resizers
{
    public class VerticalRectResizer : RectResizer
    {
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            // Outside the band the pointer's y is clamped to the nearest edge of the band.
            if (verticalAllowedRect.Contains(pointerPosition))
            {
                UpdatePositions(pointerPosition, false, true);
            }
            else
            {
                UpdatePositions(new Vector2(pointerPosition.x, Mathf.Clamp(pointerPosition.y, verticalAllowedRect.yMin, verticalAllowedRect.yMax)), false, true);
            }
        }
    }
}
