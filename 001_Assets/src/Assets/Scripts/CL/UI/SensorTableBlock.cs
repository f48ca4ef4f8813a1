/*
 * Runs a sensor table block: a grid whose first row holds headers and whose first column holds
 * time, with one more column per added sensor. On init the block builds a default grid of 7 rows
 * and 1 column. It wires the add, delete and export buttons, sizes itself to fit its rows, and
 * forwards cell writes to SensorTableView. Sensor-side work goes to the SensorTableComponents
 * reference: export, locking, measurements and column removal. Saved data is read as locked sensor
 * settings, or, in report mode, as a measurement file name to load.
 */
using CL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class SensorTableBlock : TableBlock<SensorTableView, SensorTableRowData, SensorTableRowGUI, SensorTableRowElementInputFieldData>, ISensorTable
    {
        [SerializeField]
        private RectTransform contentRect;
        [SerializeField]
        private RectTransform firstRowRect;
        [SerializeField]
        private RectTransform scrollbarRect;
        [SerializeField]
        private RectTransform bottomPanelButtonsRect;
        [SerializeField]
        private SensorTableComponents components;

        /// <summary>
        /// Seven rows in total: one header row plus six empty filling rows, each one column wide.
        /// </summary>
        private const int DEFAULT_AMOUNT_OF_ROWS = 7;
        private const int DEFAULT_AMOUNT_OF_COLUMNS = 1;
        private const int DEFAULT_AMOUNT_OF_HEADER_ROWS = 1;
        private const float SPACING = 3f;
        /// <summary>
        /// Row height and row gap, in the same units as rect sizes; GetMinimalSize uses both.
        /// </summary>
        private const float MINIMAL_ENTRY_HEIGHT = 30f;
        private const string TIME_HEADER_LABEL = "newcl_label_1467";
        private const string DELETE_SENSOR_TABLE_CONFIRMATION_LABEL = "newcl_label_1469";
        private const string EVENT_LOCATION = "SensorTableBlock";
        private const string NO_DATA_FOR_EXPORT_LABEL = "newcl_label_1656";

        public int TotalCountOfRows => tableView.AmountOfRows;
        /// <summary>
        /// Excludes the header row, so this value is also the index of the last row.
        /// </summary>
        public int CountOfFillingRows => tableView.AmountOfRows - 1;
        public int TotalCountOfColumns => tableView.AmountOfColumns;


        protected override void SwitchToolbarHandlerByMode()
        {
            // Every mode puts the block in the choosable state.
            SetBlockToChoosableState();
        }

        public void InitButtons(Button addRowBtn, Button deleteRowBtn, Button exportToCSVBtn)
        {
            // Add and delete are shown only in edit mode; export stays visible in all modes.
            // Listeners are cleared before each add, so calling InitButtons again leaves one
            // handler per button.
            bool editMode = CanvasCL.Mode.Resolve(ModeCheck.IsEdit);
            addRowBtn.onClick.RemoveAllListeners();
            addRowBtn.onClick.AddListener(() =>
            {
                AddLastRowAndUpdateGUI();
            });
            addRowBtn.gameObject.SetActive(editMode);

            deleteRowBtn.onClick.RemoveAllListeners();
            deleteRowBtn.onClick.AddListener(() =>
            {
                DeleteLastRowAndUpdateGUI();
            });
            deleteRowBtn.gameObject.SetActive(editMode);

            exportToCSVBtn.onClick.RemoveAllListeners();
            exportToCSVBtn.onClick.AddListener(() =>
            {
                ExportToCSV();
            });
            exportToCSVBtn.gameObject.SetActive(true);
        }

        protected override void InitTable()
        {
            base.InitTable();
            AddHeaderRowsAndThenDefaultRows();
        }

        private void ExportToCSV()
        {
            // Column 0 is time, so fewer than two columns means there are no sensor values; a red
            // message shows for 2 seconds instead.
            if (TotalCountOfColumns < 2)
            {
                Debug.Log("ExportToCSV: tried to export to CSV, but there are no columns.");
                LoadingProgress.instance.RedProgramMessageShow(NO_DATA_FOR_EXPORT_LABEL, null, 2f, true);
                return;
            }
            components.ExportToCSV();
        }

        private void AddHeaderRowsAndThenDefaultRows()
        {
            List<SensorTableRowElementInputFieldData> rowList = new List<SensorTableRowElementInputFieldData>();

            for (int i = 0; i < DEFAULT_AMOUNT_OF_HEADER_ROWS; i++)
            {
                // The header row gets a single cell, holding the localized time label and flagged
                // as a header.
                rowList.Add(new SensorTableRowElementInputFieldData(LanguageControl.languagecontrol.GetbyIndex(TIME_HEADER_LABEL), true));
                tableView.AddLastRow(GatherDataForRow(rowList));
            }

            // Starting after the header rows, this adds rows 1 to 6, each with
            // DEFAULT_AMOUNT_OF_COLUMNS empty cells.
            for (int i = DEFAULT_AMOUNT_OF_HEADER_ROWS; i < DEFAULT_AMOUNT_OF_ROWS; i++)
            {
                rowList = new List<SensorTableRowElementInputFieldData>();
                for (int j = 0; j < DEFAULT_AMOUNT_OF_COLUMNS; j++)
                    rowList.Add(new SensorTableRowElementInputFieldData());
                tableView.AddLastRow(GatherDataForRow(rowList));
            }
        }

        public override string GetBlockType()
        {
            return "table";
        }
        protected override int MinSizeX => 10;
        protected override int MinSizeY => 12;

        public override Vector2 GetMinimalSize()
        {
            Vector2 minSize = base.GetMinimalSize();
            float borderAddX = ownRectTransform.rect.width - contentRect.rect.width;
            // The width must reach the right edge of the bottom button panel, plus half the border
            // between the block and its content.
            float minSizeX = bottomPanelButtonsRect.localPosition.x + bottomPanelButtonsRect.rect.width + borderAddX * 0.5f;
            // Height with 6 filling rows: 7 × 30 + 6 × 3 = 228, plus the border outside
            // contentRect.
            int countOfRows = CountOfFillingRows;
            //(rowsHeight + 1 space from top to down) + ownView(1 header row + border)
            float minSizeY = ownRectTransform.rect.height - contentRect.rect.height + ((countOfRows + 1) * MINIMAL_ENTRY_HEIGHT + countOfRows * SPACING);
            // Neither axis goes below the base class minimum.
            return new Vector2(Mathf.Max(minSizeX, minSize.x), Mathf.Max(minSizeY, minSize.y));
        }

        protected override SensorTableRowData GatherDataForRow(List<SensorTableRowElementInputFieldData> columnsList)
        {
            return new SensorTableRowData(columnsList);
        }


        #region AddOrDelete

        public void AddLastRowAndUpdateGUI()
        {
            // The event is sent first, then the background grows before the row is added.
            SendEvent(UserEventType.EventType.InsertRow, EVENT_LOCATION, "Insert row");
            IncreaseBackgroundHeight();
            AddLastRow();
        }

        private void DeleteLastRowAndUpdateGUI()
        {
            SendEvent(UserEventType.EventType.DeleteRow, EVENT_LOCATION, "Delete row");
            // With one filling row left, deleting asks to remove the whole block instead of
            // leaving only the header.
            if(CountOfFillingRows == 1)
            {
                CallWindowConfirmationForDeletingTable();
                return;
            }
            DecreaseBackgroundHeight();
            // Clears the time and value texts of the last row before removing it; with 7 rows that
            // row is index 6.
            SetTimeText(CountOfFillingRows, "");
            ClearValueTexts(CountOfFillingRows);
            DeleteLastRow();
        }

        private void CallWindowConfirmationForDeletingTable()
        {
            WindowConfirmation.Instance.InvokeWindowConfirmation(() =>
            {
                // Confirming destroys the block's whole GameObject.
                Destroy(gameObject);
            }, LanguageControl.languagecontrol.GetbyIndex(DELETE_SENSOR_TABLE_CONFIRMATION_LABEL));
        }

        public void AddColumnWithHeaderName(string headerName)
        {
            // The new column's index is TotalCountOfColumns − 1. Its header cell gets the name, a
            // close action that removes that column through components, and header styling with a
            // visible close button.
            AddLastColumnToTable();
            SetHeaderText(TotalCountOfColumns - 1, headerName);
            SetToHeaderCellCloseAction(TotalCountOfColumns - 1, DeleteColumnAndInvokeOnDeleteCallback);
            SetCellStates(TotalCountOfColumns - 1, true, true);
        }

        private void DeleteColumnAndInvokeOnDeleteCallback(int index)
        {
            // The close button passes its column index, which is handed on unchanged.
            components.DeleteColumnFromBlock(index);
        }
        #endregion

        #region PublicViewMethods

        public void ClearValueTexts(int rowIndex)
        {
            // Clears the value cells only; the time column keeps its text.
            tableView.ClearValueText(rowIndex);
        }

        public void SetTimeText(int rowIndex, string text)
        {
            tableView.SetTimeTextToFirstColumn(rowIndex, text);
        }

        public void SetValueText(int rowIndex, int columnIndex, string text)
        {
            // columnIndex counts sensor columns from 0; the view shifts it past the time column.
            tableView.SetValueText(rowIndex, columnIndex, text);
        }

        public void SetTimeAndValueTexts(int rowIndex, string timeText, string valueText)
        {
            SetTimeText(rowIndex, timeText);
            // Value index 0 lands in grid column 1, next to the time.
            SetValueText(rowIndex, 0, valueText);
        }

        private void SetHeaderText(int rowIndex, string headerText)
        {
            // The argument is used as a column of the header row.
            tableView.SetHeaderTextToFirstRowWithChosenColumn(rowIndex, headerText);
        }

        private void SetToHeaderCellCloseAction(int columnIndex, Action<int> headerCellCloseAction)
        {
            tableView.SetCloseActionToFirstRowWithChosenColumn(columnIndex, headerCellCloseAction);
        }

        private void SetCellStates(int columnIndex, bool withCloseButton, bool isHeader)
        {
            tableView.SetCellStatesToFirstRowWithChosenColumn(columnIndex, isHeader, withCloseButton);
        }
        #endregion

        protected async override Task<List<string>> GetMyDataAsync(bool needMeasurements)
        {
            // Collects the locked sensor and locked preferences entries as strings for saving.
            List<string> data = new List<string>();
            components.TryAddLockedSensor(data);
            components.TryAddLockedPreferences(data);
            return data;
        }

        public async override Task<BlockReportData> GetBlockDataForReport()
        {
            (HashSet<string> attachmentsFileNames, HashSet<string> measurementFileNames) = await components.GetMeasurementFiles();
            // Only the measurement file names go into BlockData; both sets go into the report
            // data.
            BlockData data = new BlockData(measurementFileNames.ToList(), GetBlockType(), Location, GetID(), GetAttachments());
            return new BlockReportData(data, measurementFileNames, attachmentsFileNames);
        }

        protected async override Task SetMyDataToBlock(List<string> data, string dlc, long studyID)
        {
            // An empty list leaves the block as InitTable built it.
            if(data.Count == 0)
                return;

            if (!CanvasCL.Mode.Resolve(ModeCheck.IsReport))
            {
                // Outside report mode the list is read as locked settings, and preferences are
                // applied before sensors data.
                components.TrySetLockedPreferencesOnSensorTable(data);
                components.TrySetLockedSensorsData(data);
            }
            else
            {
                // In report mode only the first entry is used, read as a file name. The part
                // before the first underscore is the sensor ID, and the rest, leading underscore
                // included, is the file code: A_B_C gives A and _B_C. A name with no underscore
                // gives the whole name as ID and an empty code.
                string fileName = data[0];
                string[] splitBySeparator = fileName.Split("_");
                string sensorID = splitBySeparator[0];
                string fileCode = fileName.Substring(sensorID.Length);
                try
                {
                    await components.TryAddMeasurementFromReport(sensorID, fileCode);

                }
                catch (BlockLoadException e)
                {
                    // A failed load is logged and shown for 3 seconds instead of being rethrown.
                    Debug.LogError("failed to load graph data: " + e);
                    LoadingProgress.instance.RedProgramMessageShow(FAILED_TO_LOAD_MEASUREMENT_LABEL, null, 3f, true);
                }
            }
        }
    }
}
