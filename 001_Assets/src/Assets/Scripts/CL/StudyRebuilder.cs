/*
 * Rebuilds a study's blocks on a cell field from saved block data. Each entry point (plain study,
 * maquette with sensors, printable report) loops over the blocks and calls LoadBlock. LoadBlock
 * creates the prefab for the block type, places it, registers it with the field and starts filling
 * its data through MainThreadInvoker. The report path first adds a title row and drops empty rows,
 * shifting blocks vertically to close the gaps.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class StudyRebuilder : MonoBehaviour
    {

        [Header("Widgets")]
        [SerializeField] GraphComponents graphPrefab = null;
        [SerializeField] SensorTableComponents tablePrefab = null;
        [SerializeField] CardComponents sensorCardPrefab = null;
        [SerializeField] TableComponents customTablePrefab = null;
        [SerializeField] TextComponents textPrefab = null;
        [SerializeField] MediaComponents mediaPrefab = null;
        [SerializeField] ToggleComponents togglePrefab = null;
        [SerializeField] WebcamComponents webcamPrefab = null;
        [SerializeField] EndPageComponents endPagePrefab = null;
        [SerializeField] MeasurementControlComponents measurementControlPrefab = null;

        /// <summary>
        /// The first two keys are looked up through LanguageControl.GetbyIndex; the third is passed
        /// as it is to the red message display.
        /// </summary>
        const string DEFAULT_NAME_OF_BLOCK = "interface_label_1222";
        const string STUDENT_NAME_LABEL = "newcl_label_1386";
        const string NO_ENDPAGE_NEED_RESAVE_LABEL = "newcl_label_1465";

        public static StudyRebuilder Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                }
                else
                {
                    Instance = this;
                }
            }
        }

        /// <summary>
        /// Blocks are placed at their saved positions, with no row shifting. When paging is active,
        /// the block with the largest PosY has to be an end page; otherwise a warning asking to
        /// resave is shown for four seconds.
        /// </summary>
        public void LoadStudy(Study study, CellField cellField, Transform blocksRoot)
        {
            foreach (var block in study.BlocksData)
            {
                LoadBlock(block, study.ID, cellField, blocksRoot, new List<int>(), 0);
            }

            if (CanvasCL.Instance.CurrentStudy.Item2.IsPagingActive())
            {
                var maxYBlock = study.BlocksData.OrderByDescending(block => block.Location.PosY).First();
                if (maxYBlock.Type != "endpage") LoadingProgress.instance.RedProgramMessageShow(NO_ENDPAGE_NEED_RESAVE_LABEL, null, 4.0f, true);
            }
        }

        /// <summary>
        /// Each block is loaded, then live sensors or loaded measurements are attached if either
        /// exists. In two-graph mode each block takes the next single live sensor, so the first
        /// block gets sensor 0 and the second gets sensor 1. Otherwise every block gets the whole
        /// live sensor list, and loaded measurements are used only when there are no live sensors.
        /// </summary>
        public void LoadMaquette(Study study, CellField cellField, Transform blocksRoot)
        {
            var (hasLiveSensors, currentLiveSensorList) = SensorMemorizer.Instance.CheckHotSensorExisting();
            var (hasLoadedMeasurements, loadedMeasurementInfo)  = SensorMemorizer.Instance.GetLoadedMeasurementData();

            var sensorIndex = 0;

            foreach (var blockData in study.BlocksData)
            {

                WidgetComponents block = LoadBlock(blockData, study.ID, cellField, blocksRoot, new List<int>(), 0);

                if (!hasLiveSensors && !hasLoadedMeasurements) continue;

                if (SensorMemorizer.Instance.NeedsTwoGraphMaquette)
                {
                    block.TryAttachLiveSensor(currentLiveSensorList[sensorIndex++]);
                }
                else if (hasLiveSensors)
                {
                    block.AttachLiveSensorsList(currentLiveSensorList);
                }
                else
                {
                    block.AttachLoadedMeasurement(loadedMeasurementInfo);
                }
            }
        }


        /// <summary>
        /// Blocks not marked ShowInReport.Show are skipped. The remaining blocks move up past the
        /// empty rows and down by the three-row title line.
        /// </summary>
        public void LoadReport(Study report, CellField cellField, Transform blocksRoot, string studentName)
        {
            CanvasCL.Instance.SetStudyOnField(report);
            var emptyLines = FindEmptyLines(report);
            var heightTitleLine = 3;

            CreateTitleLineForReport(heightTitleLine, studentName, report.Label, report, cellField, blocksRoot);

            foreach (var block in report.BlocksData)
            {
                if (block.GetShowInReportStatus() == ShowInReport.Show)
                {
                    LoadBlock(block, report.ID, cellField, blocksRoot, emptyLines, heightTitleLine);
                }
            }
        }

        /// <summary>
        /// Splits the field width 65/35 between the study name and the student name. For a width of
        /// 20, floor(20 × 0.65) = 13 columns go to the study name at x 0, and the remaining 7 go to
        /// the student name starting at x 13, both at y 0.
        /// </summary>
        private void CreateTitleLineForReport(int height, string studentName, string studyName, Study study, CellField cellField, Transform blocksRoot)
        {

            int widthOfCanvas = cellField.Width;
            float proportionForBlockName = 0.65f;
            var widthOfStudyName = Mathf.FloorToInt(widthOfCanvas * proportionForBlockName);
            var widthOfStudentName = widthOfCanvas - widthOfStudyName;
            var posYTitleBlock = 0;
            var posXForStudyName = 0;

            var studyNameBlock = CreateTitleBlock("<b>" + studyName + "</b>", widthOfStudyName, height, posXForStudyName, posYTitleBlock);
            LoadBlock(studyNameBlock, study.ID, cellField, blocksRoot, new List<int>(), 0);
            var studentNameBlock = CreateTitleBlock(
                "<b>" + LanguageControl.languagecontrol.GetbyIndex(STUDENT_NAME_LABEL) + ":</b> " +
                studentName, widthOfStudentName, height, widthOfStudyName, posYTitleBlock);
            LoadBlock(studentNameBlock, study.ID, cellField, blocksRoot, new List<int>(), 0);
        }

        /// <summary>
        /// Collects the rows above the lowest block start that no report-visible block covers. With
        /// visible blocks at PosY 0 (height 2) and PosY 5, height is 5, so rows 0 to 4 are listed;
        /// rows 0 and 1 are then removed, which leaves 2, 3 and 4. Returns an empty list when every
        /// block starts at row 0.
        /// </summary>
        private List<int> FindEmptyLines(Study study)
        {
            List<int> emptyLines = new List<int>();
            var height = 0;

            foreach (var block in study.BlocksData)
            {
                if (block.Location.PosY > height) height = block.Location.PosY;
            }

            if (height == 0) return emptyLines;

            emptyLines = Enumerable.Range(0, height).ToList();

            foreach (var block in study.BlocksData)
            {
                if (block.GetShowInReportStatus() == ShowInReport.Show)
                {
                    for (var line = block.Location.PosY; line < (block.Location.PosY + block.Location.Height); line++)
                    {
                        if (emptyLines.Contains(line)) emptyLines.Remove(line);
                    }
                }
            }
            return emptyLines;
        }

        private BlockData CreateTitleBlock(string text, int sizeX, int sizeY, int posX, int posY)
        {
            var location = new LocationOnCanvas(sizeX, sizeY, posX, posY);

            // Title blocks are plain text blocks with ID -1.
            return new BlockData(new List<string> { text }, "text", location, -1, new Dictionary<int, string>());
        }

        public WidgetComponents LoadBlock(BlockData blockData, long studyID, CellField cellField, Transform blocksRoot, List<int> emptyLines, int upperBlockHeight)
        {
            var hasPlaced = true;
            WidgetComponents widgetComponents = CreateBlock(blockData.Type, blocksRoot);
            Block emptyWidget = widgetComponents.GetBlock();

            // This is the number of empty rows above the block, which is how far it moves up. In
            // the example, a block at PosY 5 with three empty rows above it and a title height of
            // 3 ends up at 5 - 3 + 3 = 5.
            var currentIndex = emptyLines.Count(line => line < blockData.Location.PosY);

            // Shifted blocks get their location set directly, and blockData is overwritten with
            // it. Unshifted blocks go through the field's SetupBlock. If SetupBlock returns false,
            // the widget is returned without being registered with the cell field.
            if (currentIndex > 0 || upperBlockHeight > 0)
            {
                var location = new LocationOnCanvas(blockData.Location.Size, new Vector2Int(blockData.Location.PosX, blockData.Location.PosY - currentIndex + upperBlockHeight));
                emptyWidget.SetLocationAndUpdateCanvasContent(location);
                blockData.SetLocation(location);
            }
            else
            {
                hasPlaced = CanvasCL.Instance.CurrentCellField.StudyOnField.SetupBlock(emptyWidget, blockData);
            }

            try
            {
                // The data fill runs as an async lambda through MainThreadInvoker and is not
                // awaited here, so registration below does not wait for it.
                MainThreadInvoker.InvokeAsyncSafe(async () =>
                       await SetDataToBlock(emptyWidget, blockData, studyID));

                if (!hasPlaced) return widgetComponents;

                cellField.OnLoadedWidgetAdded(emptyWidget);
            }
            catch (BlockLoadException ex)
            {
                // A BlockLoadException destroys the half-built widget before rethrowing. Other
                // exceptions are only logged and rethrown, and the widget is left in place.
                Destroy(emptyWidget.gameObject);
                Debug.LogError($"Failed to load block {emptyWidget.gameObject.name}. {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to load block. {emptyWidget.gameObject.name}. {ex.Message}");
                throw;
            }

            return widgetComponents;
        }

        /// <summary>
        /// Pupil editing is set before SetMyData. The security flag, report flag, label and inner
        /// object setup come after it.
        /// </summary>
        private async Task SetDataToBlock(Block block, BlockData blockData, long studyID)
        {
            if (blockData.IsForPupilEditing)
            {
                block.SetPupilEditing(true);
            }

            await block.SetMyData(blockData, studyID);
            if (blockData.IsSecurity)
            {
                block.SetSecurityStatus(true);
            }
            block.SetShowInReportFlag(blockData.GetShowInReportStatus());
            var nameOfBlock = GetNameOfBlock(blockData);
            block.SetTemplateLabel(nameOfBlock);
            block.ConfigureInnerObjects();

            var (hasId, id) = blockData.TryGetID();
            if (hasId)
            {
                block.SetID(id);
            }

            // In edit mode, a block with no ID or with ID -1 takes a new one from
            // Block.GetAndIncrementNextID.
            if (CanvasCL.Mode.Resolve(ModeCheck.IsEdit))
            {
                if (!hasId || id == -1)
                {
                    Debug.Log("Fixing missing block ID");
                    var nextUnusedId = Block.GetAndIncrementNextID();
                    block.SetID(nextUnusedId);
                }
            }
        }

        public string GetNameOfBlock(BlockData blockData)
        {
            var (hasName, savedName) = blockData.TryGetName();

            if (!hasName)
            {
                // If the block has no saved name, the localized default name is used.
                return LanguageControl.languagecontrol.GetbyIndex(DEFAULT_NAME_OF_BLOCK);
            }
            return savedName;
        }

        private WidgetComponents CreateEmptyBlock(string type, Transform parentTransformForBlocks)
        {
            // The media, image, video and audio types share one prefab. An unknown type logs an
            // error and returns null.
            switch (type)
            {
                case "custom_table":
                    return Instantiate(customTablePrefab, parentTransformForBlocks);
                case "table":
                    return Instantiate(tablePrefab, parentTransformForBlocks);
                case "graph":
                    return Instantiate(graphPrefab, parentTransformForBlocks);
                case "sensorCard":
                    return Instantiate(sensorCardPrefab, parentTransformForBlocks);
                case "text":
                    return Instantiate(textPrefab, parentTransformForBlocks);
                case "toggle":
                    return Instantiate(togglePrefab, parentTransformForBlocks);
                case "webcam":
                    return Instantiate(webcamPrefab, parentTransformForBlocks);
                case "media":
                case "image":
                case "video":
                case "audio":
                    return Instantiate(mediaPrefab, parentTransformForBlocks);
                case "endpage":
                    return Instantiate(endPagePrefab, parentTransformForBlocks);
                case "measurementControl":
                    return Instantiate(measurementControlPrefab, parentTransformForBlocks);
                default:
                    Debug.LogError($"CreateEmptyBlock: unexpected type {type}");
                    return null;
            }
        }

        public WidgetComponents CreateBlock(string blockType, Transform parentTransformForBlocks)
        {
            return CreateEmptyBlock(blockType, parentTransformForBlocks);
        }
    }
}
