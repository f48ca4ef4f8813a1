/*
 * Corner resizer: it works on both axes, bounded by the parent cell field.
 */
namespace Assets.Scripts.CL.UI
{
    using UnityEngine;

    public class CornerWidgetResizer : WidgetResizer
    {
        protected override bool CanResizeVertically => true;

        protected override void SetAnchorsAndPivotToShadow()
        {
            // Left handles put anchors and pivot at x 1 and bottom handles at y 1, so the opposite
            // edges stay fixed while the shadow changes size.
            shadow.anchorMin = new Vector2(rectResizer.LeftSide ? 1 : 0, rectResizer.BottomSide ? 1 : 0);
            shadow.anchorMax = new Vector2(rectResizer.LeftSide ? 1 : 0, rectResizer.BottomSide ? 1 : 0);
            shadow.pivot = new Vector2(rectResizer.LeftSide ? 1 : 0, rectResizer.BottomSide ? 1 : 0);
        }

        protected override bool IsInBounds(Vector2 stepSize)
        {
            // A left handle needs the right point minus the x step to be 0 or more (10 minus 12
            // fails); a right one needs PosX plus the step to stay within the parent width; bottom
            // handles skip the vertical check.
            return (rectResizer.LeftSide
                       ? widget.GetLocation().GetRightPoint() - stepSize.x >= 0
                       : widget.GetLocation().PosX + stepSize.x <= widget.GetParentCellField().Width)
                   && (rectResizer.BottomSide
                       ? true
                       : widget.GetLocation().GetBottomPoint() - stepSize.y >= 0);
        }
    }
}
