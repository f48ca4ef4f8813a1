/*
 * Tracks the block of grid cells where a moving initiator overlaps a widget, and uses it to push
 * the widget away. The constructor starts the box at one cell and TryUpdateCorners grows it. The
 * box is turned into fractions of the widget's width and height, which choose the axis, the side
 * and whether the widget is fully covered. MoveWidgetOnOverlapping then tries one side, or every
 * side in turn, and ends with a shift down.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class WidgetOverlapping
    {
		private int xMin;
		private int xMax;
		private int yMin;
		private int yMax;

		const float SAFE_ZONE_RATIO = 0.5f;
        public CanvasWidget Widget { get; private set; }
        public WidgetOverlapping(CanvasWidget widget, int x, int y)
        {
			Widget = widget;
            xMin = x;
            xMax = x;
            yMin = y;
            yMax = y;
        }

        int localXMin => xMin - Widget.Location.PosX;
        int localXMax => xMax - Widget.Location.PosX;
        int localYMin => yMin - Widget.Location.PosY;
        int localYMax => yMax - Widget.Location.PosY;


        float xMinRatio => (float)localXMin / Widget.Location.Width;
        /// <summary>
        /// The +1 counts the max cell itself: with the widget at PosX 10 and width 4, an overlap on
        /// x 10..11 gives xMinRatio 0 and xMaxRatio 2/4 = 0.5, so totalXRatio is 0.5.
        /// </summary>
        float xMaxRatio => (float)(localXMax + 1) / Widget.Location.Width;
        float yMinRatio => (float)localYMin / Widget.Location.Height;
        float yMaxRatio => (float)(localYMax + 1) / Widget.Location.Height;

        float totalXRatio => xMaxRatio - xMinRatio ;
        float totalYRatio => yMaxRatio - yMinRatio ;

        /// <summary>
        /// Moves sideways when the overlap covers at least as much of the widget's height as of its
        /// width.
        /// </summary>
        bool isHorizontalMovement => totalYRatio >= totalXRatio;

		/// <summary>
		/// True when the overlap's centre lies in the left half; in the example above 0 + 0.5 &lt;
		/// 1, so the widget counts as pushed from the left.
		/// </summary>
		bool pushedFromLeft => (xMinRatio + xMaxRatio) < 1;
		bool pushedFromTop => (yMinRatio + yMaxRatio) < 1;
        bool fullyCovered => totalXRatio + 0.001f >= 1 && totalYRatio + 0.001f >= 1;

        public bool IsSafeZonePassed()
        {
            if(isHorizontalMovement)
            {
                // Passes only once the overlap along the movement axis reaches 0.501 of the
                // widget, because the tolerance is subtracted.
                return totalXRatio - 0.001f >= SAFE_ZONE_RATIO;
            }
            else
            {
                return totalYRatio - 0.001f >= SAFE_ZONE_RATIO;
            }
        }

		public void TryUpdateCorners(int X, int Y)
		{
			if (X < xMin) { Debug.LogError("REPORT TO PROGRAMMER: MIN X UPDATE"); xMin = X; }
			if (X > xMax) { xMax = X; }
			if (Y < yMin) { Debug.LogError("REPORT TO PROGRAMMER:MIN Y UPDATE"); yMin = Y; }
			if (Y > yMax) { yMax = Y; }
		}

		public bool MoveWidgetDownOnOverlapping(LocationOnCanvas initiatorLocation)
		{
			return Widget.ShiftDown(initiatorLocation.GetBottomPoint());
		}

        public bool MoveWidgetOnOverlapping(LocationOnCanvas initiatorLocation)
        {
			if(!fullyCovered)
			{
				return OneWayShifting(initiatorLocation);
			}
			return AnyWayShifting(initiatorLocation);
		}

        public bool MoveWidgetOnOverlappingToInitiatorStartPos(LocationOnCanvas initiatorLocation, Vector2Int initiatorStartPos)
        {
            Vector2Int finalPos;

            if (isHorizontalMovement)
            {
                if (pushedFromLeft)
                    finalPos = initiatorStartPos;
                else
                {
                    // Aligns the widget's right edge with the initiator's: an initiator of width 6
                    // and a widget of width 2 put it 4 cells right of the start position.
                    finalPos = initiatorStartPos + Vector2Int.right * (initiatorLocation.Width-Widget.Location.Width);
                }
            }
            else
            {
                if (pushedFromTop)
                    finalPos = initiatorStartPos;
                else
                    finalPos = initiatorStartPos + Vector2Int.up * (initiatorLocation.Height - Widget.Location.Height);
            }

            return Widget.TryShiftToPosition(finalPos);
        }

        bool OneWayShifting(LocationOnCanvas initiatorLocation) // если выезжает сбоку, в одну сторону
        {
            if (isHorizontalMovement)
            {
                if (pushedFromLeft)
                {
                    if(Widget.TryShiftToTheLeft(initiatorLocation.PosX)) return true;
                }
                else
				if (Widget.TryShiftToTheRight(initiatorLocation.GetRightPoint())) return true;
			}
			else
			if (pushedFromTop)
			{
				if (Widget.TryShiftUp(initiatorLocation.PosY)) return true;
			}


			// Reached when the chosen sideways or upward shift fails, and also for vertical
			// overlaps from below; shifting down is the last resort.
			return Widget.ShiftDown(initiatorLocation.GetBottomPoint());
		}

		bool AnyWayShifting(LocationOnCanvas initiatorLocation) // если полное перекрытие
		{
			// Full cover gives no side to prefer, so left, right, up and down are tried in that
			// order.
			if (Widget.TryShiftToTheLeft(initiatorLocation.PosX))
				return true;
			if (Widget.TryShiftToTheRight(initiatorLocation.GetRightPoint()))
				return true;
            if (Widget.TryShiftUp(initiatorLocation.PosY))
                return true;
            return Widget.ShiftDown(initiatorLocation.GetBottomPoint());
		}
	}
}
