using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.Resizers
{
    public class CornerRectResizer : RectResizer
    {
        [SerializeField] protected Image imageOfFirstSideResizer;
        [SerializeField] protected Image imageOfSecondSideResizer;
        
        /// <summary>
        /// Each axis is handled on its own: a pointer outside the allowed band is clamped to that
        /// band's edge on that axis only.
        /// </summary>
        public override void TryUpdatePositions(Vector2 pointerPosition)
        {
            var horizontalResizingState = horizontalAllowedRect.Contains(pointerPosition);
            var verticalResizingState = verticalAllowedRect.Contains(pointerPosition);

            // A left side clamps to xMax, the edge that keeps the minimum width; a right side
            // clamps to xMin for the same reason.
            var horizontalResizingToPoint = horizontalResizingState ? pointerPosition.x : leftSide ? horizontalAllowedRect.xMax : horizontalAllowedRect.xMin;
            // The same rule applies vertically: a bottom side clamps to yMax, a top side to yMin.
            var verticalResizingToPoint = verticalResizingState ? pointerPosition.y : bottomSide ? verticalAllowedRect.yMax : verticalAllowedRect.yMin;
            
            UpdatePositions(new Vector2(horizontalResizingToPoint, verticalResizingToPoint), true, true);
        }

        /// <summary>
        /// A corner also shows both side images, so the user sees that two edges move at once.
        /// </summary>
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
