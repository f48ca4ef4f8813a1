/*
 * Resizes a window from a corner by driving both axes at once. Each axis of the pointer is checked
 * against its own band, set up when the drag starts, and is clamped to that band when outside it.
 * The combined point then goes to the base class's UpdatePositions. Highlighting and dimming also
 * switch the alpha of two side images along with the base resizer image.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.Resizers
{
    public class CornerRectResizer : RectResizer
    {
        /// <summary>
        /// These two side images are shown and hidden together with the corner's own image.
        /// </summary>
        [SerializeField] protected Image imageOfFirstSideResizer;
        [SerializeField] protected Image imageOfSecondSideResizer;
        
        /// <summary>
        /// Axes are clamped independently. With a horizontal band of x 500..1800 and a vertical
        /// band of y 100..700, a pointer at (2000, 300) resizes to (1800, 300).
        /// </summary>
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            var horizontalResizingState = horizontalAllowedRect.Contains(pointerPosition);
            var verticalResizingState = verticalAllowedRect.Contains(pointerPosition);

            // Outside the band the pointer is clamped to the nearest edge of the band.
            var horizontalResizingToPoint = horizontalResizingState ? pointerPosition.x : Mathf.Clamp(pointerPosition.x, horizontalAllowedRect.xMin, horizontalAllowedRect.xMax);
            // The same rule applies vertically.
            var verticalResizingToPoint = verticalResizingState ? pointerPosition.y : Mathf.Clamp(pointerPosition.y, verticalAllowedRect.yMin, verticalAllowedRect.yMax);
            
            UpdatePositions(new Vector2(horizontalResizingToPoint, verticalResizingToPoint), true, true);
        }

        protected override void HighlightResizingSides()
        {
            base.HighlightResizingSides();
            imageOfFirstSideResizer.color = new Color(imageOfFirstSideResizer.color.r, imageOfFirstSideResizer.color.g,
                imageOfFirstSideResizer.color.b, 1f);
            imageOfSecondSideResizer.color = new Color(imageOfSecondSideResizer.color.r, imageOfSecondSideResizer.color.g,
                imageOfSecondSideResizer.color.b, 1f);
        }

        protected override void DimResizingSides()
        {
            base.DimResizingSides();
            imageOfFirstSideResizer.color = new Color(imageOfFirstSideResizer.color.r, imageOfFirstSideResizer.color.g,
                imageOfFirstSideResizer.color.b, 0f);
            imageOfSecondSideResizer.color = new Color(imageOfSecondSideResizer.color.r, imageOfSecondSideResizer.color.g,
                imageOfSecondSideResizer.color.b, 0f);
        }
    }
}
