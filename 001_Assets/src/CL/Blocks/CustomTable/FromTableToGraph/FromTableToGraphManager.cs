/*
 * Walks a user through building a graph from a custom table block. The block is shown in the
 * manager window, and cell clicks and input go to four gatherers in a fixed order: y cells, x
 * cells, the y caption, then the y units. Each gatherer's finish callback starts the next mode.
 * The last one returns the table, turns the gathered pairs into one graph and resets everything.
 * The table block and the current mode are shared state that InitAndOpenWindow sets and
 * ResetAndCloseWindow clears, so a session must start through InitAndOpenWindow.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace CL.Blocks.CustomTable.FromTableToGraph
{
    public class FromTableToGraphManager : MonoBehaviour, ICellGatherer
    {
        /// <summary>
        /// Assigned in Awake through SingletonHelper's setter callback.
        /// </summary>
        public static FromTableToGraphManager Instance { get; private set; }

        /// <summary>
        /// Resized in DisplayTableInWindow to the table widget's rect, and handed out by
        /// GetTablePlacingTransform.
        /// </summary>
        [SerializeField] private RectTransform tablePlace;
        [SerializeField] private GameObject managerWindow;

        [SerializeField] private AxisCellsGatherer ordinataCellsGatherer;
        [SerializeField] private AxisCellsGatherer abscissaCellsGatherer;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values stored under the listed field names into
        /// these two fields.
        /// </summary>
        [SerializeField, FormerlySerializedAs("ordinataNameGatherer")] private AxisNameGatherer ordinataCaptionGatherer;
        [SerializeField, FormerlySerializedAs("abscissaNameGatherer")] private AxisNameGatherer ordinataUnitsGatherer;

        private Assets.Scripts.CL.CustomTableBlock customTableBlock;

        /// <summary>
        /// Decides which gatherer AddOrRemoveCell feeds; only the two cell modes react to clicks.
        /// </summary>
        private AxisGatheringMode currentAxisGatheringMode;

        private const string NO_ACTIVE_PAIRS_LABEL = "newcl_label_1658";

        /// <summary>
        /// Steps in the order the finish callbacks registered in Awake chain them.
        /// </summary>
        public enum AxisGatheringMode
        {
            OrdinataCells,
            AbscissaCells,
            OrdinataCaption,
            OrdinataUnits,
        }

        #region MonoBehaviour callbacks

        private void Awake()
        {
            SingletonHelper.TrySetInstance<FromTableToGraphManager, FromTableToGraphManager>(
                Instance,
                this,
                newInstance => Instance = newInstance);

            // Each finish callback advances to the next mode, which makes the four gatherers a
            // fixed sequence ending in OnOrdinataUnitsGatheringFinished.
            ordinataCellsGatherer.Init(OnOrdinataCellsGatheringFinished);
            ordinataCellsGatherer.InitVariableName("y");

            abscissaCellsGatherer.Init(OnAbscissaCellsGatheringFinished);
            abscissaCellsGatherer.InitVariableName("x");

            ordinataCaptionGatherer.Init(OnOrdinataCaptionGatheringFinished);

            ordinataUnitsGatherer.Init(OnOrdinataUnitsGatheringFinished);
        }

        #endregion

        /// <summary>
        /// Order matters: the block must be stored before the display and gathering steps read it,
        /// and y-cell gathering starts only once the table cells are in gathering mode.
        /// </summary>
        public void InitAndOpenWindow(Assets.Scripts.CL.CustomTableBlock customTableBlock)
        {
            SetCustomTableBlock(customTableBlock);
            ShowManagerWindow();
            DisplayTableInWindow();
            PrepareTableForGathering();
            SetAxisGatheringMode(AxisGatheringMode.OrdinataCells);
        }

        private void SetCustomTableBlock(Assets.Scripts.CL.CustomTableBlock customTableBlock)
        {
            this.customTableBlock = customTableBlock;
        }

        private void UnsetCustomTableBlock()
        {
            customTableBlock = null;
        }

        public Transform GetTablePlacingTransform()
        {
            return tablePlace;
        }

        #region Callbacks

        private void OnOrdinataCellsGatheringFinished()
        {
            SetAxisGatheringMode(AxisGatheringMode.AbscissaCells);
        }

        private void OnAbscissaCellsGatheringFinished()
        {
            SetAxisGatheringMode(AxisGatheringMode.OrdinataCaption);
        }

        private void OnOrdinataCaptionGatheringFinished()
        {
            SetAxisGatheringMode(AxisGatheringMode.OrdinataUnits);
        }

        private void OnOrdinataUnitsGatheringFinished()
        {
            // DataToGraph runs before ResetAndCloseWindow because it reads the gatherers and the
            // table block, both of which the reset clears.
            ReturnTableToCanvas();
            DataToGraph();
            ResetAndCloseWindow();
        }

        #region ReturnTableToCanvas

        private void ReturnTableToCanvas()
        {
            BlockDisplay.Instance.CloseBlockWindow();
        }

        #endregion

        #endregion

        #region Open/Close Manager Window

        private void ShowManagerWindow()
        {
            managerWindow.SetActive(true);
        }

        /// <summary>
        /// Public exit that drops whatever was gathered without building a graph.
        /// </summary>
        public void CloseManagerWindow()
        {
            ReturnTableToCanvas();
            ResetAndCloseWindow();
        }

        /// <summary>
        /// Reads customTableBlock before clearing it, so it relies on a table having been set by
        /// InitAndOpenWindow.
        /// </summary>
        private void ResetAndCloseWindow()
        {
            ResetGatherers();
            customTableBlock.UnsetTableCellsInGatheringCellsMode();

            managerWindow.SetActive(false);

            UnsetCustomTableBlock();
        }

        private void ResetGatherers()
        {
            ordinataCellsGatherer.ResetGatherer();
            abscissaCellsGatherer.ResetGatherer();
            ordinataCaptionGatherer.ResetGatherer();
            ordinataUnitsGatherer.ResetGatherer();
        }

        #endregion

        private void DisplayTableInWindow()
        {
            BlockDisplay.Instance.ShowBlockByID(customTableBlock.GetID(), BlockDisplay.BlockDisplayType.FromCustomTableToGraph);
            
            // Matching the placeholder size to the widget rect gives the shown table a slot of its
            // own size.
            var rect = customTableBlock.WidgetRect.rect;
            tablePlace.sizeDelta = new Vector2(rect.width, rect.height);
        }

        private void PrepareTableForGathering()
        {
            customTableBlock.SetTableCellsInGatheringCellsMode();
            customTableBlock.UnchooseCell();
        }

        /// <summary>
        /// Clicks in caption or units mode match no case and are ignored.
        /// </summary>
        public void AddOrRemoveCell(ITableCell cell)
        {
            switch (currentAxisGatheringMode)
            {
                case AxisGatheringMode.OrdinataCells:
                    ordinataCellsGatherer.AddOrRemoveCell(cell);
                    break;
                case AxisGatheringMode.AbscissaCells:
                    // A cell already used for y cannot also become an x value.
                    if (ordinataCellsGatherer.ContainsCell(cell)) break;
                    // Adding is refused once the x count would pass the y count, but removing an x
                    // cell already gathered still goes through. Example: with 3 y cells and 3 x
                    // cells a new cell is rejected (3 + 1 > 3). This keeps x never longer than y,
                    // which PrepareHoldersFromTable relies on when it indexes both lists with the
                    // same i.
                    if (abscissaCellsGatherer.GetGatheredInfo().Count + 1 > ordinataCellsGatherer.GetGatheredInfo().Count && !abscissaCellsGatherer.ContainsCell(cell)) break;
                    abscissaCellsGatherer.AddOrRemoveCell(cell);
                    break;

            }
        }

        /// <summary>
        /// Storing the mode first means clicks that follow StartGathering are already routed to the
        /// new gatherer.
        /// </summary>
        private void SetAxisGatheringMode(AxisGatheringMode axisGatheringMode)
        {
            currentAxisGatheringMode = axisGatheringMode;

            switch (axisGatheringMode)
            {
                case AxisGatheringMode.OrdinataCells:
                    ordinataCellsGatherer.StartGathering();
                    break;
                case AxisGatheringMode.AbscissaCells:
                    abscissaCellsGatherer.StartGathering();
                    break;
                case AxisGatheringMode.OrdinataCaption:
                    ordinataCaptionGatherer.StartGathering();
                    break;
                case AxisGatheringMode.OrdinataUnits:
                    ordinataUnitsGatherer.StartGathering();
                    break;
            }
        }

        private void DataToGraph()
        {
            // Returns with no graph when no numeric pairs exist; the user-facing message comes
            // from PrepareHoldersFromTable.
            if (!PrepareHoldersFromTable(out List<WidgetValuesHolderFromTable> holders, out var maxTime)) return;

            Debug.Log(string.Format("Table cells to graph: holders created {0}.", holders.Count));

            // The cast requires each holder to be a WidgetValuesHolderFromPairs.
            var pairsHolders = holders.Cast<WidgetValuesHolderFromPairs>().ToList();

            BlockDisplay.Instance.ShowSensorBlockFromPairsHolders("graph", pairsHolders, maxTime);
        }

        /// <summary>
        /// Pairs the i-th x cell with the i-th y cell in gathering order. A pair is kept only if
        /// both texts parse as float under the current culture; other rows are skipped silently.
        /// </summary>
        private bool PrepareHoldersFromTable(out List<WidgetValuesHolderFromTable> holders, out int maxTime)
        {
            maxTime = 0;

            holders = new List<WidgetValuesHolderFromTable>();

            var orginataCells = ordinataCellsGatherer.GetGatheredInfo();
            var abscissaCells = abscissaCellsGatherer.GetGatheredInfo();

            var pairs = new List<NullableTimedValue>();

            for (var i = 0; i < abscissaCells.Count; i++)
            {
                if (float.TryParse(abscissaCells[i].GetData().RowElementInfo.Value, out var t)
                    && float.TryParse(orginataCells[i].GetData().RowElementInfo.Value, out var v))
                {
                    pairs.Add(new NullableTimedValue(t, v));
                }
            }

            if (pairs.Count == 0)
            {
                Debug.LogError("No pairs detected");
                LoadingProgress.instance.RedProgramMessageShow(NO_ACTIVE_PAIRS_LABEL, null, 2f);
                return false;
            }

            // Sorting by time makes the last pair hold the largest x, which gives maxTime in
            // thousandths: a last x of 2.5 yields 2500, and the int cast truncates, so 1.2345
            // yields 1234.
            pairs = pairs.OrderBy(p => p.Time).ToList();
            maxTime = (int)(pairs.Last().Time * 1000);

            // Only one holder is built. It carries the caption, units and pairs plus the row
            // coordinate of the first gathered x and y cells, which exist because pairs is
            // non-empty.
            holders.Add(new WidgetValuesHolderFromTable(
                ordinataCaptionGatherer.GetGatheredInfo(),
                ordinataUnitsGatherer.GetGatheredInfo(),
                "defaultLabel",
                true,
                pairs,
                customTableBlock,
                abscissaCells[0].GetCoordinates().Y,
                orginataCells[0].GetCoordinates().Y));

            return true;
        }
    }
}
