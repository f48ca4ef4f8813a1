using UnityEngine;

namespace CL.UI.Resizers
{
    public class HorizontalRectResizer : RectResizer
    {
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            // Outside the band the pointer's x is clamped to the nearest edge of the band.
            if (horizontalAllowedRect.Contains(pointerPosition))
            {
                UpdatePositions(pointerPosition, true, false); 
            }
            else
            {
                UpdatePositions(new Vector2(Mathf.Clamp(pointerPosition.x, horizontalAllowedRect.xMin, horizontalAllowedRect.xMax), pointerPosition.y), true, false);
            }
        }
    }
}
