/*
 * Unit tests of the rules behind the lab's jobs. They cover the moving average and integral
 * transformations over ListSpan data, the search for extremums in a graph, merged-cell bookkeeping
 * when a table column is deleted, the formula check, and scrolling of the sensor table's time
 * window. The constructor and Dispose both reset the engine loop, so each test in the collection
 * starts and ends clean. The nested CellGrid and RowsOfTable types are minimal tables that give
 * the merged-cell manager and the time window just the data they read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.CL
{
    /// <summary>
    /// The rules the lab's jobs rest on: graph analysis, merged cells, formulas and the sensor
    /// table's time window.
    /// </summary>
    [Collection("CL")]
    public class ClRuleTests : IDisposable
    {
        /// <summary>
        /// The engine loop is reset here and again in Dispose, so loop state left by another test
        /// cannot reach this one or the next.
        /// </summary>
        public ClRuleTests()
        {
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        /// <summary>
        /// Wraps a fresh list as a span covering the whole list, from offset 0 with length Count.
        /// </summary>
        private static ListSpan<T> Span<T>(params T[] items)
        {
            var list = items.ToList();
            return new ListSpan<T>(list, 0, list.Count);
        }

        [Fact]
        public void TheMovingAverageAveragesEachPointWithItsWindowAndSkipsGaps()
        {
            // The window size is 2, so each output point averages itself and the two points before
            // it.
            var sma = new TransformationToSMA(2);
            var times = Span(0L, 10L, 20L, 30L, 40L);
            var values = Span<float?>(3f, 6f, 9f, null, 12f);

            // The output starts windowSize points in, so each point has its full window behind it.
            var (smaTimes, smaValues) = sma.Transform(times, values, sma.OffsetFromStart, false);

            // Output begins at index 2, giving times 20, 30 and 40. At 20 the average is (3+6+9)/3
            // = 6. At 30 the null is skipped, giving (6+9)/2 = 7.5. At 40 it is (9+12)/2 = 10.5.
            Assert.Equal(new[] { 20L, 30L, 40L }, smaTimes);
            Assert.Equal(new float?[] { 6f, 7.5f, 10.5f }, smaValues);
        }

        [Fact]
        public void TheIntegralSumsTrapezoidsAndGrowsWithNewPoints()
        {
            // 500 ms a point: each trapezoid is (a + b) / 2 * 0.5 s.
            var integral = new TransformationToIntegral(500);
            // As Init leaves it for a curve shorter than 501 points: no history to load.
            ClJobTests.SetField(integral, "awaitingHistoricalValues", false);
            // With 500 ms steps each trapezoid is (a+b)/2 × 0.5. The sums run 0, then (2+4)/2 ×
            // 0.5 = 1.5, then 1.5 + (4+4)/2 × 0.5 = 3.5.
            var first = integral.Transform(Span(0L, 500L, 1000L), Span<float?>(2f, 4f, 4f), 0, false);

            Assert.Equal(new float?[] { 0f, 1.5f, 3.5f }, first.Item2);

            // The first two points overlap the last call and keep their cached 1.5 and 3.5. The
            // new point adds (4+0)/2 × 0.5 = 1, reaching 4.5.
            var extended = integral.Transform(Span(500L, 1000L, 1500L), Span<float?>(4f, 4f, 0f), 0, false);

            Assert.Equal(new[] { 500L, 1000L, 1500L }, extended.Item1);
            Assert.Equal(new float?[] { 1.5f, 3.5f, 4.5f }, extended.Item2);
        }

        [Fact]
        public void TheIntegralFollowsAWindowZoomedOutAtBothEnds()
        {
            var integral = new TransformationToIntegral(500);
            ClJobTests.SetField(integral, "awaitingHistoricalValues", false);
            // The cached sums start at 0 for 500 ms and 1.5 for 1000 ms.
            integral.Transform(Span(500L, 1000L), Span<float?>(2f, 4f), 0, false);

            // Zooming out shows a point before and a point after the cached ones: the newer end is
            // added first, the older one on the next redraw.
            var zoomedOut = Span(0L, 500L, 1000L, 1500L);
            var zoomedOutValues = Span<float?>(2f, 2f, 4f, 4f);
            integral.Transform(zoomedOut, zoomedOutValues, 0, false);
            var redrawn = integral.Transform(zoomedOut, zoomedOutValues, 0, false);

            Assert.Equal(new[] { 0L, 500L, 1000L, 1500L }, redrawn.Item1);
            // The older point is reached by going back from 500 ms: 0 − (2+2)/2 × 0.5 = −1. The
            // newer point adds (4+4)/2 × 0.5 = 2 to 1.5, giving 3.5.
            Assert.Equal(new float?[] { -1f, 0f, 1.5f, 3.5f }, redrawn.Item2);
        }

        [Fact]
        public void TheNearestExtremumInTheWindowIsFound()
        {
            var values = new List<float?> { 0f, 2f, 5f, 2f, 1f, 1f, -3f, 1f, 2f };
            // The same parameters are used by both extremum tests.
            var extremums = new ClampingParams(true, false, false, false, false, 2, false, 0f);

            // From index 3 the nearest extremum is the peak of 5 at index 2. From index 5 it is
            // the dip of −3 at index 6.
            var nearMaximum = SpecialPointAnalyzer.TryFindSpecialPoint(values, 3, 1, 7, extremums);
            var nearMinimum = SpecialPointAnalyzer.TryFindSpecialPoint(values, 5, 1, 7, extremums);

            Assert.Equal((true, 2), nearMaximum);
            Assert.Equal((true, 6), nearMinimum);
        }

        [Fact]
        public void AnExtremumIsNotFoundAcrossAGapInTheGraph()
        {
            var values = new List<float?> { 0f, 1f, null, 1f, 0f };
            var extremums = new ClampingParams(true, false, false, false, false, 2, false, 0f);

            // The null at index 2 splits the graph, so no extremum is reported from that point.
            Assert.False(SpecialPointAnalyzer.TryFindSpecialPoint(values, 2, 1, 3, extremums).Item1);
        }

        [Fact]
        public void AMergedCellOnADeletedColumnIsRemoved()
        {
            // The manager needs no cell grid here. The union's x values are columns, so this
            // merged cell covers column 1 from row 0 to row 2.
            var manager = new GameObject("table").AddComponent<UnionCellsManager>();
            manager.SetOrUpdateCachedUnionsData(new List<List<Vector2Int>>
            {
                new List<Vector2Int> { new Vector2Int(1, 0), new Vector2Int(1, 2) }
            });
            // A GUI object is attached so its deactivation can be checked once the merged cell is
            // removed.
            var unionCell = new GameObject("union").AddComponent<CustomRowElementGUI>();
            manager.UnionCellDatas[0].SetCellGUI(unionCell);

            Assert.True(manager.UnionCellDatas[0].Contains(1, 2));
            Assert.False(manager.UnionCellDatas[0].Contains(2, 2));

            // Deleting column 1 removes the merged cell that lies on that column only.
            manager.TryShiftOrDecreaseUnionsByColumn(1, ModifyTableStates.Delete);

            Assert.Empty(manager.UnionCellDatas);
            Assert.False(unionCell.gameObject.activeSelf);
        }

        [Fact]
        public void AMergedCellMovesLeftWhenTheFirstColumnIsDeleted()
        {
            // CanvasCL.Mode is static and is set through reflection. The earlier value is kept and
            // restored in finally, so other tests do not inherit the edit mode.
            var mode = CanvasCL.Mode;
            typeof(CanvasCL).GetProperty(nameof(CanvasCL.Mode)).SetValue(null, new EditMode(ModeIntention.Edit_ContentCreation));
            try
            {
                var manager = new GameObject("table").AddComponent<UnionCellsManager>();
                // 2 rows by 3 columns. The merged cell covers columns 1 and 2 of row 0, so
                // shifting it left stays inside the grid.
                manager.InitCellInfoGetter(new CellGrid(2, 3));
                manager.SetOrUpdateCachedUnionsData(new List<List<Vector2Int>>
                {
                    new List<Vector2Int> { new Vector2Int(1, 0), new Vector2Int(2, 0) }
                });
                manager.UnionCellDatas[0].SetCellGUI(CellGrid.NewCell(new GameObject("row")));

                // Columns 1 and 2 become columns 0 and 1.
                manager.TryShiftOrDecreaseUnionsByColumn(0, ModifyTableStates.Delete);

                Assert.Equal(0, manager.UnionCellDatas[0].TopLeftCell.X);
                Assert.Equal(1, manager.UnionCellDatas[0].BottomRightCell.X);
            }
            finally
            {
                typeof(CanvasCL).GetProperty(nameof(CanvasCL.Mode)).SetValue(null, mode);
            }
        }

        /// <summary>
        /// A fixed grid of cells that answers the manager's lookups by row and column index
        /// straight from a 2-D array.
        /// </summary>
        private class CellGrid : global::CL.Blocks.CustomTable.ICellInfoGetter
        {
            private readonly CustomRowElementGUI[,] cells;

            public CellGrid(int rows, int columns)
            {
                cells = new CustomRowElementGUI[rows, columns];
                for (int row = 0; row < rows; row++)
                {
                    // Each row is its own GameObject with a RectTransform, and the row's cells are
                    // parented under it.
                    var rowObject = new GameObject("row " + row);
                    rowObject.AddComponent<RectTransform>();
                    for (int column = 0; column < columns; column++)
                    {
                        cells[row, column] = NewCell(rowObject);
                    }
                }
            }

            /// <summary>
            /// Builds one cell under the given row. The cell's private fields are filled by
            /// reflection, so GetData and GetRectTransform have something to return without the
            /// prefab.
            /// </summary>
            internal static CustomRowElementGUI NewCell(GameObject row)
            {
                var cellObject = new GameObject("cell");
                cellObject.transform.SetParent(row.transform);
                var rect = cellObject.AddComponent<RectTransform>();
                var inputField = new GameObject("input").AddComponent<TMPro.TMP_InputField>();
                var placeholder = new GameObject("placeholder").AddComponent<TMPro.TextMeshProUGUI>();
                // The holder is built with its input field and placeholder already set by field
                // name.
                var holder = ClJobTests.NewComponent<global::CL.Blocks.CustomTable.InputFieldHolder>(("inputField", inputField), ("placeholder", placeholder));
                var cell = cellObject.AddComponent<CustomRowElementGUI>();
                ClJobTests.SetField(cell, "inputFieldHolder", holder);
                ClJobTests.SetField(cell, "rectTransform", rect);
                ClJobTests.SetField(cell, "model", new GameObject("model"));
                ClJobTests.SetField(cell, "formulaTooltipObj", new GameObject("tooltip"));
                ClJobTests.SetField(cell, "data", new CustomRowElementData(new CustomTableRowElementInputFieldData(), null));
                return cell;
            }

            public CustomRowElementGUI GetCellGui(int rowIndex, int columnIndex) => cells[rowIndex, columnIndex];
            public CustomRowElementData GetCellGuiData(int rowIndex, int columnIndex) => cells[rowIndex, columnIndex].GetData();
            public RectTransform GetCellGuiRect(int rowIndex, int columnIndex) => cells[rowIndex, columnIndex].GetRectTransform();
        }

        [Fact]
        public void AFormulaIsCheckedByRunningItOnTestValues()
        {
            // The list holds two entries and no cell objects. The check runs the formula itself,
            // and only its syntax decides the result.
            var twoCells = new List<ITableCell> { null, null };

            Assert.True(FormulaManager.TestFormulaOnCorrectness("(cell0 + cell1) / 2", twoCells));
            // Two operators in a row make the formula fail the check.
            Assert.False(FormulaManager.TestFormulaOnCorrectness("cell0 + * cell1", twoCells));
        }

        /// <summary>
        /// A sensor table that only counts rows. Writing text does nothing, and there is always one
        /// more row in total than there are filling rows.
        /// </summary>
        private class RowsOfTable : ISensorTable
        {
            public int CountOfFillingRows { get; set; }
            public void AddColumnWithHeaderName(string headerName) { }
            public void ClearValueTexts(int rowIndex) { }
            public void SetTimeText(int rowIndex, string text) { }
            public void SetValueText(int rowIndex, int columnIndex, string text) { }
            public void SetTimeAndValueTexts(int rowIndex, string timeText, string valueText) { }
            public int TotalCountOfRows => CountOfFillingRows + 1;
            public int TotalCountOfColumns => 2;
        }

        [Fact]
        public void TheSensorTableScrollsOnlyWithinTheRowsItHolds()
        {
            // 500 ms per row, with 3 rows shown at a time.
            var window = new TableTimeWindowHolder(500, new RowsOfTable { CountOfFillingRows = 3 });
            window.OnMeasurementStarted(10000);
            // 5 s of a stored measurement: 10 rows of 500 ms, 3 shown at a time.
            window.InitOnLoadedMeasurementAdded(10000, 15000);

            Assert.Equal(new[] { 0L, 500L, 1000L }, window.RelTimesMS);
            // The window is already at the first row, so no rows are scrolled.
            Assert.Equal(0, window.TryScrollToPast(1));
            // Asking for 20 rows stops after 7, since 10 rows − 3 shown = 7. The window then shows
            // rows 7 to 9.
            Assert.Equal(7, window.TryScrollToFuture(20));
            Assert.Equal(new[] { 3500L, 4000L, 4500L }, window.RelTimesMS);
            // Going back 2 rows shows rows 5 to 7, at 2500 to 3500 ms.
            Assert.Equal(2, window.TryScrollToPast(2));
            Assert.Equal(new[] { 2500L, 3000L, 3500L }, window.RelTimesMS);
        }
    }
}
