/*
 * Resizes a widget sideways only, keeping it within the parent cell field's width.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;

    public class HorizontalWidgetResizer : WidgetResizer
    {
        protected override bool CanResizeVertically => false;

        protected override void SetAnchorsAndPivotToShadow()
        {
            // Only the x of the anchors and pivot moves, to 1 for a left handle so the right edge
            // stays fixed; the y values are kept.
            shadow.anchorMax = new Vector2(rectResizer.LeftSide ? 1 : 0, shadow.anchorMax.y);
            shadow.anchorMin = new Vector2(rectResizer.LeftSide ? 1 : 0, shadow.anchorMin.y);
            shadow.pivot = new Vector2(rectResizer.LeftSide ? 1 : 0, shadow.pivot.y);
        }

        protected override bool IsInBounds(Vector2 stepSize)
        {
            return rectResizer.LeftSide
                ? widget.GetLocation().GetRightPoint() - stepSize.x >= 0
                : widget.GetLocation().PosX + stepSize.x <= widget.GetParentCellField().Width;
        }
    }
}
