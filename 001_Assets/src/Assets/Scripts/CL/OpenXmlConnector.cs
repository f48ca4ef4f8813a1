/*
 * Builds an .xlsx workbook with the Open XML SDK holding a single worksheet. CreateDocument must
 * come first and SaveDocument last, since saving also disposes the document; the merge list from
 * CreateMergeCellList is needed by every MergeCells call. Text, formulas, fills and merges address
 * cells by 0-based (x, y), while AddImage counts from 1. GetCell finds or inserts rows and cells
 * in sorted order, so every writer also works on cells outside the grid that
 * FillWorksheetWithCells made. Frame styles are written as ExcelStyle cast to a style index, so
 * the cell formats built in CreateStylesheet must stay in step with that enum.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using A = DocumentFormat.OpenXml.Drawing;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Writes the Excel report: one worksheet laid out as the study's cell grid. Cells are
    /// addressed from 0 (x is the column, y the row); a block's frame is drawn with the cell
    /// formats of ExcelStyle, which the workbook's style sheet holds at those indexes.
    /// </summary>
    public static class OpenXmlConnector
    {
        /// <summary>
        /// Name of the single sheet registered in the workbook.
        /// </summary>
        private const string SHEET_NAME = "Report";
        private const double COLUMN_WIDTH = 5;
        /// <summary>
        /// Colours are ARGB hex text, alpha byte first, as SpreadsheetML expects.
        /// </summary>
        private const string BLOCK_FILL_COLOR = "FFF2F2F2";
        private const string SUB_BLOCK_FILL_COLOR = "FFFFFFFF";
        private const string BORDER_COLOR = "FF7F7F7F";

        public static (SpreadsheetDocument document, WorkbookPart workbookPart, WorksheetPart worksheetPart) CreateDocument(string path)
        {
            // The file is created at path at once; it stays open until SaveDocument disposes the
            // document.
            var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
            stylesPart.Stylesheet = CreateStylesheet();

            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            var sheets = workbookPart.Workbook.AppendChild(new Sheets());
            // The sheet entry links the workbook to the worksheet part through its relationship
            // id; a workbook without this entry lists no sheets.
            sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = SHEET_NAME });

            return (document, workbookPart, worksheetPart);
        }

        public static void SaveDocument(SpreadsheetDocument document, WorkbookPart workbookPart)
        {
            // Saves the workbook part; disposing the document then closes the package, so the
            // document must not be used after this call.
            workbookPart.Workbook.Save();
            document.Dispose();
        }

        /// <summary>
        /// Every cell of the grid is written, empty, so that styles and values can be set on it.
        /// </summary>
        public static void FillWorksheetWithCells(int rows, int columns, WorksheetPart worksheetPart)
        {
            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            for (var y = 0; y < rows; y++)
            {
                // Row indexes in the file count from 1, so y = 0 is row 1.
                var row = new Row { RowIndex = (uint)(y + 1) };
                for (var x = 0; x < columns; x++)
                {
                    // Cells are appended in column order, which GetCell's sorted insert relies on.
                    row.Append(new Cell { CellReference = GetCellReference(x, y) });
                }
                sheetData.Append(row);
            }
        }

        /// <summary>
        /// Narrow columns of one width, so the sheet's cells are near square like the canvas grid.
        /// </summary>
        public static void SetColumnWidth(WorksheetPart worksheetPart, int columns)
        {
            var worksheet = worksheetPart.Worksheet;
            // One Column element spans columns 1 to columns; Math.Max keeps the span valid when
            // columns is 0 or less.
            var columnsElement = new Columns(new Column
            {
                Min = 1,
                Max = (uint)Math.Max(1, columns),
                Width = COLUMN_WIDTH,
                CustomWidth = true
            });
            // The schema puts the columns list before the sheet data, so it is inserted there
            // rather than appended.
            worksheet.InsertBefore(columnsElement, worksheet.GetFirstChild<SheetData>());
        }

        public static MergeCells CreateMergeCellList(WorksheetPart worksheetPart)
        {
            var mergeCells = new MergeCells();
            // The merge list must follow the sheet data in the worksheet, hence the insert
            // directly after it.
            worksheetPart.Worksheet.InsertAfter(mergeCells, worksheetPart.Worksheet.GetFirstChild<SheetData>());
            return mergeCells;
        }

        public static void MergeCells(int x, int y, int width, int height, MergeCells mergedCellsList)
        {
            // For x = 2, y = 1, width 3, height 2 the range is "C2:E3"; a width or height of 1
            // gives a single-cell span such as "C2:C2".
            var reference = GetCellReference(x, y) + ":" + GetCellReference(x + width - 1, y + height - 1);
            mergedCellsList.Append(new MergeCell { Reference = new StringValue(reference) });
            // The count attribute is reset from the actual children after each append so it always
            // matches the list.
            mergedCellsList.Count = (uint)mergedCellsList.ChildElements.Count;
        }

        public static void SetCellText(string text, int x, int y, WorksheetPart worksheetPart)
        {
            var cell = GetCell(x, y, worksheetPart);
            // An inline string keeps the text in the cell itself, so the old value and any old
            // inline text are removed first to leave a single value.
            cell.DataType = CellValues.InlineString;
            cell.CellValue = null;
            cell.RemoveAllChildren<InlineString>();
            // Preserve keeps leading and trailing spaces in the text.
            cell.Append(new InlineString(new Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// The cell keeps the formula and shows shownValue until the sheet is recalculated.
        /// </summary>
        public static void SetFormulaToCell(string formula, string shownValue, int x, int y, WorksheetPart worksheetPart)
        {
            var cell = GetCell(x, y, worksheetPart);
            cell.RemoveAllChildren();
            // Clearing all children drops any old inline text; the String type marks the cached
            // result as text.
            cell.DataType = CellValues.String;
            cell.CellFormula = new CellFormula(formula);
            cell.CellValue = new CellValue(shownValue);
        }

        /// <summary>
        /// Spans of zero or less cells paint nothing.
        /// </summary>
        public static void SetBackgroundForCellRect(int x, int y, int width, int height, WorksheetPart worksheetPart, ExcelStyle style)
        {
            for (var row = y; row < y + height; row++)
            {
                for (var column = x; column < x + width; column++)
                {
                    // GetCell creates missing cells, so the rectangle may reach beyond the filled
                    // grid.
                    GetCell(column, row, worksheetPart).StyleIndex = (uint)style;
                }
            }
        }

        /// <summary>
        /// Puts the picture over the cells from (column, row), width cells wide and height cells
        /// high; column and row count from 1.
        /// </summary>
        public static void AddImage(WorksheetPart worksheetPart, string imagePath, string imageName, int column, int row, int width, int height)
        {
            var drawingsPart = worksheetPart.DrawingsPart;
            // The drawings part and its Drawing reference are made once per worksheet; later
            // pictures reuse them.
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
                drawingsPart.WorksheetDrawing = new Xdr.WorksheetDrawing();
                worksheetPart.Worksheet.Append(new Drawing { Id = worksheetPart.GetIdOfPart(drawingsPart) });
            }

            var extension = Path.GetExtension(imagePath).ToLowerInvariant();
            // Only a ".png" extension, in any case, gives a PNG part; every other extension is
            // stored as JPEG.
            var imagePart = drawingsPart.AddImagePart(extension == ".png" ? ImagePartType.Png : ImagePartType.Jpeg);
            using (var stream = File.OpenRead(imagePath))
            {
                imagePart.FeedData(stream);
            }

            // Each anchor holds one picture, so the anchor count plus one gives ids 1, 2, 3 in the
            // order pictures are added.
            var pictureId = (uint)drawingsPart.WorksheetDrawing.ChildElements.Count + 1;
            var picture = new Xdr.Picture(
                new Xdr.NonVisualPictureProperties(
                    new Xdr.NonVisualDrawingProperties { Id = pictureId, Name = Path.GetFileName(imageName) },
                    new Xdr.NonVisualPictureDrawingProperties(new A.PictureLocks { NoChangeAspect = true })),
                new Xdr.BlipFill(
                    new A.Blip { Embed = drawingsPart.GetIdOfPart(imagePart) },
                    new A.Stretch(new A.FillRectangle())),
                new Xdr.ShapeProperties(
                    new A.Transform2D(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle }));

            // Markers are 0-based: column 2, row 3, width 4, height 2 anchors from (1, 2) to (5,
            // 4), so the picture covers columns B to E and rows 3 to 4.
            var anchor = new Xdr.TwoCellAnchor(
                CreateMarker<Xdr.FromMarker>(column - 1, row - 1),
                CreateMarker<Xdr.ToMarker>(column - 1 + width, row - 1 + height),
                picture,
                new Xdr.ClientData());
            drawingsPart.WorksheetDrawing.Append(anchor);
        }

        private static T CreateMarker<T>(int column, int row) where T : OpenXmlCompositeElement, new()
        {
            var marker = new T();
            // Zero offsets put each marker at the top-left corner of its cell.
            marker.Append(new Xdr.ColumnId(column.ToString()), new Xdr.ColumnOffset("0"),
                new Xdr.RowId(row.ToString()), new Xdr.RowOffset("0"));
            return marker;
        }

        /// <summary>
        /// A cell outside the filled grid is made, in its place in the row.
        /// </summary>
        private static Cell GetCell(int x, int y, WorksheetPart worksheetPart)
        {
            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
            var rowIndex = (uint)(y + 1);
            // Rows are matched by their stored index, so a row appended elsewhere with the same
            // index is found rather than duplicated.
            var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value == rowIndex);
            if (row == null)
            {
                row = new Row { RowIndex = rowIndex };
                var nextRow = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value > rowIndex);
                // The new row goes before the first row with a higher index, keeping rows in
                // ascending order as the file format requires; with no higher row it goes to the
                // end.
                sheetData.InsertBefore(row, nextRow);
            }

            var reference = GetCellReference(x, y);
            var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value == reference);
            if (cell != null)
            {
                return cell;
            }

            cell = new Cell { CellReference = reference };
            // Cells are kept in column order the same way, using GetColumnIndex to compare
            // existing references with x.
            var nextCell = row.Elements<Cell>().FirstOrDefault(c => GetColumnIndex(c.CellReference.Value) > x);
            row.InsertBefore(cell, nextCell);
            return cell;
        }

        /// <summary>
        /// (0, 0) is "A1", (27, 4) is "AB5".
        /// </summary>
        public static string GetCellReference(int x, int y)
        {
            var columnName = string.Empty;
            // A bijective base-26 count: x = 25 gives "Z", x = 26 gives "AA"; for x = 27 the loop
            // takes 28, writes 'B', moves to 1 and writes 'A'.
            for (var column = x + 1; column > 0; column = (column - 1) / 26)
            {
                columnName = (char)('A' + (column - 1) % 26) + columnName;
            }
            return columnName + (y + 1);
        }

        private static int GetColumnIndex(string cellReference)
        {
            var column = 0;
            foreach (var letter in cellReference.TakeWhile(char.IsLetter))
            {
                // The inverse of GetCellReference for upper-case letters: "AB5" gives 1, then 1 *
                // 26 + 2 = 28, and returns 27.
                column = column * 26 + (letter - 'A' + 1);
            }
            return column - 1;
        }

        /// <summary>
        /// Cell formats 0 to 3 are plain (1 to 3 wrap their text); 4 to 13 are the ExcelStyle
        /// formats: the block frame sides and corners with the block fill, its centre, and a
        /// sub-block with its own fill and a thin border.
        /// </summary>
        private static Stylesheet CreateStylesheet()
        {
            // Fills 0 and 1 are the two patterns the format reserves; 2 is the block fill and 3
            // the sub-block fill.
            var fills = new Fills(
                new Fill(new PatternFill { PatternType = PatternValues.None }),
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                CreateSolidFill(BLOCK_FILL_COLOR),
                CreateSolidFill(SUB_BLOCK_FILL_COLOR));

            // Border 0 draws nothing, 1 to 4 draw one side, 5 to 8 two sides meeting at a corner,
            // and 9 all four sides thin.
            var borders = new Borders(
                CreateBorder(false, false, false, false),
                CreateBorder(top: true),
                CreateBorder(bottom: true),
                CreateBorder(right: true),
                CreateBorder(left: true),
                CreateBorder(top: true, right: true),
                CreateBorder(top: true, left: true),
                CreateBorder(bottom: true, right: true),
                CreateBorder(bottom: true, left: true),
                CreateBorder(true, true, true, true, BorderStyleValues.Thin));

            var cellFormats = new CellFormats(
                new CellFormat(),
                CreateWrappedFormat(),
                CreateWrappedFormat(),
                CreateWrappedFormat());
            (ExcelStyle style, uint fill, uint border)[] styles =
            {
                (ExcelStyle.BlockN, 2, 1), (ExcelStyle.BlockS, 2, 2), (ExcelStyle.BlockE, 2, 3), (ExcelStyle.BlockW, 2, 4),
                (ExcelStyle.BlockNE, 2, 5), (ExcelStyle.BlockNW, 2, 6), (ExcelStyle.BlockSE, 2, 7), (ExcelStyle.BlockSW, 2, 8),
                (ExcelStyle.BlockCenter, 2, 0), (ExcelStyle.SubBlock, 3, 9)
            };
            // Formats are appended in ascending ExcelStyle order after the four plain ones, so the
            // n-th appended gets index 4 + n; a style cast to a StyleIndex finds its own format
            // only while the enum values run consecutively from 4.
            foreach (var (_, fill, border) in styles.OrderBy(s => s.style))
            {
                cellFormats.Append(new CellFormat
                {
                    FillId = fill, BorderId = border, ApplyFill = true, ApplyBorder = true,
                    Alignment = new Alignment { WrapText = true, Vertical = VerticalAlignmentValues.Top }
                });
            }

            return new Stylesheet(
                new Fonts(new Font(new FontSize { Val = 11 }, new FontName { Val = "Calibri" })),
                fills,
                borders,
                cellFormats);
        }

        private static Fill CreateSolidFill(string color)
        {
            return new Fill(new PatternFill(new ForegroundColor { Rgb = color }) { PatternType = PatternValues.Solid });
        }

        private static CellFormat CreateWrappedFormat()
        {
            return new CellFormat { Alignment = new Alignment { WrapText = true, Vertical = VerticalAlignmentValues.Top }, ApplyAlignment = true };
        }

        private static Border CreateBorder(bool left = false, bool right = false, bool top = false, bool bottom = false,
            BorderStyleValues? style = null)
        {
            // Frame sides are medium lines unless a style is given, as for the sub-block's thin
            // border.
            var lineStyle = style ?? BorderStyleValues.Medium;
            return new Border(
                CreateBorderLine<LeftBorder>(left, lineStyle),
                CreateBorderLine<RightBorder>(right, lineStyle),
                CreateBorderLine<TopBorder>(top, lineStyle),
                CreateBorderLine<BottomBorder>(bottom, lineStyle),
                new DiagonalBorder());
        }

        private static T CreateBorderLine<T>(bool drawn, BorderStyleValues style) where T : BorderPropertiesType, new()
        {
            var line = new T();
            // An undrawn side stays an empty element with no style, which shows no line; all five
            // sides are always written, in the order the schema requires.
            if (drawn)
            {
                line.Style = style;
                line.Color = new Color { Rgb = BORDER_COLOR };
            }
            return line;
        }
    }
}
