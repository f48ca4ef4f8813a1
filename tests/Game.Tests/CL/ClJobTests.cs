/*
 * Exercises the CL lab's features through its own components: the entry tabs, report files and
 * archives, the measurement database and its CSV export, table formulas, the Excel writer, report
 * filters and lists, canvas undo and redo, graph blocks and sound-sensor settings. The constructor
 * gives each test a fresh temporary folder and data variable, and Dispose deletes the folder and
 * restores the variable. Scenes are built with NewComponent, which sets private fields through
 * SetField before an object wakes. NewLabCanvas underlies the report and graph builders, and
 * NewGraphLab underlies the graph ones. WaitFor pumps engine frames so work finished on worker
 * threads can report back before a test asserts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Scripts.CL;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.GraphRendering;
using CL.Blocks.CustomTable;
using CL.Blocks.Graph.GraphConfigurations;
using CL.Preferences;
using CL.UI.Filters;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Game.Tests.Start;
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
    /// The jobs of the CL lab, each through the lab's own classes.
    /// </summary>
    [Collection("CL")]
    public class ClJobTests : IDisposable
    {
        /// <summary>
        /// A folder under the system temp path, unique to each test class instance because the GUID
        /// is formatted with "N" (32 hex digits, no hyphens). xUnit builds a new instance for every
        /// test, so no two tests share this folder. The constructor creates it and Dispose deletes
        /// it with everything inside.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cl-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The environment variable that the constructor points at a "data" folder inside the
        /// test's folder. Its earlier value is kept so that Dispose can put it back.
        /// </summary>
        private const string DATA_VARIABLE = "UNITY_STUB_DATA";
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the value from before
        /// this test changed it. If the variable was unset, this is null, and setting null back in
        /// Dispose removes the variable again.
        /// </summary>
        private readonly string previousData = Environment.GetEnvironmentVariable(DATA_VARIABLE);

        public ClJobTests()
        {
            // The loop is reset here on entry and again in Dispose, so every test starts and ends
            // with the engine loop in the same state, whatever an earlier test left in it.
            EngineLoop.Reset();
            Directory.CreateDirectory(folder);
            // Only the path is set here; the "data" folder itself is not created.
            Environment.SetEnvironmentVariable(DATA_VARIABLE, Path.Combine(folder, "data"));
        }

        public void Dispose()
        {
            // Teardown runs in this order: the loop is reset, the variable is restored, and the
            // folder is deleted. Directory.Delete with true removes the folder recursively and
            // throws if a file in it is still open. A report reader or zip file left open by a
            // test would therefore fail that test here.
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable(DATA_VARIABLE, previousData);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Sets an instance field by name, public or not, by climbing the type chain. GetField with
        /// NonPublic finds private fields only when they are declared on the type asked, not on its
        /// base classes, so the loop asks each base type in turn until one declares the name. The
        /// most derived declaration wins. If no type declares the name, field stays null and
        /// SetValue throws a NullReferenceException.
        /// </summary>
        internal static void SetField(object target, string name, object value)
        {
            var type = target.GetType();
            FieldInfo field = null;
            while (field == null && type != null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                // Past object, BaseType is null, which ends the loop when the name is not found.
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
            // The deadline is taken once, at the call. With the default of 10000 ms, done is
            // checked first, so a condition that is already true returns true without running a
            // frame. Otherwise each round runs one frame and sleeps 5 ms, and once more than 10000
            // ms have passed it returns false. Callers wrap the result in Assert.True, so a
            // timeout shows as a failed assertion rather than a hang.
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                // The frame is what delivers callbacks posted to the frame loop. The short sleep
                // leaves the thread pool time to work between frames.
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
            // Unity does not wake components on an inactive object, so AddComponent here runs no
            // Awake or OnEnable. The fields are set first, in the order given, and SetActive(true)
            // then wakes the component with them in place.
            gameObject.SetActive(false);
            var component = gameObject.AddComponent<T>();
            foreach (var (field, value) in fields)
            {
                SetField(component, field, value);
            }
            gameObject.SetActive(true);
            return component;
        }

        /// <summary>
        /// Builds one tab of the entry screen: a plain button, the extended button that wraps it
        /// with an empty updaters list, an empty content object, and the holder that joins them
        /// under the tab's type. The raw button is returned so a test can click it, and the content
        /// so a test can check whether it is shown.
        /// </summary>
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

        /// <summary>
        /// The manager gets one tab per enum value and opens the first; clicking another tab
        /// switches the content shown, and clicking the open tab again keeps it open.
        /// </summary>
        [Fact]
        public void TheEntryScreenOpensOnTheLaboratoryAndAClickedTabShowsItsMode()
        {
            using var world = new Game.Tests.Start.StartWorld();
            world.Singletons();
            // Enum.GetValues returns the values sorted by their underlying numbers, so tabs[0] to
            // tabs[4] follow that order. The five manager fields below take the tabs in that
            // order, which needs at least five values.
            var types = (EnterWindowTabButtonsType[])Enum.GetValues(typeof(EnterWindowTabButtonsType));
            var tabs = types.Select(NewEnterWindowTab).ToList();
            var enterWindow = new GameObject("enter window");
            // Created inactive so that the assertion below shows the manager itself turns the
            // window on.
            enterWindow.SetActive(false);

            NewComponent<EnterWindowTabsManager>(("enterWindow", enterWindow),
                ("laboratoryModeButton", tabs[0].tab), ("projectWorkButton", tabs[1].tab),
                ("pupilsReportsButton", tabs[2].tab), ("demoModeButton", tabs[3].tab), ("helpButton", tabs[4].tab));

            // Once the manager has woken, the enter window is active and only the first tab's
            // content is shown.
            Assert.True(enterWindow.activeSelf);
            Assert.Equal(new[] { true, false, false, false, false }, tabs.Select(t => t.content.activeSelf));

            // Button.OnPointerClick acts only on the left mouse button, so the event names it. A
            // null event system is enough for the click to reach the button.
            tabs[1].button.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });

            // Clicking the second tab hides the first tab's content, so exactly one tab's content
            // is shown at a time.
            Assert.Equal(new[] { false, true, false, false, false }, tabs.Select(t => t.content.activeSelf));
            Assert.True(tabs[1].tab.IsTabActive());
            // The open tab stays open when it is clicked again.
            tabs[1].button.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Assert.True(tabs[1].content.activeSelf);
        }

        /// <summary>
        /// A study is written as FileReport JSON and read back through the JObject constructor; the
        /// ids, labels, block order, locations and attachments all survive the round trip.
        /// </summary>
        [Fact]
        public void AStudyOfBlocksSavedAsAReportFileLoadsBackBlockByBlock()
        {
            // The text block keeps its sentence in Data and has no attachments. The graph block
            // below has one attachment under key 1. The ids 1 and 2 are set so that TryGetID can
            // be checked after the round trip.
            var text = new BlockData(new List<string> { "Heat flows from hot to cold" }, BlockData.TYPE_TEXT,
                new LocationOnCanvas(6, 2, 0, 0), 1, new Dictionary<int, string>());
            var graph = new BlockData(new List<string>(), BlockData.TYPE_GRAPH,
                new LocationOnCanvas(8, 5, 0, 2), 2, new Dictionary<int, string> { { 1, "graph.png" } });
            var study = new Study(17, "Heat", "A study of heat", "", new List<BlockData> { text, graph },
                new HashSet<string>(), new HashSet<string> { "subject:physics" }, new HashSet<string>(),
                new HashSet<string>(), RejectReason.Empty());

            // FileReporter writes the report as this JSON; FileReportGetter reads it back so.
            var written = JsonConvert.SerializeObject(new FileReport(study, 42));
            // Deserializing without a target type gives a JObject for a JSON object, which is what
            // the FileReport constructor reads. The "as" cast would yield null for any other JSON
            // shape.
            var loaded = new FileReport(JsonConvert.DeserializeObject(written) as JObject);

            Assert.Equal(42, loaded.StudentID);
            Assert.Equal(17, loaded.Study.ID);
            Assert.Equal("Heat", loaded.Study.Label);
            // Block order survives the round trip: the text block comes first and the graph block
            // second, as in the list given to the study.
            Assert.Equal(new[] { BlockData.TYPE_TEXT, BlockData.TYPE_GRAPH }, loaded.Study.BlocksData.Select(b => b.Type));
            Assert.Equal("Heat flows from hot to cold", loaded.Study.BlocksData[0].Data[0]);
            Assert.Equal(new LocationOnCanvas(8, 5, 0, 2), loaded.Study.BlocksData[1].Location);
            // TryGetID returns a found flag together with the id, and the graph block was given id
            // 2.
            Assert.Equal((true, 2), loaded.Study.BlocksData[1].TryGetID());
            // Attachments are keyed by number, and key 1 still maps to the same file name after
            // the round trip.
            Assert.Equal("graph.png", loaded.Study.BlocksData[1].GetAttachments()[1]);
        }

        /// <summary>
        /// Records a measurement of the given values and waits until it is stored. Times are spaced
        /// 100 ms apart from start, so four values starting at 1000 get the times 1000, 1100, 1200
        /// and 1300. The repository and the measurement's identifier are returned so callers can
        /// read the values back.
        /// </summary>
        private static (DataRepository repository, string measurement) RecordMeasurement(long start, float[] values)
        {
            var repository = new GameObject("database").AddComponent<DataRepository>();
            var sensor = new SensorDataForWidget("temperature-1", "T", 0, false);
            // The identifier is built from index 0, the sensor and the start time. Reads and
            // exports later in these tests use this same identifier.
            var measurement = DataRepository.GetMeasurementIdentifier(0, sensor, start);
            var metadata = new MeasurementMetadata(measurement, "Temperature", "C", "Thermometer", -20, 120, 100, 0);
            // The indexed form of Select pairs each value with its position. 100L keeps the
            // arithmetic in long, since the times are Unix milliseconds.
            var times = new ConcurrentQueue<long>(values.Select((_, i) => start + 100L * i));
            var queue = new ConcurrentQueue<float>(values);

            // The save callback completes this task, and TrySetResult does nothing if the callback
            // is called a second time. WaitFor pumps frames until the task completes and fails the
            // assertion after its 10 s default.
            var saved = new TaskCompletionSource<bool>();
            repository.ScheduleValuesSave(metadata, times, queue, () => saved.TrySetResult(true));
            Assert.True(WaitFor(() => saved.Task.IsCompleted));
            return (repository, measurement);
        }

        /// <summary>
        /// Values stored through RecordMeasurement are loaded back with their times, and the
        /// session's latest time for the measurement is its last sample.
        /// </summary>
        [Fact]
        public void ASimulatedMeasurementIsWrittenToTheDatabaseAndReadBackForTheGraph()
        {
            // Start is set ten seconds before now. With four values 100 ms apart, the last one
            // lies at start + 300.
            var start = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000;
            var (repository, measurement) = RecordMeasurement(start, new[] { 20.5f, 21f, 21.5f, 23f });

            List<long> readTimes = null;
            List<float> readValues = null;
            var request = new DataRepository.LoadValuesRequestInfo(false, -1, measurement, false);
            // The callback receives five values, but only the times and the values are kept.
            repository.GetValuesForMeasurementWithConditionAsync(repository.CurrentSessionID, request,
                (times, values, _, _, _) =>
                {
                    readTimes = times;
                    readValues = values;
                }, -1);
            // The callback assigns readValues after readTimes, so once readValues is not null both
            // lists are set.
            Assert.True(WaitFor(() => readValues != null));

            Assert.Equal(new[] { 20.5f, 21f, 21.5f, 23f }, readValues);
            Assert.Equal(start, readTimes[0]);
            // A loaded graph takes its time span from the stored edges.
            var last = repository.GetMaxAvailableTimeInSession(repository.CurrentSessionID, measurement);
            Assert.True(WaitFor(() => last.IsCompleted));
            // Four samples at 0, 100, 200 and 300 ms after start give a latest time of start +
            // 300.
            Assert.Equal(start + 300, last.Result);
        }

        /// <summary>
        /// A stored measurement is exported as semicolon-separated lines of time and value into a
        /// chosen folder, and a second export of the same file writes nothing.
        /// </summary>
        [Fact]
        public void AMeasurementOfTheSessionIsExportedToCsv()
        {
            var start = DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000;
            var (repository, measurement) = RecordMeasurement(start, new[] { 5f, 7.25f });

            // Only the file description from the returned triple is needed for the export.
            var (file, _, _) = repository.CreateMeasurementFile(repository.CurrentSessionID, measurement);
            // The export is written into the test's folder, so Dispose removes it.
            var (written, csv) = repository.ExportToCSV(file, folder);

            Assert.True(written);
            Assert.Equal(folder, Path.GetDirectoryName(csv));
            var lines = File.ReadAllLines(csv);
            // Each line starts with the time, a semicolon and the value. The expression start +
            // 100 + ";7.25;" is evaluated left to right: the two numbers are added as longs first
            // and only then joined to the text. With start at 1000, the line must therefore begin
            // "1100;7.25;".
            Assert.Contains(lines, line => line.StartsWith(start + ";5;"));
            Assert.Contains(lines, line => line.StartsWith(start + 100 + ";7.25;"));
            // A second export of the same measurement keeps the file already written.
            Assert.False(repository.ExportToCSV(file, folder).Item1);
        }

        /// <summary>
        /// Builds a table cell. A TextMeshPro input field goes inside a holder that is wired before
        /// it wakes. The cell itself is added active and gets its holder and data afterwards
        /// through SetField. The text is set last, once all the parts are joined.
        /// </summary>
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

        /// <summary>
        /// Two cells feed the formula that multiplies them; a new number in a cell updates the
        /// result, and text that is not a number leaves the result unchanged.
        /// </summary>
        [Fact]
        public void AFormulaOfACustomTableIsComputedFromItsCells()
        {
            var length = NewCell("3");
            var width = NewCell("4.5");
            var cells = new List<Assets.Scripts.CL.UI.ITableCell> { length, width };
            // The formula names its cells cell0 and cell1, which follow the list's order: cell0 is
            // length and cell1 is width.
            var formula = new FormulaManager(new FormulaHolder("[cell0]*[cell1]", "cell0*cell1"), cells);
            float? result = null;
            formula.SetOnFormulaResultUpdatedAction(value => result = value);
            // The result action is set before the manager subscribes to the cells, so every change
            // from here on reaches result.
            formula.SubscribeToCellsChangingEvent();

            // Length 3 times the new width 5 gives 15. The earlier width of 4.5 is never asserted.
            SetText(width, "5");

            Assert.Equal(15f, result);
            // A cell that holds no number leaves the last result.
            SetText(length, "three");
            Assert.Equal(15f, result);
        }

        /// <summary>
        /// Reads the holder's private input field by reflection and writes its text. The formula's
        /// subscription reacts to this change in the assertions above. GetField asks
        /// InputFieldHolder itself, so the field must be declared on that type.
        /// </summary>
        private static void SetText(CustomRowElementGUI cell, string text)
        {
            var holder = cell.GetInputField();
            var field = (TMP_InputField)typeof(InputFieldHolder)
                .GetField("inputField", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(holder);
            field.text = text;
        }

        /// <summary>
        /// A workbook is built cell by cell, saved, reopened with the Open XML SDK, and its styles,
        /// text, merge range and formula are checked by cell reference.
        /// </summary>
        [Fact]
        public void AnExcelReportIsWrittenAndItsCellsReadBack()
        {
            // The workbook is written in the test's folder and reopened below.
            var path = Path.Combine(folder, "report.xlsx");
            var (document, workbookPart, worksheetPart) = OpenXmlConnector.CreateDocument(path);
            // The sheet gets a full grid of 48 cells, the count asserted below. The styles, text,
            // merge and formula that follow change cells of this grid.
            OpenXmlConnector.FillWorksheetWithCells(6, 8, worksheetPart);
            OpenXmlConnector.SetColumnWidth(worksheetPart, 8);
            var merged = OpenXmlConnector.CreateMergeCellList(worksheetPart);
            // A 3 by 2 block at (1, 1): its frame corners, its edges, and its text.
            OpenXmlConnector.SetBackgroundForCellRect(1, 1, 1, 1, worksheetPart, ExcelStyle.BlockNW);
            // Zero-based coordinates map to Excel references one column and one row further on:
            // (1, 1) is B2, (2, 1) is C2 and (3, 1) is D2.
            OpenXmlConnector.SetBackgroundForCellRect(2, 1, 1, 1, worksheetPart, ExcelStyle.BlockN);
            OpenXmlConnector.SetBackgroundForCellRect(3, 1, 1, 1, worksheetPart, ExcelStyle.BlockNE);
            // From (1, 2), a width of 3 and a height of 1 covers B3 to D3, so C3 gets the bottom
            // edge style.
            OpenXmlConnector.SetBackgroundForCellRect(1, 2, 3, 1, worksheetPart, ExcelStyle.BlockS);
            OpenXmlConnector.SetCellText("Boiling point", 1, 1, worksheetPart);
            // Merging from (1, 1) with a width of 3 and a height of 2 gives the range B2:D3
            // checked below.
            OpenXmlConnector.MergeCells(1, 1, 3, 2, merged);
            // Column 5 and row 4 give F5. The display text passed beside the formula is not
            // asserted.
            OpenXmlConnector.SetFormulaToCell("HYPERLINK(\"clip.mp4\", \"clip.mp4\")", "clip.mp4", 5, 4, worksheetPart);
            OpenXmlConnector.SaveDocument(document, workbookPart);

            // Opened read-only inside using, so the package is closed before Dispose deletes the
            // folder.
            using (var read = SpreadsheetDocument.Open(path, false))
            {
                var sheet = read.WorkbookPart.WorksheetParts.Single().Worksheet;
                // ToDictionary throws on a repeated reference, so the test also fails if any cell
                // was written twice.
                var cells = sheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
                Assert.Equal(48, cells.Count);
                Assert.Equal((uint)ExcelStyle.BlockNW, cells["B2"].StyleIndex.Value);
                Assert.Equal((uint)ExcelStyle.BlockNE, cells["D2"].StyleIndex.Value);
                Assert.Equal((uint)ExcelStyle.BlockS, cells["C3"].StyleIndex.Value);
                // A1 was never styled, so it carries no style index at all.
                Assert.Null(cells["A1"].StyleIndex);
                Assert.Equal("Boiling point", cells["B2"].InnerText);
                Assert.Equal("B2:D3", sheet.Descendants<MergeCell>().Single().Reference.Value);
                Assert.Equal("HYPERLINK(\"clip.mp4\", \"clip.mp4\")", cells["F5"].CellFormula.Text);
                // The style sheet holds a cell format at every index the report uses.
                var formats = read.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ToList();
                // The list of formats must be longer than SubBlock's index. The frame corner's
                // format must point at a border other than index 0.
                Assert.True(formats.Count > (int)ExcelStyle.SubBlock);
                Assert.True(formats[(int)ExcelStyle.BlockNW].BorderId.Value > 0);
            }
        }

        /// <summary>
        /// The search filter matches the typed text against each entry's name; an empty search
        /// returns the input list itself.
        /// </summary>
        [Fact]
        public void PupilsAreFilteredByTheTextSearchedInTheReportFilter()
        {
            var inputField = new GameObject("search").AddComponent<TMP_InputField>();
            // The search's input field is wired before the filter wakes.
            var search = NewComponent<SearchReportDataFilter>(("inputField", inputField));
            var pupils = new List<ReportFilterData>
            {
                new ReportFilterData("1", "Anna Petrova", ReportsFilters.Pupil),
                new ReportFilterData("2", "Boris Annenkov", ReportsFilters.Pupil),
                new ReportFilterData("3", "Oleg Sidorov", ReportsFilters.Pupil)
            };

            // Upper-case "ANN" keeps the first two pupils and drops the third. One match is at the
            // start of the full name and the other at the start of the surname. Matching therefore
            // ignores case and looks past the start of the text.
            inputField.text = "ANN";
            Assert.Equal(new[] { "1", "2" }, search.GetDataFilteredBySearch(pupils).Select(p => p.Id));
            // An empty search keeps every pupil.
            inputField.text = "";
            // Assert.Same checks that the very list passed in comes back, not a copy of it.
            Assert.Same(pupils, search.GetDataFilteredBySearch(pupils));
        }

        /// <summary>
        /// A report list shown for a study request gets one entry per report, and its label carries
        /// the pupil's name and the report time.
        /// </summary>
        [Fact]
        public void TheReportsOfAStudyListedForTheFirstTimeNameTheirPupils()
        {
            using var world = new StartWorld();
            world.Singletons();
            // The list view gets an empty list of elements, an entry model to copy, and a parent
            // transform for the copies.
            var list = StartWorld.Wired<ReportListView>("reports", null, ("viewElements", new List<ReportEntryGUI>()),
                ("model", StartWorld.Wired<ReportEntryGUI>("entry", null)), ("parentTransform", new GameObject("list").transform));
            var controller = StartWorld.Wired<ReportListController>("report list", null, ("reportList", list),
                ("label", new GameObject("header").AddComponent<TextMeshProUGUI>()));
            // The response holds a student, a study, a name and a time. The name and time are what
            // the entry shows.
            var report = new ReportResponseData(JObject.Parse("{\"student\":42,\"research\":17,\"name\":\"Anna\",\"time\":\"2024-03-01T10:00:00\"}"));

            // Filtered by the study only: the pupil's name is shown, the study is named in the header.
            controller.SetReportHeaderAndShowReportList(new CloudReportRequest(17, 0, 7, 0, 100), new[] { report });

            // The label field is declared on the generic base ViewElementGUI<ReportResponseData>,
            // so it is looked up on that closed type. Single also checks that one report made
            // exactly one element.
            var text = (TMP_Text)typeof(Assets.Scripts.CL.ListViews.ViewElementGUI<ReportResponseData>)
                .GetField("labelText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(list.ViewElements.Single());
            // The entry's label is the pupil's name, a space, and the report's time as the
            // response holds it.
            Assert.Equal("Anna " + report.time, text.text);
        }

        /// <summary>
        /// The lab canvas as its scene holds it: a grid rect, its scrolled content and the
        /// auto-scroller, the blocks' root, and the table of contents the blocks update.
        /// </summary>
        internal static CanvasCL NewLabCanvas()
        {
            // A singleton of an earlier test's (destroyed) scene would refuse the new one.
            typeof(global::CL.UI.CanvasContent.CanvasContentController).GetProperty("Instance").SetValue(null, null);
            // The same holds for these two statics, which are cleared by plain assignment.
            CommandController.Instance = null;
            Reporter.Instance = null;
            NewComponent<WindowFrameController>();
            // One entry of the table of contents: a page folder with its header and its (here empty) list.
            var folderView = NewComponent<global::CL.UI.CanvasContent.MultiFolderView>(("viewElements", new List<global::CL.UI.CanvasContent.SingleFolder>()));
            var header = NewComponent<global::CL.UI.CanvasContent.HeaderOfFolder>(("folderText", new GameObject("label").AddComponent<TextMeshProUGUI>()));
            // The folder's opener button is an extended button with an empty updaters list, like
            // every extended button built in these tests.
            var folder = NewComponent<global::CL.UI.CanvasContent.MultiFolder>(("view", folderView), ("header", header),
                ("blocksHolder", new GameObject("holder")), ("folderOpenerImg", new GameObject("arrow").AddComponent<RectTransform>()),
                ("folderOpenerButton", NewComponent<ButtonWithExtendedGUIUpdate>(("tabButton", new GameObject("open").AddComponent<Button>()),
                    ("tabButtonUpdaters", new List<ButtonUpdater>()))));
            // This entry is the model the content view copies for each block listed in the table
            // of contents.
            var entry = NewComponent<global::CL.UI.CanvasContent.BlockOnContentGUI>(("multiFolder", folder), ("model", new GameObject("entry")));
            var list = new GameObject("list").transform;
            // The contents controller is built after its content view, model, setter and
            // paginators exist, so all of them are in place when it wakes.
            NewComponent<global::CL.UI.CanvasContent.CanvasContentController>(
                ("contentView", NewComponent<global::CL.UI.CanvasContent.ContentView>(("viewElements", new List<global::CL.UI.CanvasContent.BlockOnContentGUI>()),
                    ("model", entry), ("parentTransform", list),
                    ("viewElementsSetter", NewComponent<ViewElementsSetterUnderParent>(("parentContent", list))))),
                ("contentViewHolder", new GameObject("contents holder")),
                ("editModeContentViewFence", new GameObject("fence").AddComponent<RectTransform>()),
                ("contentBackgroundImageRect", new GameObject("background").AddComponent<RectTransform>()),
                ("paginator", new GameObject("paginator").AddComponent<global::CL.UI.UIMechanics.TransformPaginator>()),
                ("paginatorForPages", new GameObject("pages paginator").AddComponent<global::CL.UI.UIMechanics.TransformPaginator>()),
                ("contentOnlyPagesView", NewComponent<global::CL.UI.CanvasContent.ContentOnlyPagesView>(("viewElements", new List<global::CL.UI.CanvasContent.PageOnContentGUI>()))),
                ("arrowButton", NewComponent<ButtonWithExtendedGUIUpdate>(("tabButton", new GameObject("arrow").AddComponent<Button>()),
                    ("tabButtonUpdaters", new List<ButtonUpdater>()))));
            // The grid rect is given a size of 1000 by 800.
            var rect = new GameObject("canvas").AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(1000, 800);
            var content = new GameObject("content").AddComponent<RectTransform>();
            var scrollRect = new GameObject("scroll").AddComponent<ScrollRect>();
            var scroller = NewComponent<AutoScroller>(("rect", rect), ("scrollRect", scrollRect), ("contentRect", content),
                ("canvas", new GameObject("main canvas").AddComponent<Canvas>()));
            // The auto-scroller runs only while a block is dragged.
            scroller.enabled = false;
            // CanvasCL is created last, after its rect, scroll parts and scroller, so it wakes
            // with all of them joined.
            return NewComponent<CanvasCL>(("blocksRoot", new GameObject("blocks").transform), ("rect", rect),
                ("scrollingContent", content), ("scrollRect", scrollRect), ("autoScroller", scroller));
        }

        /// <summary>
        /// Adds the three parts every block gets: a toolbar activator, a highlight image and its
        /// own rect transform. The caller's fields come after these and are set in order, so a
        /// caller passing one of the same names replaces the default.
        /// </summary>
        internal static T NewBlock<T>(params (string field, object value)[] fields) where T : Block
        {
            var all = new List<(string, object)>
            {
                ("toolbarActivator", new GameObject("toolbar").AddComponent<global::CL.UI.BlockToolbar.ToolbarActivator>()),
                ("highlightImage", new GameObject("highlight").AddComponent<Image>()),
                ("ownRectTransform", new GameObject("rect").AddComponent<RectTransform>())
            };
            all.AddRange(fields);
            return NewComponent<T>(all.ToArray());
        }

        /// <summary>
        /// A pupil's report of a study whose picture blocks show pictures of the library, saved as a .clrep; its path.
        /// </summary>
        private static string PupilsReport(params string[] pictureNames)
        {
            // The parts that report writing uses are set up first: the loading window, the
            // connection status and an initialised Reporter. The canvas and its study follow.
            StartWorld.LoadingWindow();
            NewComponent<ConnectionStatus>();
            NewComponent<Reporter>().Init();
            var canvas = NewLabCanvas();
            canvas.SetStudyOnField(new Study(17, "Leaves", "A study of leaves", "", new List<BlockData>(), new HashSet<string>(), new HashSet<string>(),
                new HashSet<string>(), new HashSet<string>(), RejectReason.Empty()));

            // Picture blocks as loaded from a study; the pupil chooses a picture of the library for each.
            NewComponent<ValidationBrokenFiles>();
            // The picture library starts from an empty JSON object.
            var pictures = NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            for (int i = 0; i < pictureNames.Length; i++)
            {
                string name = pictureNames[i];
                // Ids start at 3, so "leaf.png" gets 3 and a second picture gets 4. The id is also
                // the last byte of the file written, so no two pictures have the same content.
                int id = 3 + i;
                File.WriteAllBytes(pictures.PathToCustomFile(name), new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, (byte)id });
                var block = NewBlock<MediaBlock>(("showInReport", ShowInReport.Show), ("image", new GameObject("image").AddComponent<Image>()),
                    ("imageObjects", new GameObject("image objects")), ("videoObjects", new GameObject("video objects")),
                    ("audioObjects", new GameObject("audio objects")),
                    ("watermarksSwitcher", NewComponent<WatermarksSwitcher>(("pupilModeWatermark", new GameObject("pupil").AddComponent<Image>()),
                        ("teacherModeWatermark", new GameObject("teacher").AddComponent<Image>()))));
                // Each block's data has a last location value that grows by 4 with every block.
                var blockData = new BlockData(new List<string>(), "media", new LocationOnCanvas(6, 4, 0, 4 * i), id, new Dictionary<int, string>());
                // The configuring task must already have finished when the call returns, because
                // the test does not wait on it.
                Assert.True(canvas.CreateAndConfigureBlock(block, blockData, "Picture", 17).IsCompletedSuccessfully);
                block.SetID(id);
                // The chosen sprite is a blank 2 by 2 texture. What the report keeps, as the
                // reading tests show, is the picture's name.
                block.OnImageChosenFromLibrary(name, Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero));
            }

            // The report is written for student 42, the id the tests read back.
            FileReporter.CreateReport(42);
            // Reports are named as the reports folder path with the report's name appended.
            var reports = Reporter.PATH_TO_SAVED_REPORTS;
            string archive = null;
            // The reports folder is taken as the directory of the prefix with a name appended. The
            // lambda stores the first file there that begins with the prefix and ends in the
            // archive extension. The wait also needs the loading window to have closed.
            Assert.True(WaitFor(() => (archive = Directory.GetFiles(Path.GetDirectoryName(reports + "x"))
                .FirstOrDefault(f => f.StartsWith(reports) && f.EndsWith(FileReporter.REPORT_ARCHIVE_EXTENSION))) != null
                && !LoadingProgress.isOn));
            return archive;
        }

        /// <summary>
        /// The archive holds the report JSON at its root and each chosen picture. The loose report
        /// is deleted once it is zipped.
        /// </summary>
        [Fact]
        public void APupilsReportWithAPictureIsZippedAndItsEntriesReadBack()
        {
            using var world = new StartWorld();
            world.Singletons();

            var archive = PupilsReport("leaf.png");

            var reports = Reporter.PATH_TO_SAVED_REPORTS;
            var picture = UnityEngine.Object.FindObjectOfType<PictureRepository>().PathToCustomFile("leaf.png");
            // The archive path is the prefix, then the report name, then the extension. Cutting
            // the prefix's length from the start and the extension's length from the end leaves
            // the report name.
            var reportName = archive.Substring(reports.Length, archive.Length - reports.Length - FileReporter.REPORT_ARCHIVE_EXTENSION.Length);
            using (var zip = Ionic.Zip.ZipFile.Read(archive))
            {
                // The archive has two entries: the report itself and the one picture.
                Assert.Equal(2, zip.Count);
                // At the archive's root, under the name FileReportGetter opens once it is unpacked.
                var reportEntry = zip[reportName + FileReporter.REPORT_SINGLE_FILE_EXTENSION];
                using var reader = new StreamReader(reportEntry.OpenReader());
                var report = new FileReport(JsonConvert.DeserializeObject(reader.ReadToEnd()) as JObject);
                Assert.Equal(42, report.StudentID);
                Assert.Equal("Leaves", report.Study.Label);
                Assert.Equal("leaf.png", report.Study.BlocksData.Single().Data.Single());
                using var image = new MemoryStream();
                // The picture is found by the end of its entry name, so the folder it sits in
                // inside the archive does not matter.
                zip.Entries.Single(e => e.FileName.EndsWith("leaf.png")).Extract(image);
                Assert.Equal(File.ReadAllBytes(picture), image.ToArray());
            }
            // The loose report is removed once zipped; the pupil's picture stays where it was.
            Assert.False(File.Exists(reports + reportName + FileReporter.REPORT_SINGLE_FILE_EXTENSION));
            Assert.True(File.Exists(picture));
        }

        /// <summary>
        /// A pupil's archive with two pictures is opened in a separate teacher's world, and both
        /// picture blocks end up showing their files.
        /// </summary>
        [Fact]
        public void AReportWithTwoPicturesWrittenByAPupilShowsBothPicturesToTheTeacher()
        {
            string copied;
            // The pupil's world is disposed before the teacher's is built, so the teacher's lab
            // shares no objects with the pupil's.
            using (var pupil = new StartWorld())
            {
                pupil.Singletons();
                var archive = PupilsReport("leaf.png", "bark.png");
                // The archive is copied into the test's own folder while the pupil's world is
                // still open.
                copied = Path.Combine(folder, Path.GetFileName(archive));
                File.Copy(archive, copied);
            }

            // The teacher's machine: a fresh data folder; the pictures are only in the .clrep.
            using var teacher = new StartWorld();
            var reports = TeachersReports(teacher, out _);
            // The file browser's next answer is the copied archive, which ChooseFileReport then
            // opens.
            global::SFB.StandaloneFileBrowser.NextPaths = new[] { copied };
            reports.ChooseFileReport();

            string[] shown = null;
            // Collects the file names of the media blocks that show a file, sorted. The wait ends
            // once two are shown, and the sort fixes their order for the comparison.
            Assert.True(WaitFor(() => (shown = UnityEngine.Object.FindObjectsOfType<MediaBlock>().Select(b => b.GetFilePath())
                .Where(p => !string.IsNullOrEmpty(p)).Select(Path.GetFileName).OrderBy(p => p).ToArray()).Length == 2));
            Assert.Equal(new[] { "bark.png", "leaf.png" }, shown);
        }

        [Fact]
        public void AReportFileRenamedWithADotInItsNameIsShownToTheTeacher()
        {
            // With no synchronization context, awaited work resumes on the thread pool rather than
            // on xUnit's context.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var teacher = new StartWorld();
            var reports = TeachersReports(teacher, out var name);
            // A report without pictures, saved by the pupil as one file and renamed on the way.
            var report = Path.Combine(folder, "Anna.Leaves" + FileReporter.REPORT_SINGLE_FILE_EXTENSION);
            File.WriteAllText(report, JsonConvert.SerializeObject(new FileReport(new Study(17, "Leaves", "A study of leaves", "", new List<BlockData>(),
                new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), new HashSet<string>(), RejectReason.Empty()), 42)));
            global::SFB.StandaloneFileBrowser.NextPaths = new[] { report };

            reports.ChooseFileReport();

            // The study's name appearing in the lab shows the report was opened. The wait is cut
            // to 3 s.
            Assert.True(WaitFor(() => name.NameOfCurrentStudy == "Leaves", 3000));
        }

        /// <summary>
        /// The teacher's lab that opens a pupil's report file: its canvas, study name, blocks and report controller.
        /// </summary>
        private static ReportController TeachersReports(StartWorld teacher, out global::CL.UI.ActiveStudyNameController name)
        {
            // Builds the teacher's lab around the lab canvas. The canvas's study-name and
            // visibility controllers are set after it has woken.
            teacher.Singletons();
            StartWorld.LoadingWindow();
            var labCanvas = NewLabCanvas();
            // The visibility controller gets an empty list for every mode's objects and edit
            // buttons.
            SetField(labCanvas, "visibilityController", StartWorld.Wired<MainWindowVisibilityController>("visibility", null,
                ("editModeObjects", new List<GameObject>()), ("playModeObjects", new List<GameObject>()), ("reportModeObjects", new List<GameObject>()),
                ("demoModeObjects", new List<GameObject>()), ("editModeButtonsWithGUIUpdates", new List<ButtonWithExtendedGUIUpdate>())));
            name = StartWorld.Wired<global::CL.UI.ActiveStudyNameController>("name", null, ("studyNameInputFields", new TMP_InputField[0]));
            SetField(labCanvas, "activeStudyNameController", name);
            // The scroll rect found here gets a vertical scrollbar.
            UnityEngine.Object.FindObjectOfType<ScrollRect>().verticalScrollbar = new GameObject("scrollbar").AddComponent<Scrollbar>();
            // No DLC study repositories are set up: the controllers dictionary is empty.
            NewComponent<ClDlcRepositoryContainer>().controllers = new Dictionary<string, DlcStudyRepository>();
            NewComponent<ValidationBrokenFiles>();
            NewComponent<PictureRepository>(("_textAsset", new TextAsset("{}")));
            new GameObject("database").AddComponent<DataRepository>();
            NewComponent<FileExplorerManager>();
            NewComponent<BlockClickManager>();
            // The entry screen's tabs are built in enum order, as in the entry screen test.
            var tabs = ((EnterWindowTabButtonsType[])Enum.GetValues(typeof(EnterWindowTabButtonsType))).Select(t => NewEnterWindowTab(t).tab).ToList();
            NewComponent<EnterWindowTabsManager>(("enterWindow", new GameObject("enter window")), ("laboratoryModeButton", tabs[0]),
                ("projectWorkButton", tabs[1]), ("pupilsReportsButton", tabs[2]), ("demoModeButton", tabs[3]), ("helpButton", tabs[4]));
            NewComponent<StudyRebuilder>(("textPrefab", StartWorld.Wired<TextComponents>("text", null)),
                ("mediaPrefab", StartWorld.Wired<MediaComponents>("media", null)));
            StartWorld.Wired<SoundResourceLoader>("sounds", null);
            // The report controller of an earlier test's (destroyed) scene would refuse the new one.
            typeof(ReportController).GetProperty(nameof(ReportController.Instance)).SetValue(null, null);
            // The report controller is built last, once every part it works with exists.
            return StartWorld.Wired<ReportController>("reports", null);
        }

        /// <summary>
        /// A move committed through MoveBlockCommand is undone with Ctrl+Z and redone with Ctrl+Y,
        /// and the cell grid and pixel rect follow each step.
        /// </summary>
        [Fact]
        public void ABlockMovedOnTheCanvasIsUndoneAndRedoneByTheKeys()
        {
            using var world = new Game.Tests.Start.StartWorld();
            world.Singletons();
            var canvas = NewLabCanvas();
            NewComponent<CommandController>();
            // The static Mode is saved here and put back in the finally block, so the edit mode
            // set below does not leak into later tests.
            var mode = CanvasCL.Mode;
            // The canvas is in edit mode, as entering the study editor leaves it.
            typeof(CanvasCL).GetProperty(nameof(CanvasCL.Mode)).SetValue(null, new EditMode(ModeIntention.Edit_ContentCreation));
            try
            {
                var study = new Study(5, "Pages", "", "", new List<BlockData>(), new HashSet<string>(), new HashSet<string>(),
                    new HashSet<string>(), new HashSet<string>(), RejectReason.Empty());
                canvas.SetStudyOnField(study);
                // Two page-end blocks with ids 1 and 2 are configured on study 5 from the same
                // location data. Each must finish configuring at once.
                var blocks = new[] { 1, 2 }.Select(id =>
                {
                    var block = NewBlock<EndPageBlock>(("currentPageText", new GameObject("page").AddComponent<TextMeshProUGUI>()));
                    var data = new BlockData(new List<string>(), "endpage", new LocationOnCanvas(10, EndPageBlock.HEIGHT, 0, 0), id,
                        new Dictionary<int, string>());
                    var loaded = canvas.CreateAndConfigureBlock(block, data, "Page end", 5);
                    Assert.True(loaded.IsCompletedSuccessfully, loaded.Exception?.ToString());
                    block.SetID(id);
                    return block;
                }).ToList();
                var cells = canvas.CurrentCellField;
                // blocks[1]'s position after configuring is where the move starts.
                var start = blocks[1].Location.Position;

                // A drag that ends four rows lower, as the dragger commits it.
                MoveBlockCommand.Execute(() => blocks[1].OnMoved(new Vector2Int(0, -4)));
                // One frame lets the move settle before the position is read.
                EngineLoop.Frame();
                var moved = start + new Vector2Int(0, 4);
                Assert.Equal(moved, blocks[1].Location.Position);
                // The cell grid is indexed by row first and then column, and the block's new
                // top-left cell now holds it.
                Assert.Same(blocks[1], cells.GetWidgetCells()[moved.y][moved.x].Widget);

                PressWithLeftControl(KeyCode.Z);
                Assert.Equal(start, blocks[1].Location.Position);
                Assert.Same(blocks[1], cells.GetWidgetCells()[start.y][start.x].Widget);
                // The moved block covered rows moved.y to moved.y + HEIGHT - 1. After the undo,
                // that last row is free again.
                Assert.True(cells.GetWidgetCells()[moved.y + EndPageBlock.HEIGHT - 1][moved.x].IsFree);

                PressWithLeftControl(KeyCode.Y);
                Assert.Equal(moved, blocks[1].Location.Position);
                Assert.Same(blocks[1], cells.GetWidgetCells()[moved.y][moved.x].Widget);
                // On redo, the block's rect is put at the pixel position its cells convert to.
                Assert.Equal(cells.CellsToPixels(moved, CellField.ToPixelConversionType.BlockPositionAbsolute),
                    blocks[1].WidgetRect.anchoredPosition);
                // The other block stays at (0, 0) through the move, the undo and the redo.
                Assert.Equal(new Vector2Int(0, 0), blocks[0].Location.Position);
            }
            finally
            {
                typeof(CanvasCL).GetProperty(nameof(CanvasCL.Mode)).SetValue(null, mode);
            }
        }

        /// <summary>
        /// A block's activation handler that woke before the block's components handed it the block
        /// still makes the block the chosen one when the block is clicked.
        /// </summary>
        [Fact]
        public void AClickedBlockIsChosenThoughItsHandlerWokeFirst()
        {
            using var world = new Game.Tests.Start.StartWorld();
            world.Singletons();
            var canvas = NewLabCanvas();
            NewComponent<BlockClickManager>();
            StartWorld.Wired<ToolsTabController>("tools", null);
            StartWorld.Wired<global::CL.UI.BlockToolbar.BlockToolbar>("block toolbar", null);
            canvas.SetStudyOnField(new Study(5, "Pages", "", "", new List<BlockData>(), new HashSet<string>(), new HashSet<string>(),
                new HashSet<string>(), new HashSet<string>(), RejectReason.Empty()));
            // The handler is given no binder objects and wakes before any block exists.
            var handler = NewComponent<ActivationHandler>(("binderRealisatorsObj", new GameObject[0]));
            var block = NewBlock<EndPageBlock>(("currentPageText", new GameObject("page").AddComponent<TextMeshProUGUI>()),
                ("blockActivationHandler", handler), ("moverImageUpdater", StartWorld.Wired<ImageColorUpdater>("mover", null)));
            var data = new BlockData(new List<string>(), "endpage", new LocationOnCanvas(10, EndPageBlock.HEIGHT, 0, 0), 1,
                new Dictionary<int, string>());
            Assert.True(canvas.CreateAndConfigureBlock(block, data, "Page end", 5).IsCompletedSuccessfully);
            block.SetID(1);
            // The components hand the handler its block only now, after the handler has woken.
            NewComponent<EndPageComponents>(("activationHandler", handler), ("block", block));

            // A left click on the handler is the block's click.
            handler.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });

            // The chosen block's handler is switched off, so further clicks are not a new choice.
            Assert.False(handler.GetStateOfHandler());
        }

        [Fact]
        public void AColourClickedInTheGraphsColourPanelReachesTheGraph()
        {
            var button = new GameObject("colour button").AddComponent<Button>();
            var image = new GameObject("colour").AddComponent<Image>();
            image.color = UnityEngine.Color.red;
            // The holder's button and image are wired before it wakes, and the panel is given this
            // one holder.
            var holder = NewComponent<global::CL.UI.ColorHolder>(("holderButton", button), ("holderImage", image));
            var panel = NewComponent<ColorComponentConfiguration>(("colorHolders", new[] { holder }));
            // The graph's buttons join the panel after it woke up, as GraphButtons does.
            UnityEngine.Color? chosen = null;
            panel.OnColorChose += color => chosen = color;

            // Invoking onClick runs what a click would. The event carries the holder image's
            // colour, red.
            button.onClick.Invoke();

            Assert.Equal(UnityEngine.Color.red, chosen);
        }

        [Fact]
        public void TheCursorImageFrozenIsNotFreeAndUnfrozenIsFreeAgain()
        {
            var freezer = NewComponent<global::CL.UI.NclCursorFreezer>();

            // Freezing marks the cursor as not free, and unfreezing clears that again.
            freezer.FreezeCursorImage();
            Assert.False(freezer.IsCursorFree);

            freezer.UnfreezeCursorImage();
            Assert.True(freezer.IsCursorFree);
        }

        [Fact]
        public void ASensorPutOnAGraphAfterTheSettingsSwitchIsTurnedToNotSlopedIsDrawnNotSloped()
        {
            // The graph's loads run on the engine's thread, as in the game: xunit does not wait on those still pending at the end.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            world.Singletons();
            // The graph lab is built before the settings panel, whose slope switch the graph
            // reads.
            NewGraphLab();

            // The settings panel's slope switch, its toggle joined to the panel as the scene joins it.
            var toggle = new GameObject("slope toggle").AddComponent<Toggle>();
            var panel = StartWorld.Wired<SettingsPanelNCL>("settings", null, ("slopeToggle", NewComponent<SlideToggleTwoOptions>(("toggle", toggle),
                ("firstOptionLabel", new GameObject("first option").AddComponent<Image>()), ("secondOptionLabel", new GameObject("second option").AddComponent<Image>()))));
            // The toggle's listener is added here, joining the switch to the panel.
            toggle.onValueChanged.AddListener(panel.OnSlopedToggleChanged);
            // A left click flips the toggle and fires onValueChanged, which reaches the panel.
            toggle.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });

            // A recorded sensor's measurement put on a stream graph.
            var (_, renderer) = NewStreamGraphWithAMeasurement();

            // The graph is built after the switch was turned, so its curve takes the setting when
            // the measurement is put on.
            Assert.False(renderer.IsSloped);
        }

        [Fact]
        public void ASoundSensorsSavedOscilloscopeSettingsWriteTheirPacketSize()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            world.Singletons();
            StartWorld.LoadingWindow();
            // A sound sensor in oscilloscope mode as the device reports it: 20000 Hz, packets of 1000.
            var sensor = new GarvoTro.SDKSensor(GarvoTro.GarvoTroApi.GarvoTroDeviceType.Serial, 0, new GarvoTro.GarvoTroSensorState().SdkConnector,
                System.Threading.CancellationToken.None, _ => { });
            // The sensor's parameters are set straight from the device's JSON answer, with
            // frequency 20000 and packet size 1000.
            SetField(sensor, "sdkParams", new GarvoTro.SDKParams("{\"id\":\"M501\",\"params\":[" +
                "{\"id\":\"NoiseLevel\",\"value\":\"0\",\"readonly\":false,\"valueList\":[\"0\",\"1\"]}," +
                "{\"id\":\"MinFreq\",\"value\":\"10\",\"readonly\":true},{\"id\":\"MaxFreq\",\"value\":\"50000\",\"readonly\":true}," +
                "{\"id\":\"Freq\",\"value\":\"20000\",\"readonly\":false},{\"id\":\"PacketSize\",\"value\":\"1000\",\"readonly\":false}]}"));
            var sent = new ConcurrentQueue<string>();
            // The threaded log event can be raised from any thread, hence the concurrent queue.
            // Only messages starting with the parameter-setting text are kept.
            Application.LogCallback listener = (message, _, _) =>
            {
                if (message.StartsWith("Gonna set parameters"))
                    sent.Enqueue(message);
            };
            Application.logMessageReceivedThreaded += listener;
            try
            {
                // The page's saved settings: the same frequency, packets of 500.
                SoundSensorConfigWindow.SetParametersFromPreferencesAndLaunch(sensor,
                    new SoundSensorPreferenceOnPage("1", true, "20000", "500"));

                Assert.True(WaitFor(() => !sent.IsEmpty, 3000));
                // Single requires exactly one such message. Its packet size is 500 from the page's
                // settings, replacing the device's 1000.
                Assert.Contains("{\"id\":\"PacketSize\",\"value\":\"500\"", sent.Single());
                Assert.True(WaitFor(() => !LoadingProgress.isOn));
            }
            finally
            {
                // The log event is static, so the listener is removed here even when an assertion
                // fails.
                Application.logMessageReceivedThreaded -= listener;
            }
        }

        [Fact]
        public void ASoundSensorPutOnAStreamGraphJoinsTheSensorAlreadyOnIt()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            // The sensors connect once the lab's sensor-to-graph link has started.
            world.Singletons();
            NewComponent<SensorGraphConnector>();
            // One frame lets the connector start before the sensors are connected.
            EngineLoop.Frame();
            // Two hardware sensors on different ports, with ids 77 and 88, are the ones the graph
            // is given below.
            SensorsController.ManagedInstance.SetConnectedSensor(Sensors.SensorsControllerTests.HardwareSensor(SensorType.Temperature, "77", "COM4", "T101"));
            SensorsController.ManagedInstance.SetConnectedSensor(Sensors.SensorsControllerTests.HardwareSensor(SensorType.Sound, "88", "COM3"));
            try
            {
                var components = NewGraphComponents(world);
                // A measurement database must exist when the live sensors are put on the graph.
                new GameObject("database").AddComponent<DataRepository>();
                // A temperature sensor put on the graph first makes it a stream graph.
                components.TryAttachLiveSensor(new SensorDataForWidget("77", 0));

                // Then a sound sensor measuring the noise level (not in oscilloscope mode).
                components.TryAttachLiveSensor(new SensorDataForWidget("88", 0));

                // Both sensors end up with a curve of their own on the same graph.
                Assert.Equal(2, components.GetSensorFunctionality().RealGraphRenderers.Count());
            }
            finally
            {
                // Reading is stopped in finally, whatever the assertions did.
                SensorsController.ManagedInstance.HardStopReading();
            }
        }

        /// <summary>
        /// The lab a graph is shown in: the loading window, the lab canvas, the CL settings and the
        /// sensors' standard preferences, read from the program's data folder.
        /// </summary>
        private static void NewGraphLab()
        {
            StartWorld.LoadingWindow();
            // mainCanvas is set after the lab canvas has woken.
            SetField(NewLabCanvas(), "mainCanvas", new GameObject("main canvas").AddComponent<Canvas>());
            NewComponent<SettingsNCL>();
            // The preferences file is written with an empty list before the holder is created, so
            // the holder finds it when it wakes.
            File.WriteAllText(Application.dataPath + "\\Data\\sensorPreferences.json", "[]");
            NewComponent<GraphStandardPreferencesHolder>();
        }

        /// <summary>
        /// A graph block's buttons as its prefab holds them: each with its image, and the tab buttons
        /// with an empty list of updaters.
        /// </summary>
        private static void WireButtons(GameObject block)
        {
            // Inactive children are included, since the block is still inactive when this runs.
            // Each Button gets an Image added on its own object as its image.
            foreach (var button in block.GetComponentsInChildren<Button>(true))
            {
                button.image = button.gameObject.AddComponent<Image>();
            }
            foreach (var button in block.GetComponentsInChildren<ButtonWithExtendedGUIUpdate>(true))
            {
                SetField(button, "tabButtonUpdaters", new List<ButtonUpdater>());
            }
        }

        /// <summary>
        /// A stream graph as its block enables it, its buttons with their images, showing a recorded measurement; its block
        /// and its curve.
        /// </summary>
        private static (GameObject block, GraphRendererBase renderer) NewStreamGraphWithAMeasurement()
        {
            // The block stays inactive until EarlyInit has joined the graph to its window.
            var block = new GameObject("graph block");
            block.SetActive(false);
            var window = StartWorld.Wired<GraphWindowController>("window", block.transform, 4);
            // The range dropdown is wired with its millisecond options before it wakes.
            var graph = StartWorld.Wired<GraphFunctionalityStream>("stream", block.transform, 4,
                ("abscissaRangeSetter", StartWorld.Wired<global::CL.GraphRendering.VisualGraphTools.WindowBackgroundTools.AbscissaRangeDropdownHandler>("range", block.transform,
                    ("msOptions", new List<int> { 10000, -1, -2 }))));
            WireButtons(block);
            // EarlyInit runs before activation and Init after it.
            graph.EarlyInit(window, () => -1);
            block.SetActive(true);
            graph.Init(_ => false, _ => { }, new LockedPreferencesOnGraph());

            var (repository, measurement) = RecordMeasurement(DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000, new[] { 20f, 22f, 21f });
            var (_, metadata) = repository.TryGetMetadataForMeasurement(repository.CurrentSessionID, measurement);
            // The measurement is attached from the metadata of the session it was recorded in.
            var attached = graph.AttachLoadedMeasurement(new LoadedMeasurementInfoData(metadata, repository.CurrentSessionID));
            // The attaching task must already be complete; on failure, its exception becomes the
            // assertion message.
            Assert.True(attached.IsCompletedSuccessfully, attached.Exception?.ToString());
            var renderer = graph.RealGraphRenderers.Single();
            // The single curve is only returned once its data has been loaded.
            Assert.True(WaitFor(() => !renderer.IsEmpty));
            return (block, renderer);
        }

        [Fact]
        public void ADecimalTypedAsTheGraphsLowerBoundSetsItsVerticalRange()
        {
            // The graph's loads run on the engine's thread, as in the game: xunit does not wait on those still pending at the end.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            world.Singletons();
            NewGraphLab();
            var (block, renderer) = NewStreamGraphWithAMeasurement();

            // The user types 2.5 into the lower bound field of the vertical axis and leaves it.
            var rangeSetter = block.GetComponentInChildren<global::CL.GraphRendering.VisualGraphTools.WindowAxisTools.OrdinataRangeSetter>(true);
            var minField = (TMP_InputField)typeof(global::CL.GraphRendering.VisualGraphTools.WindowAxisTools.OrdinataRangeSetter)
                .GetField("minValueField", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rangeSetter);
            // Clicking gives the field focus, and the frame lets it take effect before the text
            // changes.
            minField.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            EngineLoop.Frame();
            minField.text = "2.5";
            // Leaving the field ends the edit, and the typed text then reaches the range setter.
            minField.OnDeselect(null);

            // The lower bound is the x of the renderer's value range.
            Assert.Equal(2.5f, renderer.GetCurrentValueRangeOfRenderer().x);
        }

        [Fact]
        public void TheAutomaticRangeSwitchedForTheGraphsSecondAxisTurnsOnThatAxisCurve()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            world.Singletons();
            NewGraphLab();
            var (block, first) = NewStreamGraphWithAMeasurement();
            // A second curve on the graph, from a recording of its own.
            var graph = block.GetComponentInChildren<GraphFunctionalityStream>(true);
            // The repository singleton is cleared before the second recording creates a new
            // repository.
            DataRepository.Instance = null;
            var (repository, measurement) = RecordMeasurement(DateTimeOffset.Now.ToUnixTimeMilliseconds() - 5000, new[] { 30f, 32f, 31f });
            var (_, metadata) = repository.TryGetMetadataForMeasurement(repository.CurrentSessionID, measurement);
            Assert.True(graph.AttachLoadedMeasurement(new LoadedMeasurementInfoData(metadata, repository.CurrentSessionID)).IsCompletedSuccessfully);
            // The second curve is whichever renderer is not the first.
            var second = graph.RealGraphRenderers.Single(renderer => renderer != first);

            // The user opens the second vertical axis's list, picks the second curve, then turns on the range's automatic switch.
            var axis = block.GetComponentInChildren<SecondVerticalAxisDropdownHandler>(true);
            // Switching the handler's object off and on runs its disable and enable handlers.
            axis.gameObject.SetActive(false);
            axis.gameObject.SetActive(true);
            // The dropdown index runs one past the renderer's position: a curve at position 1 is
            // picked as index 2.
            axis.OnNewIndexInDropdownChosen(graph.GetAllRenderers().ToList().IndexOf(second) + 1);
            var rangeSetter = block.GetComponentInChildren<global::CL.GraphRendering.VisualGraphTools.WindowAxisTools.OrdinataRangeSetter>(true);
            var automatic = (Toggle)typeof(global::CL.GraphRendering.VisualGraphTools.WindowAxisTools.OrdinataRangeSetter)
                .GetField("dynamicRangeToggle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(rangeSetter);
            automatic.onValueChanged.AddListener(rangeSetter.OnDynamicToggleSwitched);
            // Setting isOn fires onValueChanged, which calls the listener added above.
            automatic.isOn = true;

            // Only the curve chosen for the second axis turns on its automatic range; the first
            // curve's range stays fixed.
            Assert.Equal((false, true), (first.DynamicValueRangeEnabled, second.DynamicValueRangeEnabled));
        }

        [Fact]
        public void AGraphsSlicePutOnASensorTableFillsItsColumnAndItsButtons()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            world.Singletons();
            NewGraphLab();
            var (_, renderer) = NewStreamGraphWithAMeasurement();
            // One time slice marked on the curve, as the graph's "slices to table" button hands it to a new sensor table.
            var slice = new TimeSliceData(0.1f, 100, 1, new (GraphRendererBase, NullableTimedValue, long)[]
                { (renderer, new NullableTimedValue(0.1f, 22f), renderer.MeasurementStartTime + 100) });
            // The slice holder joins the renderer to its one marked slice.
            var holder = new WidgetValuesHolderBasedOnSlices(renderer, new List<TimeSliceData> { slice });

            var table = StartWorld.Wired<SensorTableFunctionality>("table", null, 8);
            var detachable = false;
            // The table's private action is replaced so that the button state it reports can be
            // checked.
            SetField(table, "changeDetachmentButtonState", (Action<bool>)(state => detachable = state));
            var attached = table.AttachLoadedMeasurementFromPairsHolders(new List<WidgetValuesHolderFromPairs> { holder });

            Assert.True(attached.IsCompletedSuccessfully, attached.Exception?.ToString());
            Assert.False(table.IsEmpty());
            // A filled table reports its detachment button as usable.
            Assert.True(detachable);
        }

        /// <summary>
        /// A graph block's components as the block's prefab holds them, no sensor or measurement on
        /// them yet.
        /// </summary>
        private static GraphComponents NewGraphComponents(StartWorld world)
        {
            world.Singletons();
            NewGraphLab();
            var block = new GameObject("graph block");
            block.SetActive(false);
            var components = StartWorld.Wired<GraphComponents>("components", block.transform, 5);
            foreach (var range in block.GetComponentsInChildren<global::CL.GraphRendering.VisualGraphTools.WindowBackgroundTools.AbscissaRangeDropdownHandler>(true))
            {
                // Every range dropdown of the block gets the same options as the stream graph
                // builder gives.
                SetField(range, "msOptions", new List<int> { 10000, -1, -2 });
            }
            foreach (var marking in block.GetComponentsInChildren<global::CL.GraphRendering.VisualGraphTools.WindowBackgroundTools.MarkingFrequencyDropdownHandler>(true))
            {
                // Each marking dropdown gets the options "1" to "20". The null check skips a
                // handler that has no dropdown.
                var dropdown = (TMP_Dropdown)typeof(global::CL.GraphRendering.VisualGraphTools.WindowBackgroundTools.MarkingFrequencyDropdownHandler)
                    .GetField("dropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(marking);
                dropdown?.options.AddRange(Enumerable.Range(1, 20).Select(count => new TMP_Dropdown.OptionData(count.ToString())));
            }
            WireButtons(block);
            block.SetActive(true);
            return components;
        }

        [Fact]
        public void AMeasurementOfThePupilsProgressIsPutOnAGraphNotUsedYet()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            var components = NewGraphComponents(world);
            var (repository, measurement) = RecordMeasurement(DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000, new[] { 20f, 22f, 21f });

            // The measurement is added from the session it was recorded in.
            var adding = components.TryAddMeasurementFromProgress(repository.CurrentSessionID, measurement);

            Assert.True(WaitFor(() => adding.IsCompleted));
            Assert.True(adding.IsCompletedSuccessfully, adding.Exception?.ToString());
            var renderer = components.GetSensorFunctionality().RealGraphRenderers.Single();
            // The graph's single curve shows the measurement that was recorded.
            Assert.Equal(measurement, renderer.GetMeasurementIdentifier());
        }

        [Fact]
        public void ASteadyMeasurementOnTheGraphsAutomaticRangeKeepsARangeToBeDrawnIn()
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            using var world = new StartWorld();
            var components = NewGraphComponents(world);
            // All three values are 21, so the data's minimum and maximum are equal.
            var (repository, measurement) = RecordMeasurement(DateTimeOffset.Now.ToUnixTimeMilliseconds() - 10000, new[] { 21f, 21f, 21f });
            var adding = components.TryAddMeasurementFromProgress(repository.CurrentSessionID, measurement);
            Assert.True(WaitFor(() => adding.IsCompleted));
            var renderer = components.GetSensorFunctionality().RealGraphRenderers.Single();
            Assert.True(WaitFor(() => !renderer.IsEmpty));

            // The range's automatic switch turned on, then the block resized.
            renderer.EnableDynamicValueRange();
            // A resize is what makes the graph recompute its automatic range.
            components.OnWindowResized();

            var range = renderer.GetCurrentValueRangeOfRenderer();
            // With all values at 21, the range must still have width, with 21 strictly inside it.
            Assert.True(range.x < 21f && 21f < range.y, range.ToString());
        }

        /// <summary>
        /// Holds left Control, presses the key and runs a frame, so the shortcut is seen with both
        /// keys down. It then releases both keys and runs a second frame, so the next call starts
        /// with the keys released.
        /// </summary>
        private static void PressWithLeftControl(KeyCode key)
        {
            Input.SimulateKeyDown(KeyCode.LeftControl);
            Input.SimulateKeyDown(key);
            EngineLoop.Frame();
            Input.SimulateKeyUp(key);
            Input.SimulateKeyUp(KeyCode.LeftControl);
            EngineLoop.Frame();
        }
    }
}
