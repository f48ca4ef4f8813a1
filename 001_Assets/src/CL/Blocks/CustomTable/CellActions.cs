/*
 * Groups ten callbacks that are all supplied in one constructor call. The private setters fix the
 * set after construction, so code holding this object can only invoke the callbacks, not swap
 * them.
 */
using System;
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.Blocks.CustomTable
{
    public class CellActions
    {
        public Action<ITableCell> OnNewCellSelected { get; private set; }
        public Func<bool> CheckIsSomeCellSelectedAlready { get; private set; }
        public Action<CustomRowElementGUI> OnNewCellChosen { get; private set; }
        public Action<CustomRowElementGUI> OnTextFieldChosen { get; private set; }
        public Action OnEndSelecting { get; private set; }
        public Action UnselectAllCellsForUnion { get; private set; }
        public Action OnChosenCellValueChanged { get; private set; }
        public Action OnChosenCellClicked { get; private set; }
        public Func<int, int, CustomRowElementGUI> GetCellGUIAction { get; private set; }
        public Action<ITableCell> AddOrRemoveCellFromGatherer { get; private set; }

        /// <summary>
        /// Nothing here checks for null. Any argument passed as null leaves its property null, and
        /// invoking that property throws a NullReferenceException. The argument order differs from
        /// the property order: onEndSelecting is third, before onNewCellChosen.
        /// </summary>
        public CellActions(Action<ITableCell> onNewCellSelected, Func<bool> checkIsSomeCellSelectedAlready, Action onEndSelecting, Action<CustomRowElementGUI> onNewCellChosen, Action<CustomRowElementGUI> onTextFieldChosen, Action unselectAllCellsForUnion, Action onChosenCellValueChanged, Action onChosenCellClicked, Func<int, int, CustomRowElementGUI> getCellGUIAction, Action<ITableCell> addOrRemoveCellFromGathererAction)
        {
            OnNewCellSelected = onNewCellSelected;
            CheckIsSomeCellSelectedAlready = checkIsSomeCellSelectedAlready;
            OnEndSelecting = onEndSelecting;
            OnNewCellChosen = onNewCellChosen;
            OnTextFieldChosen = onTextFieldChosen;
            UnselectAllCellsForUnion = unselectAllCellsForUnion;
            OnChosenCellValueChanged = onChosenCellValueChanged;
            OnChosenCellClicked = onChosenCellClicked;

            GetCellGUIAction = getCellGUIAction;
            AddOrRemoveCellFromGatherer = addOrRemoveCellFromGathererAction;
        }
    }
}
