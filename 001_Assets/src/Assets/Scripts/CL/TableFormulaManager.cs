/*
 * Coordinates attaching a formula to one table cell. InitAndOpen records the target cell and shows
 * the manager window with the table displayed inside it. A FormulaCreator is then chosen through
 * StartBuildingFormula, cells are picked while gathering mode is on, and finishing asks the
 * creator for a FormulaManager, which is set on the target cell. The shared state is the target
 * cell, the active creator and the table block; SetCustomTableBlock must provide the block before
 * InitAndOpen. Reset clears the creator and ends gathering mode, and it runs on success, on cancel
 * and on leaving the canvas.
 */
using System.Collections.Generic;
using Assets.Scripts.CL.Functions;
using Assets.Scripts.CL.UI;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class TableFormulaManager : MonoBehaviour, global::CL.Blocks.CustomTable.ICellGatherer
    {
        [SerializeField] private GameObject finishOrCancelCellGatheringWindow;
        [SerializeField] private GameObject unsetFormulaButton;
        [SerializeField] private TextMeshProUGUI unsetFormulaButtonText;
        [SerializeField] private FunctionsView functionsView;
        [SerializeField] private RectTransform tablePlace;
        [SerializeField] private GameObject formulaManagerWindow;
        [SerializeField] private GameObject customFormulaCreatorWindow;
        [SerializeField] private GameObject cellsGatheringInTableWindowHolder;
        [SerializeField] private GameObject cellsGatheringInTableWindow;
        [SerializeField] private RectTransform cellsGatheringInTableWindowRect;
        [SerializeField] private GameObject cellsGatheringInTableInCustomFormulaWindow;
        
        private ITableCell cellWhereFormulaAttaching;
        private FormulaCreator formulaCreator;
        private CustomTableBlock customTableBlock;

        /// <summary>
        /// The order of this list sets the order of the symbols in the functions view.
        /// </summary>
        public List<TableOperation> AvailableOperationsList = new List<TableOperation>()
        {
            new PowOperation(),
            new SqrtOperation(),
            new CubrtOperation(),
            new MinusOperation(),
            new PlusOperation(),
            new DivideOperation(),
            new MultiplyOperation()
        };
        
        public static TableFormulaManager Instance { get; private set; }
        
        private const string DETACH_FORMULA_LABEL_ID = "newcl_label_1576";
        private const string BAD_FORMULA_LABEL_ID = "newcl_label_1582";
        private const string COLON = ":";

        
        
        /// <summary>
        /// The functions view is initialised and filled only when SingletonHelper.TrySetInstance
        /// returns true.
        /// </summary>
        private void Awake()
        {
            if(SingletonHelper.TrySetInstance(Instance, this, value => Instance = value))
            {
                functionsView.Init();
                FillFunctionsView();
            }
        }

        public void SetCustomTableBlock(CustomTableBlock customTableBlock)
        {
            this.customTableBlock = customTableBlock;
        }

        public void UnsetCustomTableBlock()
        {
            customTableBlock = null;
        }
        
        /// <summary>
        /// customTableBlock must already be set, since DisplayTableInWindow reads its ID and widget
        /// size.
        /// </summary>
        public void InitAndOpen(ITableCell cell)
        {
            InitManagerByCell(cell);
            UpdateUnsetFormulaButtonState(cell);
            ShowManagerWindow();
            DisplayTableInWindow();
        }

        private void InitManagerByCell(ITableCell cell)
        {
            cellWhereFormulaAttaching = cell;
        }

        public Transform GetTablePlacingTransform()
        {
            return tablePlace;
        }

        private void DisplayTableInWindow()
        {
            BlockDisplay.Instance.ShowBlockByID(customTableBlock.GetID(), BlockDisplay.BlockDisplayType.TableFormula);
            // Sizes the placeholder to the table widget's current rect; for example, a 400 by 300
            // table gives a 400 by 300 placeholder.
            tablePlace.sizeDelta = new Vector2(customTableBlock.WidgetRect.rect.width, customTableBlock.WidgetRect.rect.height);

        }

        private void ReturnTableToCanvas()
        {
            BlockDisplay.Instance.CloseBlockWindow();
        }


        /// <summary>
        /// Collects the cells to the left of and above the target cell's coordinates and adds them
        /// all as newly gathered. formulaCreator must already have been set by
        /// StartBuildingFormula.
        /// </summary>
        public void AttachVerticalAndHorizontalCellsUsingInFormula()
        {
            List<ITableCell> cellsGathered = customTableBlock.GetTableCellsLeftFromXAndUpperFromY(cellWhereFormulaAttaching.GetCoordinates());
            formulaCreator.AddListOfCellsUsingInFormula(cellsGathered);
        }

        /// <summary>
        /// Looks up one live cell per stored element, in the same order, passing Y before X, so the
        /// variable indexes stay aligned with the data list.
        /// </summary>
        public List<ITableCell> GetTableCellsUsingInFormulaByData(List<CustomRowElementData> customRowElementDatas)
        {
            List<ITableCell> tableCellsUsingInFormula = new List<ITableCell>();

            foreach (CustomRowElementData customRowElementData in customRowElementDatas)
            {
                tableCellsUsingInFormula.Add(customTableBlock.GetTableCellByCellCoordinates(customRowElementData.RowElementInfo.CellCoordinates.Y, customRowElementData.RowElementInfo.CellCoordinates.X));
            }

            return tableCellsUsingInFormula;
        }
        

        private void FillFunctionsView()
        {
            var dataList = new List<FunctionData>();
            foreach (TableOperation tableOperation in AvailableOperationsList)
            {
                dataList.Add(new FunctionData(tableOperation.GetOperationSymbolForViewing()));
            }
            functionsView.DataElements = dataList;
        }

        /// <summary>
        /// For a formula cell, the button reads as the localised detach label, a colon and the
        /// viewing form of its formula, for example "label : [cell0]+[cell1]".
        /// </summary>
        private void UpdateUnsetFormulaButtonState(ITableCell cell)
        {
            if (cell.IsFormulaCell())
            {
                unsetFormulaButton.SetActive(true);
                string text = LanguageControl.languagecontrol.GetbyIndex(DETACH_FORMULA_LABEL_ID) + " " + COLON + " " +  cell.TryGetFormulaForViewing().Item2;
                unsetFormulaButtonText.SetText(text);
            }
            else
            {
                unsetFormulaButton.SetActive(false);
            }
        }
        
        /// <summary>
        /// Closes both creator windows and the gathering info window, so only the main window
        /// remains open.
        /// </summary>
        private void ShowManagerWindow()
        {
            CloseCustomFormulaCreatorWindow();
            CloseDefaultFormulaCreatorWindow();
            CloseCellsGatheringInfoWindow();
            formulaManagerWindow.SetActive(true);
        }
        
        public void CloseWindow()
        {
            ReturnTableToCanvas();
            formulaManagerWindow.SetActive(false);
        }

      
        
        private void ShowDefaultFormulaCreatorWindow()
        {
            CloseCustomFormulaCreatorWindow();
            cellsGatheringInTableWindowHolder.SetActive(true);
        }
        
        private void CloseDefaultFormulaCreatorWindow()
        {
            cellsGatheringInTableWindowHolder.SetActive(false);
        }
        
        /// <summary>
        /// Switching to the custom creator turns off gathering mode on the table cells.
        /// </summary>
        private void ShowCustomFormulaCreatorWindow()
        {
            CloseDefaultFormulaCreatorWindow();
            UnsetTableCellsToGatheringMode();
            customFormulaCreatorWindow.SetActive(true);
        }
        
        private void CloseCustomFormulaCreatorWindow()
        {
            customFormulaCreatorWindow.SetActive(false);
        }
        
        /// <summary>
        /// An existing formula on the target cell is removed before the new creator starts, so the
        /// old formula does not stay attached.
        /// </summary>
        public void StartBuildingFormula(FormulaCreator formulaCreator)
        {
            if (cellWhereFormulaAttaching.IsFormulaCell())
            {
                UnsetFormulaFromCell();
            }

            this.formulaCreator = formulaCreator;
            formulaCreator.StartCreatingFormula();
        }

        
        public void ShowCellsGatheringInfoWindow()
        {
            finishOrCancelCellGatheringWindow.SetActive(true);
        }
        
        private void CloseCellsGatheringInfoWindow()
        {
            finishOrCancelCellGatheringWindow.SetActive(false);
        }
        
        public void OpenDefaultFormulaCreatorWindow()
        {
            ChangeParentOfCellsGatheringWindow(cellsGatheringInTableWindowHolder.transform);
            ShowDefaultFormulaCreatorWindow();
        }
        
        public void OpenCustomFormulaCreatorWindow()
        {
            ChangeParentOfCellsGatheringWindow(cellsGatheringInTableInCustomFormulaWindow.transform);
            ShowCustomFormulaCreatorWindow();
        }

        /// <summary>
        /// Both creator windows reuse the same gathering window. Zero offsets pin its edges to its
        /// anchors in the new parent.
        /// </summary>
        private void ChangeParentOfCellsGatheringWindow(Transform parent)
        {
            cellsGatheringInTableWindow.transform.SetParent(parent);
            cellsGatheringInTableWindowRect.offsetMax = Vector2.zero;
            cellsGatheringInTableWindowRect.offsetMin = Vector2.zero;
        }

        
        /// <summary>
        /// Puts the table cells into gathering mode and blocks other block clicks until
        /// UnsetGatheringState runs in Reset.
        /// </summary>
        public void StartGatheringCells()
        {
            SetGatheringState();
            ShowCellsGatheringInfoWindow();
        }

        /// <summary>
        /// The creator's step tries to create the formula through CreateFormulaAndCloseWindow. The
        /// info window is then closed whether or not that succeeded.
        /// </summary>
        public void FinishCellsGatheringStep()
        {
            formulaCreator.FinishCellsGatheringStep();
            CloseCellsGatheringInfoWindow();
        }
        
        public void CancelCellsGatheringStep()
        {
            formulaCreator.CancelCellChoosingForCustomFormula();
            CloseCellsGatheringInfoWindow();
        }

        /// <summary>
        /// On success, the formula is set on the target cell before Reset drops the creator. On
        /// failure, only a localised error message is shown; the creator and gathering mode are
        /// kept.
        /// </summary>
        public void CreateFormulaAndCloseWindow()
        {
            var result = formulaCreator.TryCreateFormula();
            if (result.res)
            {
                SetFormulaToCell(result.formulaManager);
                Reset();
                CloseAllWindows();
            }
            else
            {
                ConnectionStatus.Instance.ShowMessage(false, LanguageControl.languagecontrol.GetbyIndex(BAD_FORMULA_LABEL_ID));
            }
        }

        public void OpenMainWindowAndResetGatheringState()
        {
            ShowManagerWindow();
            Reset();
        }
        
        private void SetTableCellsToGatheringMode()
        {
            customTableBlock.SetTableCellsInGatheringCellsMode();
        }
        
        public void UnsetTableCellsToGatheringMode()
        {
            // Unity's object check also treats a destroyed block as absent, so this can run when
            // no table is set.
            if (customTableBlock)
            {
                customTableBlock.UnsetTableCellsInGatheringCellsMode();
            }
        }

        private void CloseAllWindows()
        {
            CloseCellsGatheringInfoWindow();
            CloseCustomFormulaCreatorWindow();
            CloseWindow();
        }
        
        public void OnLeaveCanvas()
        {
            Reset();
        }

        /// <summary>
        /// Clears the creator's list before releasing the creator, then ends gathering mode and
        /// re-enables block clicks.
        /// </summary>
        private void Reset()
        {
            if (formulaCreator)
            {
                formulaCreator.ResetCellsUsingInFormula();
            }
            UnsetGatheringState();
            formulaCreator = null;
        }

        public void SetGatheringState()
        {
            SetTableCellsToGatheringMode();
            BlockClickManager.Instance.BlockClickProcessing();
        }

        private void UnsetGatheringState()
        {
            UnsetTableCellsToGatheringMode();
            BlockClickManager.Instance.UnblockClickProcessing();
        }
        
        private void SetFormulaToCell(FormulaManager formulaManager)
        {
            cellWhereFormulaAttaching.SetFormulaAndUpdateData(formulaManager);
        }
        
        /// <summary>
        /// Also hides the unset button, since the cell no longer has a formula to detach.
        /// </summary>
        public void UnsetFormulaFromCell()
        {
            cellWhereFormulaAttaching.UnsetFormula();
            unsetFormulaButton.SetActive(false);
        }

        /// <summary>
        /// Clicks on the target cell are ignored, so a formula cell cannot refer to itself.
        /// </summary>
        public void AddOrRemoveCell(ITableCell cell)
        {
            if (cell != cellWhereFormulaAttaching)
            {
                formulaCreator.AddOrRemoveCellFromFormula(cell);
            }
        }
    }
}
