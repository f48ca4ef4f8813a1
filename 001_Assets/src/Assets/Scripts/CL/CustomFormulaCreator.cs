/*
 * Lets the user type a free-form formula, insert references to table cells picked one at a time,
 * and turn the typed text into a calculation formula. The creator switches between an editing step
 * and a gathering step. In the editing step the input field is focused and the table is blocked.
 * In the gathering step, started by TryAddCell, the creator panel is blocked and a cell is picked
 * on the table. FinishCellsGatheringStep returns to editing and inserts the newest cell's text.
 * TryCreateFormula rewrites view symbols through the available table operations and keeps the
 * result only if the formula manager accepts it.
 */
using System;
using System.Linq;
using Assets.Scripts.CL.Functions;
using CL.Blocks.CustomTable;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.CL
{
    public class CustomFormulaCreator : FormulaCreator
    {
        [SerializeField] private InputFieldHolder inputFieldHolder;
        [SerializeField] private TMPro.TextMeshProUGUI textWithAddedCells;
        [SerializeField] private GameObject customTableBlocker;
        [SerializeField] private GameObject creatorFormulaBlocker;
        
        private const string NO_CELL_ADDED_LABEL_ID = "newcl_label_1584";
        
        protected override bool IsLimited { get { return true; } }

        public static CustomFormulaCreator Instance { get; private set; }

        /// <summary>
        /// Registers this object as the shared Instance through SingletonHelper.
        /// </summary>
        private void Awake()
        {
            SingletonHelper.TrySetInstance<CustomFormulaCreator, CustomFormulaCreator>(Instance, this,
                newInstance => { Instance = newInstance; });
        }

        /// <summary>
        /// Both strings start from the comma-normalised input, but only the calculation copy is
        /// rewritten. The holder therefore keeps what the user typed next to its computable form.
        /// The input field is cleared only on success.
        /// </summary>
        public override (bool, FormulaManager) TryCreateFormula()
        {
            string viewFormula = inputFieldHolder.GetText();
            
            viewFormula = ReplaceCommasInFormula(viewFormula);
            var calculationFormula = viewFormula;

            try
            {
                // Each pass replaces one symbol. The loop ends when a full scan finds nothing to
                // replace, and an exception thrown by any operation aborts the whole creation.
                while (true)
                {
                    if (TryGetFormulaForCalculation(ref calculationFormula) == false)
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Проблемы при подготовке формулы для вычисления, либо формула некорректная, либо баг: " + e);
                return (false, null);
            }

            if (FormulaManager.TestFormulaOnCorrectness(calculationFormula, cellsUsingInFormula))
            {
                ClearInputField();
                return (true,
                    new FormulaManager(
                        new FormulaHolder(viewFormula, calculationFormula), cellsUsingInFormula));
            }

            return (false, null);
        }

        /// <summary>
        /// Scans characters left to right and asks every available operation about each one. It
        /// stops at the first successful replacement, so the next call rescans the new string from
        /// its start.
        /// </summary>
        private bool TryGetFormulaForCalculation(ref string formula)
        {
            for (int i = 0; i < formula.Length; i++)
            {
                foreach (var tableOperation in TableFormulaManager.Instance.AvailableOperationsList)
                {
                    if (tableOperation.CheckFunctionMatching(formula[i]))
                    {
                        var (isGetFormula, newFormula) =
                            tableOperation.GetFormulaAfterReplacingFromViewingToCalculatingSymbol(formula, i);

                        if (isGetFormula)
                        {
                            formula = newFormula;
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }

        private string ReplaceCommasInFormula(string formula)
        {
            // For example "2,5 + 1" becomes "2.5 + 1"; every comma is replaced, wherever it
            // appears.
            return formula.Replace(",",".");
        }
        
        /// <summary>
        /// Returns to the editing step. It takes table cells out of gathering mode, focuses the
        /// field with the caret at the end of its text, blocks the table, unblocks the creator
        /// panel and resets the added-cells label.
        /// </summary>
        public override void StartCreatingFormula()
        {
            TableFormulaManager.Instance.OpenCustomFormulaCreatorWindow();
            TableFormulaManager.Instance.UnsetTableCellsToGatheringMode();
            SelectFieldAndMoveCaret(inputFieldHolder.GetTextLength());
            SetStateToCustomTableBlocker(true);
            SetStateToCreatorFormulaBlocker(false);
            ClearTextOfAddedCells();
        }

        public override void FinishCellsGatheringStep()
        {
            // Relies on the newest gathered cell being last in the list. StartCreatingFormula
            // resets the label and it is rebuilt afterwards, so this order matters.
            ResetCountOfNewGatheredCells();
            StartCreatingFormula();
            InsertTextAtCaretPosition(BuildCellTextForFormulaWithIndex(cellsUsingInFormula.Count - 1));
            UpdateTextOfAddedCells();
        }

        public override void CancelCellChoosingForCustomFormula()
        {
            // Drops the last cell only when ShouldRemoveLastCell allows it, then resets the
            // new-cell counter before going back to editing.
            DeactivateLastCellAndResetCount();
            StartCreatingFormula();
        }

        public void CancelCustomFormulaCreation()
        {
            // Removes every cell, empties the field and the label, then hands control back to the
            // main window.
            DeactivateAndRemoveAllCells();
            ClearInputField();
            ClearTextOfAddedCells();
            TableFormulaManager.Instance.OpenMainWindowAndResetGatheringState();
        }

        public void TryAddCell()
        {
            // Mirror of StartCreatingFormula: the table is unblocked for picking while the creator
            // panel is blocked.
            TableFormulaManager.Instance.StartGatheringCells();
            SetStateToCustomTableBlocker(false);
            SetStateToCreatorFormulaBlocker(true);
        }

        private void UpdateTextOfAddedCells()
        {
            // Cell texts are joined with no separator. With no cells, the localized empty-list
            // label is shown instead.
            this.textWithAddedCells.text = string.Empty;
            if (cellsUsingInFormula.Count > 0)
            {
                for (int i = 0; i < cellsUsingInFormula.Count; i++)
                    this.textWithAddedCells.text += BuildCellTextForFormulaWithIndex(i);
            }
            else
                ClearTextOfAddedCells();
        }

        public void InsertTextAtCaretPosition(string textToInsert)
        {
            var caretPosition = inputFieldHolder.GetCaretPosition();
            var formulaText = inputFieldHolder.GetText();
            
            InsertTextAtPosition(textToInsert, formulaText, caretPosition);
        }

        private void InsertTextAtPosition(string textToInsert, string original, int caretPos)
        {
            // For "a+" with the caret at 2 and an insert of "b", the field becomes "a+b" and the
            // caret moves to 3, right after the insertion.
            var result = original.Insert(caretPos, textToInsert);
            inputFieldHolder.SetText(result);
            SelectFieldAndMoveCaret(caretPos + textToInsert.Length);
        }

        private void SelectFieldAndMoveCaret(int newCaretPos)
        {
            SelectInputField();
            inputFieldHolder.SetCaretPosition(newCaretPos);
        }

        private void SelectInputField()
        {
            inputFieldHolder.Select();
        }

        private void DeactivateAndRemoveAllCells()
        {
            // Iterates over a snapshot so the loop stays valid if removing a cell changes
            // cellsUsingInFormula.
            var copy = cellsUsingInFormula.ToList();
            foreach (var cell in copy)
            {
                DeactivateAndRemoveCell(cell);
            }
        }

        private void DeactivateLastCellAndResetCount()
        {
            DeactivateLastCellAndRemove();
            ResetCountOfNewGatheredCells();
        }

        private void DeactivateLastCellAndRemove()
        {
            if (cellsUsingInFormula.Count > 0)
            {
                if (ShouldRemoveLastCell())
                    DecrementCountAndDeactivateAndRemoveCell(
                        cellsUsingInFormula[cellsUsingInFormula.Count - 1]);
            }
        }

        private void SetStateToCreatorFormulaBlocker(bool state)
        {
            creatorFormulaBlocker.SetActive(state);
        }
        
        private void SetStateToCustomTableBlocker(bool state)
        {
            customTableBlocker.SetActive(state);
        }
        
        private void ClearTextOfAddedCells()
        {
            this.textWithAddedCells.text = LanguageControl.languagecontrol.GetbyIndex(NO_CELL_ADDED_LABEL_ID);
        }
        
        private void ClearInputField()
        {
            inputFieldHolder.SetText(string.Empty);
        }
    }
}
