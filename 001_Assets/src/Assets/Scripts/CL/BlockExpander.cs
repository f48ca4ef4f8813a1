/*
 * Finds the largest rectangle a block can grow into on the current cell field, for Block.Expand.
 * Two candidates start from the block's location, and each first grows on all four sides one step
 * at a time. One candidate then grows horizontally before vertically; the other does the reverse.
 * The larger area wins, and a tie goes to horizontal. A step is kept only if the cell field says
 * the new rectangle fits for this block.
 */
using System.Collections.Generic;
using CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public static class BlockExpander
    {
        /// <summary>
        /// Limits height in cells for both upward and downward growth. Width is limited only by the
        /// grid.
        /// </summary>
        private const int MAX_HEIGHT = 25;
        
        public static LocationOnCanvas CalculateExpansion(Block block)
        {
            var cells = CanvasCL.Instance.CurrentCellField.GetWidgetCells();
            
            LocationOnCanvas locationExpandHorizontally = ExpandWithHorizontalPriority(block, cells);
            LocationOnCanvas locationExpandVertically = ExpandWithVerticalPriority(block, cells);

            var squareForHorizontalExpanding = locationExpandHorizontally.GetSquare();
            // Strict comparison, so equal areas return the horizontal candidate.
            if (locationExpandVertically.GetSquare() > squareForHorizontalExpanding)
            {
                return locationExpandVertically;
            }

            return locationExpandHorizontally;
        }

        private static LocationOnCanvas ExpandWithHorizontalPriority(Block block, List<List<WidgetCell>> cells)
        {
            // TryExpand only replaces this local with a new LocationOnCanvas, so the block's own
            // location is left unchanged.
            LocationOnCanvas location = block.Location;

            CircularExpand(ref location, cells, block);
            HorizontalExpand(ref location, cells, block);
            VerticalExpand(ref location, cells, block);

            return location;
        }
        
        private static LocationOnCanvas ExpandWithVerticalPriority(Block block, List<List<WidgetCell>> cells)
        {
            LocationOnCanvas location = block.Location;

            CircularExpand(ref location, cells, block);
            VerticalExpand(ref location, cells, block);
            HorizontalExpand(ref location, cells, block);

            return location;
        }

        private static void CircularExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            // Repeats until a step fails. Each success adds width or height, and both are bounded
            // by the grid or MAX_HEIGHT, so the loop ends.
            while (TryCircularExpand(ref location, cells, block)) {}
        }
        
        private static void HorizontalExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            // Grows left as far as possible before trying the right side.
            while (TryLeftExpand(ref location, cells, block)) {}
            while (TryRightExpand(ref location, cells, block)) {}
        }

        private static void VerticalExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            while (TryUpExpand(ref location, cells, block)) {}
            while (TryDownExpand(ref location, cells, block)) {}
        }

        private static bool TryCircularExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            return TryExpand(
                true,
                true,
                true, 
                true, 
                ref location, 
                cells, 
                block);
        }
        
        private static bool TryLeftExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            return TryExpand(
                false,
                false,
                true,
                false, 
                ref location, 
                cells, 
                block);
        }
        
        private static bool TryRightExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            return TryExpand(
                false,
                false,
                false,
                true, 
                ref location, 
                cells, 
                block);
        }

        private static bool TryUpExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            return TryExpand(
                true,
                false,
                false,
                false,
                ref location,
                cells,
                block);
        }

        private static bool TryDownExpand(ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            return TryExpand(
                false,
                true,
                false,
                false,
                ref location,
                cells,
                block);
        }

        /// <summary>
        /// Widens or heightens the rectangle by one cell on each requested side that is inside the
        /// grid. The step succeeds only if the whole new rectangle fits. A side at the grid edge is
        /// skipped, but an occupied cell on any side rejects the whole step.
        /// </summary>
        private static bool TryExpand(bool up, bool down, bool left, bool right, ref LocationOnCanvas location, List<List<WidgetCell>> cells, Block block)
        {
            var posX = location.PosX;
            var posY = location.PosY;
            var width = location.Width;
            var height = location.Height;

            if (left && posX - 1 >= 0)
            {
                posX--;
                width++;
            }

            if (up && posY - 1 >= 0 && height + 1 <= MAX_HEIGHT)
            {
                posY--;
                height++;
            }

            // A left step lowers posX and raises width together, so posX + width is still the old
            // right edge. cells[0].Count is the row length.
            if (right && posX + width < cells[0].Count)
            {
                width++;
            }

            if (down && posY + height < cells.Count && height + 1 <= MAX_HEIGHT)
            {
                height++;
            }
            
            // Nothing could grow, so the loops stop without querying the cell field.
            if (posX == location.PosX && posY == location.PosY && width == location.Width && height == location.Height)
            {
                return false;
            }

            bool result = CanvasCL.Instance.CurrentCellField.CanFitInRect(posY, posX, new Vector2Int(width, height), block);
            if (result)
            {
                location = new LocationOnCanvas(width, height, posX, posY);
            }
            return result;
        }
    }
}
