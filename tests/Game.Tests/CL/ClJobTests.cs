using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using CL.Blocks.CustomTable;
using CL.UI.Filters;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.CL
{
    /// <summary>
    /// The jobs of the CL lab (area I), each through the lab's own classes.
    /// </summary>
    [Collection("CL")]
    public class ClJobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cl-tests-" + Guid.NewGuid().ToString("N"));

        private const string DATA_VARIABLE = "UNITY_STUB_DATA";
        private readonly string previousData = Environment.GetEnvironmentVariable(DATA_VARIABLE);

        public ClJobTests()
        {
            EngineLoop.Reset();
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable(DATA_VARIABLE, Path.Combine(folder, "data"));
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable(DATA_VARIABLE, previousData);
            Directory.Delete(folder, true);
        }

        internal static void SetField(object target, string name, object value)
        {
            var type = target.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            field.SetValue(target, value);
        }

        /// <summary>
        /// Runs frames until done: database work finishes on worker threads, and its callbacks
        /// come back through the frame loop or the thread pool.
        /// </summary>
        internal static bool WaitFor(Func<bool> done, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                EngineLoop.Frame();
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// As a scene does: the component's fields are set before its object wakes up.
        /// </summary>
        internal static T NewComponent<T>(params (string field, object value)[] fields) where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name);
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                SetField(component, field, value);
            }
            gameObject.SetActive(true);
            return component;
        }

        private static (EnterWindowTabButtonsClickHolder tab, Button button, GameObject content) NewEnterWindowTab(EnterWindowTabButtonsType type)
        {
            var button = new GameObject(type + " button").AddComponent<Button>();
            var extendedButton = NewComponent<ButtonWithExtendedGUIUpdate>(("tabButton", button),
                ("tabButtonUpdaters", new List<ButtonUpdater>()));
            var content = new GameObject(type + " content");
            var tab = NewComponent<EnterWindowTabButtonsClickHolder>(
                ("tabButtons", new List<ButtonWithExtendedGUIUpdate> { extendedButton }),
                ("tabButtonsType", type),
                ("tabContents", new List<GameObject> { content }));
            return (tab, button, content);
        }

        [Fact]
        public void TheEntryScreenOpensOnTheLaboratoryAndAClickedTabShowsItsMode()
        {
            using var world = new Game.Tests.Start.StartWorld();
            world.Singletons();
            var types = (EnterWindowTabButtonsType[])Enum.GetValues(typeof(EnterWindowTabButtonsType));
            var tabs = types.Select(NewEnterWindowTab).ToList();
            var enterWindow = new GameObject("enter window");
            enterWindow.SetActive(false);

            NewComponent<EnterWindowTabsManager>(("enterWindow", enterWindow),
                ("laboratoryModeButton", tabs[0].tab), ("projectWorkButton", tabs[1].tab),
                ("pupilsReportsButton", tabs[2].tab), ("demoModeButton", tabs[3].tab), ("helpButton", tabs[4].tab));

            Assert.True(enterWindow.activeSelf);
            Assert.Equal(new[] { true, false, false, false, false }, tabs.Select(t => t.content.activeSelf));

            tabs[1].button.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });

            Assert.Equal(new[] { false, true, false, false, false }, tabs.Select(t => t.content.activeSelf));
            Assert.True(tabs[1].tab.IsTabActive());
            // The open tab stays open when it is clicked again.
            tabs[1].button.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Assert.True(tabs[1].content.activeSelf);
        }

        [Fact]
        public void AStudyOfBlocksSavedAsAReportFileLoadsBackBlockByBlock()
        {
            var text = new BlockData(new List<string> { "Heat flows from hot to cold" }, BlockData.TYPE_TEXT,
                new LocationOnCanvas(6, 2, 0, 0), 1, new Dictionary<int, string>());
            var graph = new BlockData(new List<string>(), BlockData.TYPE_GRAPH,
                new LocationOnCanvas(8, 5, 0, 2), 2, new Dictionary<int, string> { { 1, "graph.png" } });
            var study = new Study(17, "Heat", "A study of heat", "", new List<BlockData> { text, graph },
                new HashSet<string>(), new HashSet<string> { "subject:physics" }, new HashSet<string>(),
                new HashSet<string>(), RejectReason.Empty());

            // FileReporter writes the report as this JSON; FileReportGetter reads it back so.
            var written = JsonConvert.SerializeObject(new FileReport(study, 42));
            var loaded = new FileReport(JsonConvert.DeserializeObject(written) as JObject);

            Assert.Equal(42, loaded.StudentID);
            Assert.Equal(17, loaded.Study.ID);
            Assert.Equal("Heat", loaded.Study.Label);
            Assert.Equal(new[] { BlockData.TYPE_TEXT, BlockData.TYPE_GRAPH }, loaded.Study.BlocksData.Select(b => b.Type));
            Assert.Equal("Heat flows from hot to cold", loaded.Study.BlocksData[0].Data[0]);
            Assert.Equal(new LocationOnCanvas(8, 5, 0, 2), loaded.Study.BlocksData[1].Location);
            Assert.Equal((true, 2), loaded.Study.BlocksData[1].TryGetID());
            Assert.Equal("graph.png", loaded.Study.BlocksData[1].GetAttachments()[1]);
        }

        private static (DataRepository repository, string measurement) RecordMeasurement(long start, float[] values)
        {
            var repository = new GameObject("database").AddComponent<DataRepository>();
            var sensor = new SensorDataForWidget("temperature-1", "T", 0, false);
            var measurement = DataRepository.GetMeasurementIdentifier(0, sensor, start);
            var metadata = new MeasurementMetadata(measurement, "Temperature", "C", "Thermometer", -20, 120, 100, 0);
            var times = new ConcurrentQueue<long>(values.Select((_, i) => start + 100L * i));
            var queue = new ConcurrentQueue<float>(values);

            var saved = new TaskCompletionSource<bool>();
            repository.ScheduleValuesSave(metadata, times, queue, () => saved.TrySetResult(true));
            Assert.True(WaitFor(() => saved.Task.IsCompleted));
            return (repository, measurement);
        }

        [Fact]
        public void ASimulatedMeasurementIsWrittenToTheDatabaseAndReadBackForTheGraph()
        {
            var start = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000;
            var (repository, measurement) = RecordMeasurement(start, new[] { 20.5f, 21f, 21.5f, 23f });

            List<long> readTimes = null;
            List<float> readValues = null;
            var request = new DataRepository.LoadValuesRequestInfo(false, -1, measurement, false);
            repository.GetValuesForMeasurementWithConditionAsync(repository.CurrentSessionID, request,
                (times, values, _, _, _) =>
                {
                    readTimes = times;
                    readValues = values;
                }, -1);
            Assert.True(WaitFor(() => readValues != null));

            Assert.Equal(new[] { 20.5f, 21f, 21.5f, 23f }, readValues);
            Assert.Equal(start, readTimes[0]);
            // A loaded graph takes its time span from the stored edges.
            var last = repository.GetMaxAvailableTimeInSession(repository.CurrentSessionID, measurement);
            Assert.True(WaitFor(() => last.IsCompleted));
            Assert.Equal(start + 300, last.Result);
        }

        [Fact]
        public void AMeasurementOfTheSessionIsExportedToCsv()
        {
            var start = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000;
            var (repository, measurement) = RecordMeasurement(start, new[] { 5f, 7.25f });

            var (file, _, _) = repository.CreateMeasurementFile(repository.CurrentSessionID, measurement);
            var (written, csv) = repository.ExportToCSV(file, folder);

            Assert.True(written);
            Assert.Equal(folder, Path.GetDirectoryName(csv));
            var lines = File.ReadAllLines(csv);
            Assert.Contains(lines, line => line.StartsWith(start + ";5;"));
            Assert.Contains(lines, line => line.StartsWith(start + 100 + ";7.25;"));
            // A second export of the same measurement keeps the file already written.
            Assert.False(repository.ExportToCSV(file, folder).Item1);
        }

        private static CustomRowElementGUI NewCell(string text)
        {
            var inputField = new GameObject("input").AddComponent<TMP_InputField>();
            var holder = NewComponent<InputFieldHolder>(("inputField", inputField));
            var cell = new GameObject("cell").AddComponent<CustomRowElementGUI>();
            SetField(cell, "inputFieldHolder", holder);
            SetField(cell, "data", new CustomRowElementData(new CustomTableRowElementInputFieldData(), null));
            inputField.text = text;
            return cell;
        }

        [Fact]
        public void AFormulaOfACustomTableIsComputedFromItsCells()
        {
            var length = NewCell("3");
            var width = NewCell("4.5");
            var cells = new List<Assets.Scripts.CL.UI.ITableCell> { length, width };
            var formula = new FormulaManager(new FormulaHolder("[cell0]*[cell1]", "cell0*cell1"), cells);
            float? result = null;
            formula.SetOnFormulaResultUpdatedAction(value => result = value);
            formula.SubscribeToCellsChangingEvent();

            SetText(width, "5");

            Assert.Equal(15f, result);
            // A cell that holds no number leaves the last result.
            SetText(length, "three");
            Assert.Equal(15f, result);
        }

        private static void SetText(CustomRowElementGUI cell, string text)
        {
            var holder = cell.GetInputField();
            var field = (TMP_InputField)typeof(InputFieldHolder)
                .GetField("inputField", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(holder);
            field.text = text;
        }

        [Fact]
        public void AnExcelReportIsWrittenAndItsCellsReadBack()
        {
            var path = Path.Combine(folder, "report.xlsx");
            var (document, workbookPart, worksheetPart) = OpenXmlConnector.CreateDocument(path);
            OpenXmlConnector.FillWorksheetWithCells(6, 8, worksheetPart);
            OpenXmlConnector.SetColumnWidth(worksheetPart, 8);
            var merged = OpenXmlConnector.CreateMergeCellList(worksheetPart);
            // A 3 by 2 block at (1, 1): its frame corners, its edges, and its text.
            OpenXmlConnector.SetBackgroundForCellRect(1, 1, 1, 1, worksheetPart, ExcelStyle.BlockNW);
            OpenXmlConnector.SetBackgroundForCellRect(2, 1, 1, 1, worksheetPart, ExcelStyle.BlockN);
            OpenXmlConnector.SetBackgroundForCellRect(3, 1, 1, 1, worksheetPart, ExcelStyle.BlockNE);
            OpenXmlConnector.SetBackgroundForCellRect(1, 2, 3, 1, worksheetPart, ExcelStyle.BlockS);
            OpenXmlConnector.SetCellText("Boiling point", 1, 1, worksheetPart);
            OpenXmlConnector.MergeCells(1, 1, 3, 2, merged);
            OpenXmlConnector.SetFormulaToCell("HYPERLINK(\"clip.mp4\", \"clip.mp4\")", "clip.mp4", 5, 4, worksheetPart);
            OpenXmlConnector.SaveDocument(document, workbookPart);

            using (var read = SpreadsheetDocument.Open(path, false))
            {
                var sheet = read.WorkbookPart.WorksheetParts.Single().Worksheet;
                var cells = sheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
                Assert.Equal(48, cells.Count);
                Assert.Equal((uint)ExcelStyle.BlockNW, cells["B2"].StyleIndex.Value);
                Assert.Equal((uint)ExcelStyle.BlockNE, cells["D2"].StyleIndex.Value);
                Assert.Equal((uint)ExcelStyle.BlockS, cells["C3"].StyleIndex.Value);
                Assert.Null(cells["A1"].StyleIndex);
                Assert.Equal("Boiling point", cells["B2"].InnerText);
                Assert.Equal("B2:D3", sheet.Descendants<MergeCell>().Single().Reference.Value);
                Assert.Equal("HYPERLINK(\"clip.mp4\", \"clip.mp4\")", cells["F5"].CellFormula.Text);
                // The style sheet holds a cell format at every index the report uses.
                var formats = read.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ToList();
                Assert.True(formats.Count > (int)ExcelStyle.SubBlock);
                Assert.True(formats[(int)ExcelStyle.BlockNW].BorderId.Value > 0);
            }
        }

        [Fact]
        public void PupilsAreFilteredByTheTextSearchedInTheReportFilter()
        {
            var inputField = new GameObject("search").AddComponent<TMP_InputField>();
            var search = NewComponent<SearchReportDataFilter>(("inputField", inputField));
            var pupils = new List<ReportFilterData>
            {
                new ReportFilterData("1", "Anna Petrova", ReportsFilters.Pupil),
                new ReportFilterData("2", "Boris Annenkov", ReportsFilters.Pupil),
                new ReportFilterData("3", "Oleg Sidorov", ReportsFilters.Pupil)
            };

            inputField.text = "ANN";
            Assert.Equal(new[] { "1", "2" }, search.GetDataFilteredBySearch(pupils).Select(p => p.Id));
            // An empty search keeps every pupil.
            inputField.text = "";
            Assert.Same(pupils, search.GetDataFilteredBySearch(pupils));
        }
    }
}
