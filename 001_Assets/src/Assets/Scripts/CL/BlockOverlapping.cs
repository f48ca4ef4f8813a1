/*
 * Tracks which cells of one block an initiator block overlaps, and picks how to push that block
 * out of the way. The overlap is kept as an inclusive cell rectangle in canvas coordinates,
 * started at a single cell and widened through TryUpdateCorners. The computed properties turn it
 * into fractions of the block's width and height. Those fractions decide the push axis, the side
 * pushed from and whether the block is fully covered. The Move methods turn that choice into shift
 * calls on the block, with ShiftDown as the fallback in OneWayShifting and AnyWayShifting.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class BlockOverlapping
    {
        public Block Block { get; private set; }
        /// <summary>
        /// Inclusive bounds of the overlapped cells, in canvas cell coordinates.
        /// </summary>
        private int xMin, xMax, yMin, yMax;
        private const float SAFE_ZONE_RATIO = 0.5f;

        public BlockOverlapping(Block block, int x, int y)
        {
            Block = block;
            xMin = x;
            xMax = x;
            yMin = y;
            yMax = y;
        }

        private int localXMin => xMin - Block.Location.PosX;
        private int localXMax => xMax - Block.Location.PosX;
        private int localYMin => yMin - Block.Location.PosY;
        private int localYMax => yMax - Block.Location.PosY;

        /// <summary>
        /// Example: a block at PosX 10 with Width 4 and overlapped columns 10 to 11 gives xMinRatio
        /// 0 and xMaxRatio (1+1)/4 = 0.5, so totalXRatio is 0.5. The +1 counts the maximum cell
        /// itself.
        /// </summary>
        private float xMinRatio => localXMin / (float)Block.Location.Width;
        private float xMaxRatio => (localXMax+1) / (float)Block.Location.Width;
        private float yMinRatio => localYMin / (float)Block.Location.Height;
        private float yMaxRatio => (localYMax+1) / (float)Block.Location.Height;

        private float totalXRatio => xMaxRatio - xMinRatio;
        private float totalYRatio => yMaxRatio - yMinRatio;

        /// <summary>
        /// If the coverage spans more of the height than of the width, the initiator came from the
        /// side, so the block is pushed horizontally; ties also count as horizontal.
        /// </summary>
        private bool isHorizontalMovement => totalYRatio >= totalXRatio;
        /// <summary>
        /// True when the centre of the covered span lies in the left half of the block; in the
        /// example above 0 + 0.5 &lt; 1.
        /// </summary>
        private bool pushedFromLeft => xMinRatio + xMaxRatio < 1;
        private bool pushedFromTop => yMinRatio + yMaxRatio < 1;

        /// <summary>
        /// The 0.001 tolerance absorbs float rounding, so a span adding up to 1.0 counts as full.
        /// </summary>
        private bool fullyCovered => totalXRatio + .001f >= 1 && totalYRatio + .001f >= 1;

        /// <summary>
        /// Exactly half does not pass. With totalXRatio 0.5, 0.5 - 0.001 is below 0.5, while 3 of 4
        /// columns (0.75) passes.
        /// </summary>
        public bool IsSafeZonePassed()
        {
            return isHorizontalMovement ? totalXRatio - .001f >= SAFE_ZONE_RATIO : totalYRatio - .001f >= SAFE_ZONE_RATIO;
        }

        /// <summary>
        /// Corners are expected only to grow. A smaller minimum is logged as an error but still
        /// applied.
        /// </summary>
        public void TryUpdateCorners(int X, int Y)
        {
            if (X < xMin)
            {
                Debug.LogError("REPORT TO PROGRAMMER: MIN X UPDATE");
                xMin = X;
            }
            if (X > xMax) xMax = X;
            if (Y < yMin) {
                Debug.LogError("REPORT TO PROGRAMMER:MIN Y UPDATE");
                yMin = Y;
            }
            if (Y > yMax) yMax = Y;
        }

        public bool MoveBlockDownOnOverlapping(LocationOnCanvas initiatorLocation)
        {
            return Block.ShiftDown(initiatorLocation.GetBottomPoint());
        }

        public bool MoveBlockOnOverlapping(LocationOnCanvas initiatorLocation)
        {
            // A fully covered block has no side to leave by, so every direction is tried.
            return fullyCovered ? AnyWayShifting(initiatorLocation) : OneWayShifting(initiatorLocation);
        }
        public bool MoveBlockOnOverlappingToInitiatorStartPos(LocationOnCanvas initiatorLocation, Vector2Int initiatorStartPos)
        {
            Vector2Int moveTo;

            // Moves the block to the initiator's starting spot. When pushed from the left or top
            // it takes the start position. Otherwise it is aligned to the far edge: start (5,0),
            // initiator width 6 and block width 2 give (9,0), so both right edges end at 11.
            if (isHorizontalMovement)
            {
                if (pushedFromLeft)
                    moveTo = initiatorStartPos;
                else
                    moveTo = initiatorStartPos + Vector2Int.right * (initiatorLocation.Width - Block.Location.Width);

            }
            else
            {
                if (pushedFromTop)
                    moveTo = initiatorStartPos;
                else
                    moveTo = initiatorStartPos + Vector2Int.up * (initiatorLocation.Height - Block.Location.Height);
            }

            return Block.TryShiftToPosition(moveTo);
        }

        private bool OneWayShifting(LocationOnCanvas initiatorLocation)
        {
            // Only the side the push came from is tried. A vertical push from below goes straight
            // to ShiftDown, as does any failed sideways shift.
            if (isHorizontalMovement)
            {
                if (pushedFromLeft && Block.TryShiftToTheLeft(initiatorLocation.PosX))
                    return true;
                else if (!pushedFromLeft && Block.TryShiftToTheRight(initiatorLocation.GetRightPoint()))
                    return true;

            }
            else
            {
                if (pushedFromTop && Block.TryShiftUp(initiatorLocation.PosY))
                    return true;
            }
            return Block.ShiftDown(initiatorLocation.GetBottomPoint());
        }

        private bool AnyWayShifting(LocationOnCanvas initiatorLocation)
        {
            // Tries left, then right, then up, and stops at the first success because ||
            // short-circuits.
            if (Block.TryShiftToTheLeft(initiatorLocation.PosX) || Block.TryShiftToTheRight(initiatorLocation.GetRightPoint())
                || Block.TryShiftUp(initiatorLocation.PosY))
                return true;

            return Block.ShiftDown(initiatorLocation.GetBottomPoint());
        }
    }
}
