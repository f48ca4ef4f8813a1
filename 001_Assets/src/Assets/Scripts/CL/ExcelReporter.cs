/*
 * Builds an .xlsx report of the current cell field for a student. CreateReport reads the widget
 * grid and the added blocks on the calling thread. On a worker thread it then creates a workbook
 * sized to that grid, paints each block's frame, and saves it. If media files were collected, it
 * moves the workbook into a folder named after it and copies those files beside it. The loading
 * indicator stays on throughout; a failure is logged and turns it off without the green message.
 * CreatePaths builds a unique name from student, study, current time and a random number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using UnityEngine;


namespace Assets.Scripts.CL
{
    public static class ExcelReporter
    {
        private const string REPORT_EXTENSION = ".xlsx";


        /// <summary>
        /// Returns to its caller at the first await, so the only signs of completion are the
        /// loading indicator turning off and the "ok" message.
        /// </summary>
        public static async void CreateReport(long studentID)
        {
            // The field is read here, before Task.Run, and the worker only touches these captured
            // lists.
            var widgetCells = CanvasCL.Instance.CurrentCellField.GetWidgetCells();
            var addedWidgets = CanvasCL.Instance.CurrentCellField.GetAddedBlocks();
            var paths = CreatePaths(studentID);
            LoadingProgress.isOn = true;
            var reportTask = Task.Run(() =>
            {
                // Columns come from the first row's count and rows from the list count, so the
                // grid is taken as rectangular. An empty grid throws here, inside the task, and
                // ends in the catch below.
                var docAndParts = CreateAndInitDocument(paths.fullReportPath, widgetCells[0].Count, widgetCells.Count);
                var additionalFiles = new List<string>();
                // additionalFiles collects media paths that must travel with the workbook; when it
                // stays empty only the bare .xlsx is kept at fullReportPath.
                PutStudyOntoExcelFile(addedWidgets, docAndParts.WorksheetPart, docAndParts.MergedCellsList, additionalFiles);
                OpenXmlConnector.SaveDocument(docAndParts.Document, docAndParts.WorkbookPart);
                if (additionalFiles.Count > 0)
                {
                    // Runs after SaveDocument because packing moves the saved workbook file;
                    // before saving there is nothing complete to move.
                    PackReportAndFilesToDir(paths.dirPath, paths.fullReportPath, paths.reportInDirPath, additionalFiles);
                }
            });
            try
            {
                await reportTask;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                LoadingProgress.isOn = false;
                return;
            }
            LoadingProgress.isOn = false;
            ConnectionStatus.Instance.ShowGreenMessage("ok");
        }

        /// <summary>
        /// Creates the document, pre-fills rows × columns cells, sets the column widths and obtains
        /// the merge list, in that order, before any block is drawn.
        /// </summary>
        private static DocumentAndParts CreateAndInitDocument(string path, int columns, int rows)
        {
            var docWithParts = OpenXmlConnector.CreateDocument(path);
            OpenXmlConnector.FillWorksheetWithCells(rows, columns, docWithParts.worksheetPart);
            OpenXmlConnector.SetColumnWidth(docWithParts.worksheetPart, columns);
            var mergedCellsList = OpenXmlConnector.CreateMergeCellList(docWithParts.worksheetPart);

            return new DocumentAndParts(docWithParts.document, docWithParts.workbookPart, docWithParts.worksheetPart, mergedCellsList);
        }

        /// <summary>
        /// CreateDirectory does nothing if the folder exists, but File.Move throws if the target
        /// file does. Files are copied flat by name, so two sources sharing a file name make
        /// File.Copy throw on the second.
        /// </summary>
        private static void PackReportAndFilesToDir(string dirPath, string reportPath, string reportInDirPath, List<string> additionalFiles)
        {
            Directory.CreateDirectory(dirPath);
            File.Move(reportPath, reportInDirPath);

            foreach (var filePath in additionalFiles)
            {
                var fileName = Path.GetFileName(filePath);
                File.Copy(filePath, dirPath + "/" + fileName);
            }
        }

        /// <summary>
        /// Each block only has its background frame painted from its Location; the merge list and
        /// additionalFiles are passed in but not touched here.
        /// </summary>
        private static void PutStudyOntoExcelFile(IEnumerable<Block> widgets, WorksheetPart worksheetPart, MergeCells mergedCellsList, List<string> additionalFiles)
        {
            foreach (var block in widgets)
            {
                SetBackgroundForBlock(block.Location, worksheetPart);
            }
        }

        /// <summary>
        /// Only data[0] is read, and an empty list returns at once. Pictures are anchored one cell
        /// right and down of the text position. Video and audio become a hyperlink and are queued
        /// for copying, and unknown types are ignored.
        /// </summary>
        private static void SetSubBlockDataToCell(LocationOnCanvas location, string type, List<string> data, WorksheetPart worksheetPart, List<string> additionalFiles)
        {
            if (data.Count == 0)
            {
                return;
            }

            switch (type)
            {
                case "text": // Text ---------------------------------------------------
                    SetTextToCell(location, data[0], worksheetPart);
                    break;
                case "image": // Picture ----------------------------------------------
                    if (!string.IsNullOrEmpty(data[0]))
                    {
                        OpenXmlConnector.AddImage(worksheetPart, data[0], data[0], location.PosX + 1, location.PosY + 1, location.Width, location.Height);
                    }
                    break;
                case "video": // Video ----------------------------------------------
                case "audio": // Audio ----------------------------------------------
                    if (!string.IsNullOrEmpty(data[0]))
                    {
                        additionalFiles.Add(data[0]);
                        var hyperlinkFormula = CreateHyperlinkFormula(data[0]);
                        OpenXmlConnector.SetFormulaToCell(hyperlinkFormula.formula, hyperlinkFormula.file, location.PosX, location.PosY, worksheetPart);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For "media/clip.mp4" this yields ("HYPERLINK(\"clip.mp4\", \"clip.mp4\")", "clip.mp4").
        /// The link holds just the bare name, so it resolves to the copy placed next to the
        /// workbook.
        /// </summary>
        private static (string formula, string file) CreateHyperlinkFormula(string filePath)
        {
            var fileName = Path.GetFileName(filePath);
            return ("HYPERLINK(\"" + fileName + "\", \"" + fileName + "\")", fileName);
        }

        private static void SetTextToCell(LocationOnCanvas location, string text, WorksheetPart worksheetPart)
        {
            OpenXmlConnector.SetCellText(text, location.PosX, location.PosY, worksheetPart);
        }

        private static void MergeWidgetCells(LocationOnCanvas location, MergeCells mergedCellsList)
        {
            OpenXmlConnector.MergeCells(location.PosX, location.PosY, location.Width, location.Height, mergedCellsList);
        }

        private static void SetBackgroundForSubBlock(LocationOnCanvas location, WorksheetPart worksheetPart, ExcelStyle style)
        {
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX, location.PosY, location.Width, location.Height, worksheetPart, style);
        }

        /// <summary>
        /// Splits the block into nine styled regions. For PosX 2, PosY 3, Width 4, Height 3, the
        /// corners land at (2,3), (5,3), (5,5) and (2,5), the top and bottom edges cover columns
        /// 3–4, the sides cover row 4, and the centre is 2×1 at (3,4). Width or Height below 2
        /// gives zero or negative spans.
        /// </summary>
        private static void SetBackgroundForBlock(LocationOnCanvas location, WorksheetPart worksheetPart)
        {
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX, location.PosY, 1, 1, worksheetPart, ExcelStyle.BlockNW);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + 1, location.PosY, location.Width - 2, 1, worksheetPart, ExcelStyle.BlockN);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + location.Width - 1, location.PosY, 1, 1, worksheetPart, ExcelStyle.BlockNE);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + location.Width - 1, location.PosY + 1, 1, location.Height - 2, worksheetPart, ExcelStyle.BlockE);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + location.Width - 1, location.PosY + location.Height - 1, 1, 1, worksheetPart, ExcelStyle.BlockSE);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + 1, location.PosY + location.Height - 1, location.Width - 2, 1, worksheetPart, ExcelStyle.BlockS);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX, location.PosY + location.Height - 1, 1, 1, worksheetPart, ExcelStyle.BlockSW);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX, location.PosY + 1, 1, location.Height - 2, worksheetPart, ExcelStyle.BlockW);
            OpenXmlConnector.SetBackgroundForCellRect(location.PosX + 1, location.PosY + 1, location.Width - 2, location.Height - 2, worksheetPart, ExcelStyle.BlockCenter);
        }

        /// <summary>
        /// The name comes from DateTime.Now formatted by the current culture, with '.', ':' and '/'
        /// turned into '-' so it forms one file-name segment; spaces stay. The random suffix
        /// separates reports made within the same second. dirPath is the name without extension, so
        /// folder and workbook share a stem.
        /// </summary>
        private static (string dirPath, string fullReportPath, string reportInDirPath) CreatePaths(long studentID)
        {
            // Get study ID
            var studyID = CanvasCL.Instance.CurrentStudyID;

            // Get report name
            var reportName = $"{studentID}_{studyID}_{System.DateTime.Now}_{UnityEngine.Random.Range(0, int.MaxValue)}"
                .Replace('.', '-')
                .Replace(':', '-')
                .Replace('/', '-');

            // Get full report path
            var fileName = reportName + REPORT_EXTENSION;
            var fullReportPath = Reporter.PATH_TO_SAVED_REPORTS + fileName;

            // Get paths for files if additional files are present
            var dirPath = Reporter.PATH_TO_SAVED_REPORTS + reportName;
            var reportInDirPath = dirPath + "/" + fileName;

            return (dirPath, fullReportPath, reportInDirPath);
        }

        /// <summary>
        /// Bundles the open document with the parts the worker needs, so they can be returned from
        /// CreateAndInitDocument as one value.
        /// </summary>
        private class DocumentAndParts
        {
            public SpreadsheetDocument Document;
            public WorkbookPart WorkbookPart;
            public WorksheetPart WorksheetPart;
            public MergeCells MergedCellsList;

            public DocumentAndParts(SpreadsheetDocument document, WorkbookPart workbookPart, WorksheetPart worksheetPart, MergeCells mergedCellsList)
            {
                Document = document;
                WorkbookPart = workbookPart;
                WorksheetPart = worksheetPart;
                MergedCellsList = mergedCellsList;
            }
        }
    }
}
