using UnityEngine;

namespace CL.UI.Resizers
{
    public class HorizontalRectResizer : RectResizer
    {
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            // Outside the band the pointer's x is clamped; a left handle clamps to xMax, the edge
            // that keeps the minimum width.
            if (horizontalAllowedRect.Contains(pointerPosition))
            {
                UpdatePositions(pointerPosition, true, false); 
            }
            else
            {
                UpdatePositions(new Vector2(leftSide ? horizontalAllowedRect.xMax : horizontalAllowedRect.xMin, pointerPosition.y), true, false);
            }
        }
    }
}
