using UnityEngine;

namespace CL.UI.Resizers
{
    public class VerticalRectResizer : RectResizer
    {
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            // Outside the band the pointer's y is clamped; a bottom handle clamps to yMax, the
            // edge that keeps the minimum height.
            if (verticalAllowedRect.Contains(pointerPosition))
            {
                UpdatePositions(pointerPosition, false, true);
            }
            else
            {
                UpdatePositions(new Vector2(pointerPosition.x, bottomSide ? verticalAllowedRect.yMax : verticalAllowedRect.yMin), false, true);
            }
        }
    }
}
