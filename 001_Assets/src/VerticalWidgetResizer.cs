/*
 * Vertical WidgetResizer: when the bottom side is dragged, the shadow is anchored and pivoted at
 * its top edge, otherwise at its bottom edge.
 */
using UnityEngine;
using Assets.Scripts.CL.UI;

public class VerticalWidgetResizer : WidgetResizer
{
	protected override void SetAnchorsAndPivotToShadow()
	{
		shadow.anchorMin = new Vector2(shadow.anchorMin.x, rectResizer.BottomSide ? 1 : 0);
		shadow.anchorMax = new Vector2(shadow.anchorMax.x, rectResizer.BottomSide ? 1 : 0);
		shadow.pivot = new Vector2(shadow.pivot.x, rectResizer.BottomSide ? 1 : 0);
	}

	protected override bool IsInBounds(Vector2 stepSize)
	{
		// Dragging the bottom side is never limited; otherwise a step is allowed while bottom
		// minus step y stays ≥ 0, e.g. bottom 10: step 4 passes, step 12 fails.
		return rectResizer.BottomSide ? true : (widget.GetLocation().GetBottomPoint() - stepSize.y >= 0f);
	}

	protected override bool CanResizeVertically => true;
}
