/*
 * Contract for one custom table cell. It reports its coordinates, input field, text and row data,
 * and whether it holds a formula or still needs one. Value listeners attach as
 * UnityAction<string>, and formulas are set through a FormulaManager. The gathered state tags a
 * cell with a variable name, and formula cells can highlight or fade the cells tied to them.
 */
using Assets.Scripts.CL;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Assets.Scripts.CL.UI
{
    public interface ITableCell
    {
        CellCoordinates GetCoordinates();
        global::CL.Blocks.CustomTable.InputFieldHolder GetInputField();
        bool IsPupilEditing ();
        bool SwitchTextMode ();
        bool IsFormulaCell();
        bool IsNeedToInitFormulaToCell();
        string GetTextFromField();
        CustomRowElementData GetData();
        void TurnOnCellInteractionWatcher();
        void SubscribeOnValueChanged(UnityAction<string> action);
        void UnsubscribeOnValueChanged(UnityAction<string> action);
        void SetFormulaAndUpdateData(FormulaManager formulaManager);
        void UnsetFormula();
        (bool, string) TryGetFormulaForViewing();
        void ActivateGatheredStateAndSetVariableName (string variableName);
        void DeactivateGatheredState ();
        void TryHighlightCellsAttachedToFormulaCell();
        void TryFadeCellsAttachedToFormulaCell();
    }
}
