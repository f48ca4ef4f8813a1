/*
 * Keeps a grid of cells, stored as rows and then columns, that records which block holds each slot
 * of a scrolling canvas. It converts between cell counts and pixels using a shared cell size and
 * gap. Blocks enter through OnWidgetAdded or OnLoadedWidgetAdded, and move or resize through
 * OnWidgetMoved and OnWidgetResized. Each change frees the block's old cells, updates its
 * location, then marks the new cells and pushes aside any block it overlaps. TryCollapseContent
 * then drops surplus empty rows and shrinks the scroll content to match. StartNewCellField or
 * StartEmptyCellField must set StudyOnField first, because block lists, paging and saving all go
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.UI;
using CL;
using CL.Preferences;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CellField
    {
        /// <summary>
        /// The outer list holds rows from top to bottom and each inner list holds one row's cells
        /// from left to right, so column x of row y is widgetCells[y][x]. Every row is kept the
        /// same length, and Width reads row 0, so Width needs at least one row to exist.
        /// </summary>
        private List<List<WidgetCell>> widgetCells = new List<List<WidgetCell>>();

        private RectTransform rect;
        /// <summary>
        /// The pixel gap between neighbouring cells. One grid step is CELL_SIZE plus PADDING, which
        /// is 35 pixels here, so n cells span 20 + 35 * (n - 1) pixels.
        /// </summary>
        private const int PADDING = 15;
        public const int CELL_SIZE = 20;
        public const float TOLERANCE = 0.001f;
        /// <summary>
        /// These are upper bounds on the counting loops in GetSizeOrShiftInCells. If a count passes
        /// either bound, that method throws ArgumentOutOfRangeException instead of running on.
        /// </summary>
        private const int MAX_CELLS_IN_ROW_TO_CHECK = 1000;
        private const int MAX_ROWS = 10000;
        private const int SCROLLBAR_WIDTH = 20;
        private const int INITIAL_ROW_COUNT = 24;
        private const int INITIAL_ROW_COUNT_FOR_REPORT_MODE = 27;
        
        /// <summary>
        /// This is how many empty rows RemoveExtraLine allows above an occupied row before it
        /// starts removing rows. Init sets it once, from a third of the screen height.
        /// </summary>
        private int allowedEmptyRows;
        /// <summary>
        /// Returns the current page's blocks from StudyOnField. If no study has been started, it
        /// logs an error and returns a new empty list, so callers can iterate without checking for
        /// null.
        /// </summary>
        public List<Block> GetAddedBlocks()
        {
            if (StudyOnField == null)
            {
                Debug.LogError($"Tried to get AddedBlocks, but StudyOnField is null");
                return new List<Block>();
            }
			
            return StudyOnField.VisibleBlocks;
        }

        public int GetPagesCount()
        {
            if (StudyOnField == null)
            {
                Debug.LogError($"Tried to get GetPagesCount, but StudyOnField is null");
                return 0;
            }
			
            return StudyOnField.PagesCount;
        }

        /// <summary>
        /// returns only visible blocks count (current page)
        /// </summary>
        public int WidgetsCount => StudyOnField.VisibleBlocksCount;

        public bool AnyBlockAdded => WidgetsCount > 0;

        private List<ISwitchableWithMeasurement> switchablesWithMeasurement = new List<ISwitchableWithMeasurement>();
        
        /// <summary>
        /// The padding and cell size are static, so every CellField shares them. All pixel
        /// conversions in this class read these values, not the constants.
        /// </summary>
        public static int CurrentPadding => currentPadding;
        private static int CurrentCellSize => currentCellSize;
        private static int currentPadding = PADDING;
        private static int currentCellSize = CELL_SIZE;
        private RectTransform scrollingContent;
        private AutoScroller autoScroller;
        
        public int Width => widgetCells[0].Count;
        public int Height => widgetCells.Count;

        /// <summary>
        /// This is the row count below which TryCollapseContent never trims: 27 in report mode and
        /// 24 otherwise.
        /// </summary>
        private int InitialRowCount
        {
            get
            {
                if (!CanvasCL.Mode.Resolve(ModeCheck.IsReport))
                {
                    return INITIAL_ROW_COUNT;
                }

                return INITIAL_ROW_COUNT_FOR_REPORT_MODE;
            }
        }

        private Transform blocksParent;

        public CellField(RectTransform rect, RectTransform scrollingContent, AutoScroller autoScroller, Transform blocksParent)
        {
            this.scrollingContent = scrollingContent;
            this.autoScroller = autoScroller;
            this.rect = rect;
            this.blocksParent = blocksParent;
        }
        
        /// <summary>
        /// Builds the first rows and derives allowedEmptyRows. The row count comes from
        /// INITIAL_ROW_COUNT in every mode, while the collapse floor in InitialRowCount depends on
        /// the mode.
        /// </summary>
        public void Init()
        {
            AddWidgetCellRow(INITIAL_ROW_COUNT);
            allowedEmptyRows = GetAllowedEmptyRows();
        }

        /// <summary>
        /// Converts a third of the screen height into whole rows, rounding down. For a height of
        /// 1080: 360 - 20 = 340, 340 / 35 = 9.71, floored to 9, plus the first cell gives 10 rows.
        /// </summary>
        private int GetAllowedEmptyRows()
        {
            int height = Screen.currentResolution.height;
            Vector2Int emptyCells = PixelsToCells(0, height / 3f, false);
            return emptyCells.y;
        }

        public override string ToString()
        {
            return $"Size: {widgetCells.Count} rows, {widgetCells[0].Count} in row";
        }

        /// <summary>
        /// Discards the grid and rebuilds it with every cell free, sized to the current rect. It
        /// then sets the content height exactly, so unlike TryEnlargeContent it can shrink the
        /// content.
        /// </summary>
        public void InitCellRows()
        {
            widgetCells.Clear();
            Vector2Int cellsAndRowsCount = GetCellsAndRowsCount();
            for (int row = 0; row < cellsAndRowsCount.y; row++)
            {
                List<WidgetCell> widgetsInRow = new List<WidgetCell>();
                for (int cell = 0; cell < cellsAndRowsCount.x; cell++)
                {
                    widgetsInRow.Add(new WidgetCell(false));
                }

                widgetCells.Add(widgetsInRow);
            }

            SynchronizeContentSizeByWidgetCellsCount();
        }

        /// <summary>
        /// Counts how many 20-pixel cells fit with 15-pixel gaps: one cell, plus one per extra full
        /// step. The width first loses the scrollbar and a small tolerance. For an 800x600 rect:
        /// (800 - 0.001 - 20 - 20) / 35 = 21.7, floored to 21, plus 1 gives 22 columns; (600 -
        /// 0.001 - 20) / 35 = 16.6 gives 17 rows.
        /// </summary>
        private Vector2Int GetCellsAndRowsCount()
        {
            int cellsInRow = Mathf.FloorToInt((rect.rect.width - TOLERANCE - CurrentCellSize - SCROLLBAR_WIDTH) /
                                      (CurrentCellSize + CurrentPadding)) + 1;
            int rowCount = Mathf.FloorToInt((rect.rect.height - TOLERANCE - CurrentCellSize) /
                                     (CurrentCellSize + CurrentPadding)) + 1;
            return new Vector2Int(cellsInRow, rowCount);
        }

        /// <summary>
        /// Only the very first row takes its length from the rect width: for 800 pixels, (800 - 15)
        /// / 35 = 22.4, giving 22 cells. Every later row copies Width, which keeps all rows the
        /// same length.
        /// </summary>
        public void AddWidgetCellRow(int rows = 1)
        {
            int cellsInRow = 0;
            if (widgetCells.Count == 0)
            {
                cellsInRow = Mathf.FloorToInt((rect.rect.width - CurrentPadding) / (CurrentCellSize + CurrentPadding));
            }
            else
            {
                cellsInRow = Width;
            }

            AddWidgetCellRowWithCellsNumber(cellsInRow, rows);
        }

        private void AddWidgetCellRow(int rows, int cellsInRow)
        {
            AddWidgetCellRowWithCellsNumber(cellsInRow, rows);
        }

        /// <summary>
        /// The content grows after each appended row, so the scroll area never lags behind the
        /// grid. The auto-scroller's content height is reset once, after all rows are added.
        /// </summary>
        private void AddWidgetCellRowWithCellsNumber(int cellsInRow, int rows)
        {
            for (int row = 0; row < rows; row++)
            {
                List<WidgetCell> widgetsInRow = new List<WidgetCell>();
                for (int cell = 0; cell < cellsInRow; cell++)
                {
                    widgetsInRow.Add(new WidgetCell(false));
                }

                widgetCells.Add(widgetsInRow);

                TryEnlargeContent();
            }

            autoScroller.ResetContentHeight();
        }

        /// <summary>
        /// The content height is one padding plus one step per row. For 24 rows that is 15 + 35 *
        /// 24 = 855 pixels. The horizontal size delta is set to 0.
        /// </summary>
        private void SynchronizeContentSizeByWidgetCellsCount()
        {
            int expectedContentHeight = CurrentPadding + (CurrentCellSize + CurrentPadding) * widgetCells.Count;
            scrollingContent.sizeDelta = new Vector2(0, expectedContentHeight);
        }

        /// <summary>
        /// Only ever grows the content. It adds the gap between the height the grid needs and the
        /// current height. For example, 25 rows need 890 pixels; if the content is 855, it grows by
        /// 35, and if it is already taller, nothing happens.
        /// </summary>
        private void TryEnlargeContent()
        {
            float predictedHeightIncrease =
                CurrentPadding + (CurrentCellSize + CurrentPadding) * widgetCells.Count - scrollingContent.sizeDelta.y;
            if (predictedHeightIncrease > 0)
            {
                scrollingContent.sizeDelta += new Vector2(0, predictedHeightIncrease);
            }
        }

        public bool CanFitHorizontally(int width)
        {
            return widgetCells[0].Count >= width;
        }

        /// <summary>
        /// Picks the top-left cell for a new block of the given size in cells. On an empty field it
        /// tries (0, 0) and returns false if that does not fit. Otherwise it first tries the row of
        /// the block found in the lowest occupied cell, to the right of that block. Failing that,
        /// it uses column 0 at that block's bottom, adding rows until the block fits. Note that the
        /// out position is (x, y), while CanFitInRect takes y first.
        /// </summary>
        bool TryFindNewPosition(Vector2Int size, out Vector2Int newPosition)
        {
            if(GetAddedBlocks().Count == 0)
            {
                //write at start
                if (CanFitInRect(0, 0, size))
                {
                    newPosition = new Vector2Int(0, 0);
                    return true;
                }
            }
            else
            {
                // Scanning from the last row backwards and right to left, the first occupied cell
                // belongs to a block that reaches the lowest occupied row. Among blocks on that
                // row, it is the rightmost.
                LocationOnCanvas rightBottomWidgetLocation = GetRightBottomBlockLocationOnCanvas();
                
                //write right to widget
                int posY = rightBottomWidgetLocation.PosY;
                // Adds rows so that CanFitInRect's height check can pass for a block placed on
                // this row.
                while(widgetCells.Count < posY + size.y)
                {
                    AddWidgetCellRow();
                }
                
                // The upper bound stops at the last column where the block still fits. For a row
                // of 22 cells and a block 3 wide, x runs up to 19.
                for (int x = rightBottomWidgetLocation.GetRightPoint(); x < widgetCells[posY].Count - size.x + 1; x++)
                {
                    if (CanFitInRect(posY, x, size))
                    {
                        newPosition = new Vector2Int(x, posY);
                        return true;
                    }
                }

                //write down
                posY = rightBottomWidgetLocation.GetBottomPoint();
                // Each added row extends the grid downward. Only column 0 is tried, so the block
                // always starts on the left edge below that block.
                while (!CanFitInRect(posY, 0, size))
                {
                    AddWidgetCellRow();
                }

                newPosition = new Vector2Int(0, posY);
                return true;
            }



            // This point is reached only when no blocks exist and (0, 0) is too small.
            // OnWidgetAdded then adds a row and calls this again.
            newPosition = new Vector2Int(-1, -1);
            return false;
        }

        /// <summary>
        /// Returns the location of the block that owns the last occupied cell, scanning bottom-up
        /// and right to left. If no cell is occupied, it returns the type's default value.
        /// </summary>
        private LocationOnCanvas GetRightBottomBlockLocationOnCanvas()
        {
            for (int rowId = widgetCells.Count - 1; rowId >= 0; rowId--)
            {
                for (int columnId = widgetCells[rowId].Count - 1; columnId >= 0; columnId--)
                {
                    if (widgetCells[rowId][columnId].Occupied)
                    {
                        return widgetCells[rowId][columnId].Widget.Location;
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// Takes the row first, then the column. It starts from the area's cell count and subtracts
        /// one for each free cell, so it returns true only when every cell is free; a 3x2 block
        /// needs all 6 cells free. Areas that run past the right edge or the last row return false.
        /// Coordinates are expected to be non-negative.
        /// </summary>
        public bool CanFitInRect(int y, int x, Vector2Int size)
        {
            //too wide
            if (x + size.x > widgetCells[0].Count)
            {
                return false;
            }

            //too high
            if (y + size.y > widgetCells.Count)
            {
                return false;
            }

            int occupiedCells = size.x * size.y;

            for (int width = 0; width < size.x; width++)
            {
                for (int height = 0; height < size.y; height++)
                {
                    if (widgetCells[y + height][x + width].IsFree)
                    {
                        occupiedCells--;
                    }
                }
            }

            return occupiedCells == 0;
        }
        
        /// <summary>
        /// Works like the overload above, except that cells owned by blockToIgnore also count as
        /// free. This lets a block test a spot that overlaps its own current cells.
        /// </summary>
        public bool CanFitInRect(int y, int x, Vector2Int size, Block blockToIgnore)
        {
            //too wide
            if (x + size.x > widgetCells[0].Count)
            {
                return false;
            }

            //too high
            if (y + size.y > widgetCells.Count)
            {
                return false;
            }

            int occupiedCells = size.x * size.y;

            for (int width = 0; width < size.x; width++)
            {
                for (int height = 0; height < size.y; height++)
                {
                    if (widgetCells[y + height][x + width].IsFree
                        || widgetCells[y + height][x + width].Widget == blockToIgnore)
                    {
                        occupiedCells--;
                    }
                }
            }

            return occupiedCells == 0;
        }

        /// <summary>
        /// Converts a pixel size or offset to cells, rounding any remainder up. In size mode the
        /// first cell is counted up front. For example, 90x55 gives width 70, which is two steps,
        /// so 3 cells, and height 35, which is one step, so 2 cells. A width of 100 leaves 80,
        /// which takes three steps and gives 4 cells. In shift mode, a width of 70 gives 2.
        /// Negative inputs are measured by their absolute value.
        /// </summary>
        private Vector2Int GetSizeOrShiftInCells(float width, float height, bool isSize)
        {
            int cellsPerWidth = 0;
            int cellsPerHeight = 0;
            //appearing predictable width
            if (isSize)
            {
                cellsPerWidth++;
                cellsPerHeight++;
                width -= CurrentCellSize;
                height -= CurrentCellSize;
            }

            width = Mathf.Abs(width);

            while (width > TOLERANCE)
            {
                width -= (CurrentCellSize + CurrentPadding);
                cellsPerWidth++;
                if (cellsPerWidth > MAX_CELLS_IN_ROW_TO_CHECK)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            height = Mathf.Abs(height);

            while (height > TOLERANCE)
            {
                height -= (CurrentCellSize + CurrentPadding);
                cellsPerHeight++;
                if (cellsPerHeight > MAX_ROWS)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            return new Vector2Int(cellsPerWidth, cellsPerHeight);
        }

        /// <summary>
        /// Converts pixels to cells, treating the first 20 pixels as one cell and each further 35
        /// pixels as another. With rounding, 110 pixels gives 1 + round(90 / 35 = 2.57) = 4;
        /// without rounding, it floors to 3. A size of 0 gives 1 + floor(-20 / 35) = 0 cells.
        /// </summary>
        public Vector2Int PixelsToCells(float width, float height, bool isRounding)
        {
            int cellsPerWidth = 1;
            //one cell predicted by default aka size
            width -= CurrentCellSize;
            
            int cellsPerHeight = 1;
            height -= CurrentCellSize;
            
            if (isRounding)
            {
                cellsPerWidth += Mathf.RoundToInt(width / (CurrentCellSize + CurrentPadding));
                cellsPerHeight += Mathf.RoundToInt(height / (CurrentCellSize + CurrentPadding));
            }
            else
            {
                cellsPerWidth += Mathf.FloorToInt(width / (CurrentCellSize + CurrentPadding));
                cellsPerHeight += Mathf.FloorToInt(height / (CurrentCellSize + CurrentPadding));
            }

            return new Vector2Int(cellsPerWidth, cellsPerHeight);
        }

        /// <summary>
        /// Converts cells to pixels in one of three modes. BlockPositionAbsolute adds a leading
        /// padding and one step per cell, so (3, 2) becomes (120, -85). BlockSizeOnly drops the
        /// trailing padding, so (3, 2) becomes (90, -55). BlockShift uses whole steps only, so (2,
        /// -1) becomes (70, 35).
        /// </summary>
        public Vector2 CellsToPixels(Vector2Int cellsToConvert, ToPixelConversionType conversion)
        {
            bool addMultiplePaddings = false;
            bool addCellPadding = false;
            
            switch (conversion)
            {
                case ToPixelConversionType.BlockSizeOnly:
                    addMultiplePaddings = false;
                    addCellPadding = false;
                    break;
                case ToPixelConversionType.BlockPositionAbsolute:
                    addMultiplePaddings = true;
                    addCellPadding = true;
                    break;
                case ToPixelConversionType.BlockShift:
                    addMultiplePaddings = false;
                    addCellPadding = true;
                    break;
            }
            
            //to store negative value and then multiply result by this sign
            int xSign = cellsToConvert.x < 0 ? -1 : 1;
            int ySign = cellsToConvert.y < 0 ? -1 : 1;

            int absCellsX = Mathf.Abs(cellsToConvert.x);
            int absCellsY = Mathf.Abs(cellsToConvert.y);

            float widthInPixels = addMultiplePaddings ? CurrentPadding : 0;
            // The vertical value accumulates negatively: rows run downward, but the pixel y axis
            // points up. For negative cell counts, the sign is applied afterwards to the total
            // built from the absolute counts.
            float heightInPixels = addMultiplePaddings ? -CurrentPadding : 0;

            for (int i = 0; i < absCellsX; i++)
            {
                widthInPixels += CurrentCellSize + CurrentPadding;
            }

            for (int i = 0; i < absCellsY; i++)
            {
                heightInPixels -= CurrentCellSize + CurrentPadding;
            }

            if (!addCellPadding)
            {
                widthInPixels -= CurrentPadding;
                heightInPixels += CurrentPadding;
            }

            return new Vector2(widthInPixels * xSign, heightInPixels * ySign);
        }

        /// <summary>
        /// Clamps each axis separately through the float overload. It returns the snapped pixel
        /// size together with the matching cell counts.
        /// </summary>
        public (Vector2, Vector2Int) GetClampedSize(Vector2 manualChange, bool fullSize)
        {
            (float clampedWidth,int cellsWidth) = GetClampedSize(manualChange.x, fullSize);
            (float clampedHeight,int cellsHeight) = GetClampedSize(manualChange.y, fullSize);
            return (new Vector2(clampedWidth, clampedHeight), new Vector2Int(cellsWidth, cellsHeight));
        }

        /// <summary>
        /// Registers a block whose location came from saved data. It first grows the grid to the
        /// block's bottom. A block that overhangs the right edge by one column and is wider than
        /// one cell is narrowed by a column, and the user sees a message. Any other overhang throws
        /// BlockLoadException. Afterwards the block's pixel size and offset are derived from its
        /// location, and it is handed to StudyOnField; this method does not mark any cells.
        /// </summary>
        public void OnLoadedWidgetAdded(Block block)
        {
            block.Init(this);
            int bottomPoint = block.Location.GetBottomPoint();
            int deltaHeight = bottomPoint - widgetCells.Count;
            if (deltaHeight > 0)
            {
                AddWidgetCellRow(deltaHeight, Width);
            }
            int rightPoint = block.Location.GetRightPoint();
            int deltaWidth = rightPoint - widgetCells[0].Count;
            if (deltaWidth > 0)
            {
                if (deltaWidth == 1 && block.Location.Width > 1)
                {
                    block.SetLocationAndUpdateCanvasContent(
                        new LocationOnCanvas(
                            new Vector2Int(block.Location.Width - 1, block.Location.Height), 
                            block.Location.Position));
                    Debug.LogError($"FIXED BLOCK BY REDUCING IT'S WIDTH BY 1!!!, field width: {widgetCells[0].Count}");
                    
                    //show error message program message:
                    LoadingProgress.instance.RedProgramMessageShow("interface_label_566", null, 3f, true);
                }
                else
                {
                    throw new BlockLoadException("Trying to set block out of screen bounds. BUT FAILED");
                }
            }
            
            block.SetSizeFromLocation();
            block.SetOffsetFromLocation();
            
            StudyOnField.AddBlock(block, block.Location.Position, block.Location.Size);
        }

        /// <summary>
        /// Syncs the block's pixels with its location and marks its cells without any overlap
        /// check. Cells that another block already holds are simply reassigned to this block.
        /// </summary>
        public void ApplyBlockLocation(Block block)
        {
            block.SetSizeFromLocation();
            block.SetOffsetFromLocation();
            MarkCellsAsOccupied(block.Location, block);
        }

        public void SetWidgetsEditMode()
        {
            if (StudyOnField == null)
            {
                return;
            }
            
            foreach (Block block in GetAddedBlocks())
            {
                block.ConfigureInnerObjects();
            }
        }

        /// <summary>
        /// Captures each visible block with its cell location and current anchored position.
        /// RestoreStateButKeepOneWidget can later put the layout back from this snapshot.
        /// </summary>
        public List<(CanvasWidget canvasWidget, LocationOnCanvas location, Vector2 globalPosition)> GetFieldState()
        {
            List<(CanvasWidget, LocationOnCanvas, Vector2)> locations = new List<(CanvasWidget, LocationOnCanvas, Vector2)>();
            foreach (Block block in GetAddedBlocks())
            {
                locations.Add((block, block.Location, block.WidgetRect.anchoredPosition));
            }
            return locations;
        }
        
        /// <summary>
        /// Frees every cell, then puts each recorded block back at its saved location and anchored
        /// position and marks its cells. The block being kept gets keepingLocation instead. Its
        /// cells are marked only when onEndDrag is true, so during a drag it holds no cells.
        /// </summary>
        public void RestoreStateButKeepOneWidget(List<(Block, LocationOnCanvas, Vector2)>  locations, CanvasWidget widgetToKeep, LocationOnCanvas keepingLocation, bool onEndDrag)
        {
            MarkAllCellsAsFree();

            foreach ((Block, LocationOnCanvas, Vector2) location in locations)
            {
                if (location.Item1 == widgetToKeep)
                {
                    location.Item1.SetLocationAndUpdateCanvasContent(keepingLocation);
                    if (onEndDrag)
                    {
                        MarkCellsAsOccupied(keepingLocation, location.Item1);
                    }
                }
                else
                {
                    location.Item1.SetLocationAndUpdateCanvasContent(location.Item2);
                    location.Item1.WidgetRect.anchoredPosition = location.Item3;
                    
                    MarkCellsAsOccupied(location.Item2, location.Item1);
                }
            }
        }

        private void PrintField()
        {
            string fieldMap = "";
            foreach (var widgetsInRow in widgetCells)
            {
                foreach (var cell in widgetsInRow)
                {
                    fieldMap += cell.Occupied ? " x" : " o";
                }

                fieldMap += "\n";
            }
            Debug.LogWarning(fieldMap);
        }
        /// <summary>
        /// Counts the rows that hold at least one occupied cell and logs the count under the given
        /// title.
        /// </summary>
        public void PrintFilledRowCount(string title)
        {
            int count = widgetCells.Where(r => r.Any(c => c.Occupied)).Count();
            Debug.LogWarning($"{title}: filled rows {count}");
        }
        
        /// <summary>
        /// First grows the grid so the block's bottom row exists. When overlap checking is on, each
        /// block under the mover is resolved in turn. Any cells the mover still needs are marked
        /// only if the params allow marking. Returns false at the first overlap that cannot be
        /// resolved; otherwise returns true.
        /// </summary>
        private bool TryMarkCellsAsOccupied(Block markingBlock, WidgetMovementParams widgetMovementParams)
        {
            BecomeHigherIfNeeded(markingBlock.Location.GetBottomPoint());
            
            if (widgetMovementParams.CheckOverlapping)
            {
                List<BlockOverlapping> blockOverlappings = CheckOverlapping(markingBlock);

                if (blockOverlappings.Count > 0)
                {
                    foreach (BlockOverlapping blockOverlap in blockOverlappings)
                    {
                        bool successfullyResolved;
                        // When the mover has priority, or has already handed its start spot to
                        // another block, the overlapped block gives way. Its cells are freed, the
                        // mover claims its cells, and the overlapped block is pushed away, either
                        // only downward or in any direction.
                        if (widgetMovementParams.InitiatorHasPriority || markingBlock.LocationBeforeModification.InitialPositionOccupied)
                        {
                            MarkCellsAsFree(blockOverlap.Block.Location);
                            if (widgetMovementParams.MarkCells)
                            {
                                MarkCellsAsOccupied(markingBlock.Location, markingBlock);
                            }

                            if (widgetMovementParams.CanPushOnlyDown)
                            {
                                successfullyResolved = blockOverlap.MoveBlockDownOnOverlapping(markingBlock.Location);
                            }
                            else
                            {
                                successfullyResolved = blockOverlap.MoveBlockOnOverlapping(markingBlock.Location);
                            }
                        }
                        else
                        {
                            // Otherwise the two blocks swap places: both are freed, and the
                            // overlapped block is sent to the mover's location from before the
                            // edit. On success, the flag makes every later overlap on this block
                            // take the push branch above.
                            MarkCellsAsFree(markingBlock.Location);
                            MarkCellsAsFree(blockOverlap.Block.Location);
                            
                            successfullyResolved =
                                blockOverlap.MoveBlockOnOverlappingToInitiatorStartPos(markingBlock.Location, markingBlock.LocationBeforeModification.Location.Position);
                            if (successfullyResolved)
                            {
                                markingBlock.LocationBeforeModification.InitialPositionOccupied = true;
                            }
                            
                            if (widgetMovementParams.MarkCells)
                            {
                                MarkCellsAsOccupied(markingBlock.Location, markingBlock);
                            }
                        }

                        // Stopping here leaves any remaining overlaps unprocessed. Cells already
                        // freed or marked for earlier overlaps stay as they are.
                        if (!successfullyResolved)
                        {
                            return false;
                        }
                    }
                    return true;
                }
            }

            if (widgetMovementParams.MarkCells)
            {
                MarkCellsAsOccupied(markingBlock.Location, markingBlock);
            }

            return true;
        }

        /// <summary>
        /// Assigns the block to every cell of the location, with no bounds check. The location must
        /// lie inside the grid, which is why TryMarkCellsAsOccupied grows the rows first.
        /// </summary>
        private void MarkCellsAsOccupied(LocationOnCanvas widgetLocation, Block block)
        {
            for (int heightShift = 0; heightShift < widgetLocation.Height; heightShift++)
            {
                for (int widthShift = 0; widthShift < widgetLocation.Width; widthShift++)
                {
                    widgetCells[widgetLocation.PosY + heightShift][widgetLocation.PosX + widthShift].SetWidget(block);
                }
            }
        }

        /// <summary>
        /// Clears the occupied flag only. The loop width is capped at the grid's right edge, so a
        /// block that overhangs the edge does not index past the row.
        /// </summary>
        private void MarkCellsAsFree(LocationOnCanvas widgetLocation)
        {
            int rightPoint = Width;
            for (int height = 0; height < widgetLocation.Height; height++)
            {
                for (int width = 0; width < Mathf.Min(widgetLocation.Width, rightPoint - widgetLocation.PosX); width++)
                {
                    widgetCells[widgetLocation.PosY + height][widgetLocation.PosX + width].Occupied = false;
                }
            }
        }

        private void MarkAllCellsAsFree()
        {
            for (int height = 0; height < Height; height++)
            {
                for (int width = 0; width < Width; width++)
                {
                    widgetCells[height][width].Occupied = false;
                }
            }
        }

        //returns array of blocks, which can't be placed, because movedWidget occupied space
        private List<BlockOverlapping> CheckOverlapping(CanvasWidget movedWidget)
        {
            // Each overlapped block gets one entry. Further cells of the same block only widen the
            // corners recorded for it.
            List<BlockOverlapping> blockOverlappings = new List<BlockOverlapping>();
            
            for (int y = movedWidget.Location.PosY; y < movedWidget.Location.PosY + movedWidget.Location.Height; y++)
            {
                for (int x = movedWidget.Location.PosX; x < movedWidget.Location.PosX + movedWidget.Location.Width; x++)
                {
                    // Cells of the moved block that fall outside the grid are skipped, not counted
                    // as overlaps.
                    if (x >= Width || y >= Height)
                    {
                        //widget overlapped on x - not ideal scenario.
                        continue;
                    }
                    var cell = widgetCells[y][x];
                    if (cell.Occupied && cell.Widget != movedWidget)
                    {
                        var overlapping = blockOverlappings.FirstOrDefault(ovp => ovp.Block == cell.Widget);
                        if (overlapping == null)
                        {
                            blockOverlappings.Add(new BlockOverlapping(cell.Widget, x, y));
                        }
                        else
                        {
                            overlapping.TryUpdateCorners(x, y);
                        }
                    }
                }
            }

            return blockOverlappings;
        }
        
        /// <summary>
        /// Frees the block's cells and drops it from the visible list. The field then collapses,
        /// which can remove the rows the block left empty.
        /// </summary>
        public void OnWidgetDestroyedManually(Block block)
        {
            MarkCellsAsFree(block.Location);
            StudyOnField.RemoveVisibleBlockFromList(block);
            
            TryCollapseContent();
        }

        /// <summary>
        /// The shift's y is negated because steps count upward while row indices grow downward. For
        /// example, a shift of (0, 1) moves the top edge up one row. The resized block then claims
        /// its cells with resize rules, pushing overlapped blocks aside.
        /// </summary>
        public void OnWidgetResized(Block block, Vector2Int shift, Vector2Int sizeChange)
        {
            MarkCellsAsFree(block.Location);
            Vector2Int newPos = block.Location.Position + new Vector2Int(shift.x, -shift.y);
            Vector2Int newSize = block.Location.Size + sizeChange;
            block.SetLocationAndUpdateCanvasContent(new LocationOnCanvas(newSize, newPos));
            
            var widgetMovementParams = WidgetMovementParams.CreateForResize();

            TryMarkCellsAsOccupied(block, widgetMovementParams);
            TryCollapseContent();
        }

        /// <summary>
        /// Applies a move in steps; the y axis is inverted as in OnWidgetResized. Returns false if
        /// an overlap could not be resolved, and in that case the field is not collapsed.
        /// </summary>
        public bool OnWidgetMoved(Block block, Vector2Int shiftInSteps, WidgetMovementParams widgetMovementParams)
        {
            if (widgetMovementParams.UnmarkCells)
            {
                MarkCellsAsFree(block.Location);
            }

            Vector2Int newPos = block.Location.Position + new Vector2Int(shiftInSteps.x, -shiftInSteps.y);

            block.SetLocationAndUpdateCanvasContent(new LocationOnCanvas(block.Location.Size, newPos));
            
            bool result = TryMarkCellsAsOccupied(block, widgetMovementParams);

            if (!result)
            {
                return false;
            }

            // Collapsing is skipped while the auto-scroller is enabled, so the rows stay in place
            // during that time.
            if (!autoScroller.enabled)
            {
                TryCollapseContent();
            }

            return true;
        }
        
        /// <summary>
        /// Marks a freshly placed block's cells using the safe-position movement rules. The result
        /// of the attempt is ignored.
        /// </summary>
        public void AfterWidgetAdded(Block block)
        {
            var widgetMovementParams = WidgetMovementParams.CreateWithSafePosition();
            TryMarkCellsAsOccupied(block, widgetMovementParams);
        }

        public bool OnWidgetMovedByUserAction(Vector2Int shiftInSteps, Block movedBlock)
        {
            var widgetMovementParams = WidgetMovementParams.CreateForMove();
            return OnWidgetMoved(movedBlock, shiftInSteps, widgetMovementParams);
        }

        /// <summary>
        /// Appends rows until the grid reaches the given bottom point, at the current width. For
        /// example, a bottom point of 30 on a 24-row grid adds 6 rows.
        /// </summary>
        public void BecomeHigherIfNeeded(int bottomPoint)
        {
            int deltaHeight = bottomPoint - (Height);
            if (deltaHeight > 0)
            {
                AddWidgetCellRowWithCellsNumber(Width, deltaHeight);
            }
        }

        /// <summary>
        /// Returns the pixel size of a block spanning the given cells, without a trailing gap. For
        /// 3x2 cells that is 35 * 3 - 15 = 90 by 35 * 2 - 15 = 55.
        /// </summary>
        public Vector2 GetMinimalSize(int minCellsX, int minCellsY)
        {
            return new Vector2((CurrentCellSize + CurrentPadding) * minCellsX - CurrentPadding, (CurrentCellSize + CurrentPadding) * minCellsY - CurrentPadding);
        }

        public static void SetSizeMultiplier(float value)
        {
            Debug.Log($"size multiplier should be applied here, but the code is commented. value: {value}");
        }

        public List<List<WidgetCell>> GetWidgetCells()
        {
            return widgetCells;
        }

        /// <summary>
        /// Snaps a dragged length to whole steps. As a shift, 80 pixels gives round(80 / 35 = 2.29)
        /// = 2, which is 70 pixels. As a full size, the first cell is taken off first: 100 gives
        /// round(80 / 35) = 2, which is 90 pixels or 3 cells.
        /// </summary>
        public (float, int) GetClampedSize(float manualChange, bool fullSize)
        {
            float cellsCountFloat = 0f;
            int oneStep = (CurrentCellSize + CurrentPadding);
            if (!fullSize)
            {
                cellsCountFloat = manualChange / (oneStep);
                int cellCountInt = Mathf.RoundToInt(cellsCountFloat); 
                return (cellCountInt * oneStep, cellCountInt);
            }
            else
            {
                float requiredChange = manualChange - CurrentCellSize;
                cellsCountFloat += (requiredChange) / (oneStep);
                int cellCountInt = Mathf.RoundToInt(cellsCountFloat);
                return (cellCountInt * oneStep + CurrentCellSize, cellCountInt + 1);
            }
        }
        
        /// <summary>
        /// Does nothing in play mode. In other modes it first shrinks oversized gaps between
        /// blocks, then trims empty rows from the bottom while the count is above InitialRowCount.
        /// A row goes only when both it and the row above are empty, so one empty row stays below
        /// the lowest occupied row. For example, with 30 rows and a block ending on row 25, rows
        /// 29, 28 and 27 are removed, and the content loses 35 pixels per row.
        /// </summary>
        public void TryCollapseContent()
        {
            if (CanvasCL.Mode.Resolve(ModeCheck.IsPlay))
            {
                return;
            }

            int removedCount;
            do
            {
                removedCount = RemoveExtraLine();
            } while (removedCount > 1);

            while (widgetCells.Count > InitialRowCount)
            {
                if(!widgetCells[widgetCells.Count - 1].All(cell => cell.IsFree))
                {
                    break;
                }

                if(!widgetCells[widgetCells.Count - 2].All(cell => cell.IsFree))
                {
                    break;
                }
                
                widgetCells.RemoveAt(widgetCells.Count - 1);
                scrollingContent.sizeDelta -= new Vector2(0, CurrentCellSize + CurrentPadding);
            }
        }

        /// <summary>
        /// Walks up from the last row looking for an occupied row with more than allowedEmptyRows
        /// empty rows directly above it. For example, with allowedEmptyRows 10, a block on row 20
        /// and rows 9 to 19 empty, row 19 is removed and every block from row 20 down moves up one
        /// step. Only one row is removed per call. Returns that row's index, or 1 if nothing
        /// changed.
        /// </summary>
        private int RemoveExtraLine()
        {
            for (int rowId = widgetCells.Count - 1; rowId >= allowedEmptyRows + 1; rowId--)
            {
                if(widgetCells[rowId].Any(cell => cell.Occupied))
                {
                    if (AreUpperRowsEmpty(rowId, allowedEmptyRows + 1))
                    {
                        // Appending a fresh row at the bottom keeps the row count the same, so
                        // each block's cells stay within range after the shift.
                        widgetCells.RemoveAt(rowId - 1);
                        AddWidgetCellRow(1, Width);

                        foreach (Block block in GetAddedBlocks())
                        {
                            // Blocks at or below the removed gap move up one row, both as a pixel
                            // offset and in their cell location. This keeps the block locations in
                            // step with the shifted grid rows.
                            if (block.Location.PosY >= rowId)
                            {
                                block.AddOffsetInSteps(0, -1);
                                var location = block.Location;
                                location.SetPosY(location.PosY - 1);
                                block.SetLocationAndUpdateCanvasContent(location);
                            }
                        }

                        return rowId;
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Checks the countToCheck rows directly above nonEmptyRow. The caller's loop bound keeps
        /// nonEmptyRow at or above countToCheck, so no index goes below 0.
        /// </summary>
        private bool AreUpperRowsEmpty(int nonEmptyRow, int countToCheck)
        {
            for (int rowDelta = 1; rowDelta <= countToCheck; rowDelta++)
            {
                if(!widgetCells[nonEmptyRow - rowDelta].All(cell => cell.IsFree))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing before a study is started. Otherwise it clears the study's blocks and
        /// resets the size multiplier when the cell size differs from the default. It then rebuilds
        /// a blank grid to fit the rect and trims it back to the initial row count.
        /// </summary>
        public void ClearCellField()
        {
            if (StudyOnField == null)
            {
                return;
            }
            
            StudyOnField.ClearCellField();
  
            if (Mathf.Abs(currentCellSize - CELL_SIZE) > TOLERANCE)
            {
                SetSizeMultiplier(1);
            }
            InitCellRows();
            TryCollapseContent();
        }

        /// <summary>
        /// Sets the column count to whichever is larger: the columns the rect holds, or the
        /// rightmost block edge. When blocks need more columns, fixedHorizontalSize is their
        /// absolute pixel width; for example, 25 columns gives 15 + 35 * 25 = 890. Otherwise it is
        /// -1. Returns true only if the column count changed.
        /// </summary>
        public bool TryResizeGridAndGetWidth(out float fixedHorizontalSize)
        {
            int cellsNeededPerWidth = 0;
            foreach (Block block in GetAddedBlocks())
            {
                if (block.Location.GetRightPoint() > cellsNeededPerWidth)
                {
                    cellsNeededPerWidth = block.Location.GetRightPoint();
                }
            }
            int cellsPerWidth = Mathf.FloorToInt((rect.rect.width - CurrentPadding) / (CurrentCellSize + CurrentPadding));

            int cellsInRow = 0;
            fixedHorizontalSize = -1;
            if (cellsPerWidth < cellsNeededPerWidth)
            {
                cellsInRow = cellsNeededPerWidth;
                fixedHorizontalSize =
                    CellsToPixels(new Vector2Int(cellsNeededPerWidth, 0), ToPixelConversionType.BlockPositionAbsolute).x;
            }
            else
            {
                cellsInRow = cellsPerWidth;
            }

            int cellsDelta = cellsInRow - widgetCells[0].Count;

            bool gridResized = false;
            if (cellsDelta != 0)
            {
                ResizeGrid(cellsInRow, cellsDelta);
                gridResized = true;
            }

            return gridResized;
        }

        /// <summary>
        /// Adds free cells to the end of every row, or removes cells from the end of every row.
        /// Removing at index cellsInRow repeatedly takes whatever cell has moved into that index,
        /// so exactly -cellsDelta trailing cells go.
        /// </summary>
        private void ResizeGrid(int cellsInRow, int cellsDelta)
        {
            if (cellsDelta > 0)
            {
                foreach (List<WidgetCell> widget in widgetCells)
                {
                    for (int i = 0; i < cellsDelta; i++)
                    {
                        widget.Add(new WidgetCell(false));
                    }
                }
            }
            else
            {
                foreach (List<WidgetCell> widget in widgetCells)
                {
                    for (int i = 0; i < -cellsDelta; i++)
                    {
                        widget.RemoveAt(cellsInRow);
                    }
                }
            }
        }

        /// <summary>
        /// A custom block takes its cell size from its location. A prefab block takes its cell size
        /// from its pixel size, and that size must equal 20 plus a whole number of steps. For
        /// example, 90 gives (90 - 20) % 35 = 0, which passes; 100 logs an error but is still
        /// rounded up to 4 cells.
        /// </summary>
        public void OnWidgetAdded(Block block, bool isCustom)
        {
            block.Init(this);
            Vector2Int cellsToOccupy;
            if (isCustom)
            {
                cellsToOccupy = block.Location.Size;
                block.SetSizeFromLocation();
            }
            else
            {
                if ((block.Width - CurrentCellSize) % (CurrentCellSize + CurrentPadding) > TOLERANCE ||
                    (block.Height - CurrentCellSize) % (CurrentCellSize + CurrentPadding) > TOLERANCE)
                {
                    Debug.LogError("Prefab configured wrong!");
                }

                cellsToOccupy = GetSizeOrShiftInCells(block.Width, block.Height, true);
            }
            Vector2Int startingPosition;
            // Adds rows until a position is found. This covers an empty field whose first rows are
            // too short for the block.
            while (!TryFindNewPosition(cellsToOccupy, out startingPosition))
            {
                AddWidgetCellRow();
            }

            StudyOnField.AddBlock(block, startingPosition, cellsToOccupy);
            // The block is moved by the absolute pixel offset of its top-left cell. For example,
            // cell (4, 2) becomes (15 + 140, -15 - 70) = (155, -85).
            Vector2 widgetPosition = CellsToPixels(startingPosition, ToPixelConversionType.BlockPositionAbsolute);
            block.AddOffset(widgetPosition);
        }           
        
        /// <summary>
        /// Returns the block in the last occupied cell, scanning bottom-up and right to left, or
        /// (false, null) when every cell is free.
        /// </summary>
        private (bool, Block) GetRightBottomBlockOnCanvas()
        {
            for (int rowId = widgetCells.Count - 1; rowId >= 0; rowId--)
            {
                for (int columnId = widgetCells[rowId].Count - 1; columnId >= 0; columnId--)
                {
                    if (widgetCells[rowId][columnId].Occupied)
                    {
                        return (true, widgetCells[rowId][columnId].Widget);
                    }
                }
            }

            return (false, null);
        }

        /// <summary>
        /// First normalises the end-of-page blocks. It then awaits each block's data in turn,
        /// checks the data against a blank grid of the same size, and fills a Study with the data,
        /// the screen width, the cell metrics, the locked preferences and the chosen tags. It
        /// throws BlockLoadException if a block is too far out of bounds, has zero width, or shares
        /// a cell with another block.
        /// </summary>
        public async Task<Study> GetStudyToSave()
        {
            AdjustLastPageEnding();

            Study study = new Study();
            
            List<List<WidgetCell>> fieldForChecking = new List<List<WidgetCell>>();
            for (int row = 0; row < Height; row++)
            {
                List<WidgetCell> widgetsInRow = new List<WidgetCell>();
                for (int cell = 0; cell < Width; cell++)
                {
                    widgetsInRow.Add(new WidgetCell(false));
                }

                fieldForChecking.Add(widgetsInRow);
            }

            foreach (Block widget in GetAddedBlocks())
            {
                BlockData blockData = await widget.GetBlockDataAsync();
                blockData.SetName(widget.TemplateLabel);
                

                // This is how many columns the block's right edge extends past the field. At a
                // field width of 55, a block ending exactly on the edge is narrowed by one and
                // kept. At other widths, an overhang of one column is narrowed and kept. A block
                // one cell wide is not narrowed.
                int outOfBounds = blockData.Location.GetRightPoint() - Width;
                if ((outOfBounds == 0 && Width == 55) || outOfBounds == 1)
                {
                    if (blockData.Location.Width > 1)
                    {
                        blockData.SetLocation(
                            new LocationOnCanvas(
                                new Vector2Int(blockData.Location.Width - 1, blockData.Location.Height), 
                                blockData.Location.Position));
                        Debug.LogError($"FIXED BLOCK {widget.GetBlockType()} BY REDUCING IT'S WIDTH BY 1!!!, field width: {widgetCells[0].Count}");

                        //show error message program message:
                        LoadingProgress.instance.RedProgramMessageShow("interface_label_566", null, 3f, true);
                    }
                }

                // The overhang computed before narrowing decides this check. At a width of 55 an
                // overhang of one throws even after narrowing, and any larger overhang always
                // throws.
                if (outOfBounds > 1 || (outOfBounds == 1 && Width == 55))
                {
                    throw new BlockLoadException("Failed to collect cellfield data: block is out of screen");
                }

                if (blockData.Location.Width == 0)
                {
                    throw new BlockLoadException("Failed to collect cellfield data: block has 0-width");
                }
                
                // Marks each block's cells on the scratch grid, so two blocks claiming the same
                // cell throw instead of being saved. The live grid is not touched.
                for (int i = 0; i < blockData.Location.Height; i++)
                {
                    for (int j = 0; j < blockData.Location.Width; j++)
                    {
                        if (fieldForChecking[blockData.Location.PosY + i][blockData.Location.PosX + j].Occupied)
                        {
                            throw new BlockLoadException("Failed to collect cellfield data: detected overlapping");
                        }

                        fieldForChecking[blockData.Location.PosY + i][blockData.Location.PosX + j].SetWidget(widget);
                    }
                }
                
                study.BlocksData.Add(blockData);
            }
            
            study.SetOriginalResolutionWidth(CanvasScalerManager.GetCurrentResolution().x);
            
            study.SetOriginalCellSize(CurrentCellSize);
            study.SetOriginalGapSize(CurrentPadding);

            TrySetStudyPreferences(study);
            
            study.SetTags(StudyChosenTagList.Instance.ChosenTags);
            
            return study;
        }

        /// <summary>
        /// Each of the three preference groups is written only when that group reports a locked
        /// preference, and each is checked independently of the others.
        /// </summary>
        private void TrySetStudyPreferences(Study study)
        {
            (bool isAnyDigitizationPreferenceLocked, string digitizationLockedPreferencesToSave) = 
                LockedDigitizationPreferencesOnPages.Instance.TryPrepareDigitizationDataForSaving();

            if (isAnyDigitizationPreferenceLocked)
            {
                study.SetSensorDigitizationPreferences(digitizationLockedPreferencesToSave);
            }
            
            (bool isAnyOscillographPreferenceLocked, string oscillographLockedPreferencesToSave) = 
                LockedOscillographPreferencesOnPages.Instance.TryPrepareOscillographDataForSaving();

            if (isAnyOscillographPreferenceLocked)
            {
                study.SetSensorOscillographPreferences(oscillographLockedPreferencesToSave);
            }

            
            (bool isAnySoundPreferenceLocked, string soundDigitizationLockedPreferencesToSave) = 
                LockedSoundPreferencesOnPages.Instance.TryPrepareSoundPreferenceDataForSaving();

            if (isAnySoundPreferenceLocked)
            {
                study.SetSensorSoundPreferences(soundDigitizationLockedPreferencesToSave);
            }
        }

        /// <summary>
        /// Strips trailing end-page blocks. If any end-page block is still left among the added
        /// blocks, one new end-page block is placed after the last row. If none is left, none is
        /// added.
        /// </summary>
        private void AdjustLastPageEnding()
        {
            DeleteAllBottomEndPageBlocks();
            
            bool endingPageBlockExists = GetAddedBlocks().Where(block => block.GetBlockType() == "endpage").Any();
            
            if (!endingPageBlockExists)
            {
                return;
            }
            
            AddFinalPageEnding();
        }
        /// <summary>
        /// Removes blocks while the block in the bottom-right occupied cell is an end-page block.
        /// Because the scan reads cell occupancy, each pass finds a different block only once the
        /// removed block's cells are free. Unity's Destroy itself takes effect at the end of the
        /// frame.
        /// </summary>
        private void DeleteAllBottomEndPageBlocks()
        {
            (bool anyBlock, Block block) = GetRightBottomBlockOnCanvas();
            while (anyBlock && block.GetBlockType() == "endpage")
            {
                block.ManualOnDestroy(triggerEvent: true);
                UnityEngine.Object.Destroy(block.gameObject);
                (anyBlock, block) = GetRightBottomBlockOnCanvas();
            }
        }
        
        /// <summary>
        /// Creates an end-page block that starts at the lowest block bottom and spans the full
        /// field width. It keeps the column it was created with. It then goes through the same
        /// bounds checks and registration as a loaded block.
        /// </summary>
        private void AddFinalPageEnding()
        {
            int bottomPoint = GetBottomPoint();
                
            //add block:
            Block block = StudyRebuilder.Instance.CreateBlock("endpage", blocksParent).GetBlock();
            LocationOnCanvas location = block.Location;
            location.SetPosY(bottomPoint);
            location.SetWidth(Width);
            block.SetLocationAndUpdateCanvasContent(location);

            block.transform.SetParent(blocksParent);
            OnLoadedWidgetAdded(block);
            block.MinimalInitOnCreation();
        }

        /// <summary>
        /// Returns the largest bottom edge among the added blocks, or 0 when there are none.
        /// </summary>
        private int GetBottomPoint()
        {
            int highestBottomPoint = 0;
            foreach (Block block in GetAddedBlocks())
            {
                int bottomPoint = block.Location.GetBottomPoint();
                if (bottomPoint > highestBottomPoint)
                {
                    highestBottomPoint = bottomPoint;
                }
            }

            return highestBottomPoint;
        }

       /// <summary>
       /// Null until StartNewCellField or StartEmptyCellField runs. The pass-through members below
       /// call it without a null check.
       /// </summary>
       public StudyOnCellField StudyOnField { get; private set; }
        
        public async Task<StudyProgress> GetBlocksProgress()
        {
            return await StudyOnField.GetBlocksProgress();
        }
        
        public bool ShouldShowPrevPageButton()
        {
            return StudyOnField.ShouldShowPrevPageButton();
        }
        
        public bool ShouldShowNextPageButton()
        {
            return StudyOnField.ShouldShowNextPageButton();
        }

        public async Task LoadProgress(StudyProgress progress)
        {
            await StudyOnField.LoadProgress(progress);
        }
  
        public bool TrySetPage(int pageNumber)
        {
            return StudyOnField.TrySetPage(pageNumber);
        }

        public bool TryDecreasePage()
        {
           return StudyOnField.TryDecreasePage();
        }

        public bool TryIncreasePage()
        {
            return StudyOnField.TryIncreasePage();
        }

        public void UpdateStudyOnField(Study study)
        {
            StudyOnField.UpdateStudy(study);
        }
        
        public StudyOnCellField StartNewCellField(Study study, bool enablePagination)
        {
            Debug.Log($"Creating new study on cell field");
            StudyOnField = new StudyOnCellField(study, enablePagination);
            return StudyOnField;
        }

        public StudyOnCellField StartEmptyCellField()
        {
            StudyOnField = new StudyOnCellField();
            return StudyOnField;
        }

        public async Task<ReportGatheredData> GetDataForReport()
        {
            return await StudyOnField.GetDataForReport();
        }

        /// <summary>
        /// The filter is lazy, so IsOnCurrentPage is evaluated each time the result is enumerated,
        /// against the page current at that moment.
        /// </summary>
        public IEnumerable<ISwitchableWithMeasurement> GetSwitchablesOnPage()
        {
           return switchablesWithMeasurement.Where(switchable => switchable.IsOnCurrentPage());
        }
        /// <summary>
        /// Adds each switchable only once. A duplicate is logged as an error and not added again.
        /// </summary>
        public void AddSwitchable(ISwitchableWithMeasurement switchable)
        {
            if (!switchablesWithMeasurement.Contains(switchable))
            {
                switchablesWithMeasurement.Add(switchable);
            }
            else
            {
                Debug.LogError("SwitchableWithMeasurement already contains switchable");
            }
        }

        public void RemoveSwitchable(ISwitchableWithMeasurement switchable)
        {
            if (switchablesWithMeasurement.Contains(switchable))
            {
                switchablesWithMeasurement.Remove(switchable);
            }
            else
            {
                Debug.LogError("SwitchableWithMeasurement does not contain switchable");
            }        
        }
        
        /// <summary>
        /// Snapshots the layout for RestoreLocationsState. Locations are keyed by block ID, and
        /// Dictionary.Add throws if two blocks share an ID. The cell grid is copied cell by cell.
        /// </summary>
        public State GetBlockPositions()
        {
            List<Block> blocks = GetAddedBlocks();
            var locations = new Dictionary<int, LocationOnCanvas>();
            foreach (Block block in blocks)
            {
                locations.Add(block.GetID(), block.Location);
            }

            List<List<WidgetCell>> cells = DuplicateWidgetCells(widgetCells);
            return new State(locations, cells);
        }

        /// <summary>
        /// Replaces the grid with a copy of the snapshot, so the same State can be restored more
        /// than once. Each recorded block is then moved back, with its offset reapplied and, if
        /// requested, its pixel size rebuilt from its cell size. It throws KeyNotFoundException if
        /// a recorded block is no longer in the study.
        /// </summary>
        public void RestoreLocationsState(State state, bool restoreSizes)
        {
            widgetCells = DuplicateWidgetCells(state.WidgetCells);
            foreach (var locationPair in state.BlockLocations)
            {
                var block = GetBlockByID(locationPair.Key);
                block.SetLocationAndUpdateCanvasContent(locationPair.Value);
                block.SetOffsetFromLocation();
                if (restoreSizes)
                {
                    Vector2 blockSize = CellsToPixels(locationPair.Value.Size, ToPixelConversionType.BlockSizeOnly);
                    block.SetSizeFromConvertedValue(blockSize);
                }
            }
        }

        private Block GetBlockByID(int blockID)
        {
            if (!StudyOnField.TryGetBlockByID(blockID, out Block block))
            {
                throw new KeyNotFoundException($"Block with ID {blockID} not found");
            }

            return block;
        }

        /// <summary>
        /// Copies the grid row by row, copying each cell with WidgetCell.GetCopyOf. The resulting
        /// grid has the same row count and row lengths as the source.
        /// </summary>
        private List<List<WidgetCell>> DuplicateWidgetCells(List<List<WidgetCell>> widgetCellsToCopy)
        {
            List<List<WidgetCell>> res = new();

            for (int i = 0; i < widgetCellsToCopy.Count; i++)
            {
                res.Add(new List<WidgetCell>());
                for (int j = 0; j < widgetCellsToCopy[i].Count; j++)
                {
                    WidgetCell copy = WidgetCell.GetCopyOf(widgetCellsToCopy[i][j]);
                    res[i].Add(copy);
                }
            }

            return res;
        }
        
        /// <summary>
        /// Holds one layout snapshot: cell locations by block ID, plus a separate copy of the cell
        /// grid.
        /// </summary>
        public class State
        {
            public Dictionary<int, LocationOnCanvas> BlockLocations;
            public List<List<WidgetCell>> WidgetCells;

            /// <summary>
            /// Caution: blockLocations does not deepcopy LocationsOnCanvas. GetState() does not break any records, but be sure to manually clean it if need.
            /// widgetCells deepcopies its content. Memory should be cleared automatically
            /// </summary>
            public State(Dictionary<int, LocationOnCanvas> blockLocations, List<List<WidgetCell>> widgetCells)
            {
                BlockLocations = blockLocations;
                WidgetCells = widgetCells;
            }
        }

        /// <summary>
        /// BlockSizeOnly gives a block's pixel size with no trailing gap; BlockPositionAbsolute
        /// gives an offset from the field origin, including the leading padding; BlockShift gives a
        /// move of whole steps.
        /// </summary>
        public enum ToPixelConversionType
        {
            BlockSizeOnly,
            BlockPositionAbsolute,
            BlockShift
        }
    }
}
