/*
 * Evaluates a stored formula with NCalc over a list of table cells and reports each new result.
 * The Expression is built once from the calculation form of the formula, and the cell at position
 * i supplies parameter cell{i}. After SubscribeToCellsChangingEvent, any cell value change
 * re-reads every cell. The expression is evaluated and the callback given the result only if every
 * cell parses as a float. The static test evaluates a candidate formula with fixed values to
 * decide whether it is usable.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.CL.UI;
using NCalc;
using NCalc.Exceptions;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FormulaManager
    {
        private FormulaHolder formulaHolder;
        private Expression expressionFormula;
        private Action<float> onFormulaResultUpdatedAction;
        
        /// <summary>
        /// Order matters: a cell's index in this list is its variable number in the formula.
        /// </summary>
        public List<ITableCell> CellsUsingInFormula { get; private set; }
        public List<CustomTableRowElementInputFieldData> CellsDatasUsingInFormula { get; private set; } = new List<CustomTableRowElementInputFieldData>();

        /// <summary>
        /// Value given to every variable when a formula is test-evaluated.
        /// </summary>
        private const int TEMP_VALUE_FOR_TEST = 2;

        public FormulaManager(FormulaHolder formulaHolder, List<ITableCell> cellsUsingInFormula)
        {
            this.formulaHolder = formulaHolder;
            this.CellsUsingInFormula = cellsUsingInFormula;
            expressionFormula = new Expression(formulaHolder.FormulaForCalculation);

            InitCellsDatasList();
        }

        /// <summary>
        /// Copies each cell's row element info once, at construction; later changes to the cell
        /// list are not reflected here.
        /// </summary>
        private void InitCellsDatasList()
        {
            foreach (var cell in CellsUsingInFormula)
            {
                CellsDatasUsingInFormula.Add(cell.GetData().RowElementInfo);
            }
        }

        public FormulaHolder GetFormulaHolder()
        {
            return formulaHolder;
        }

        public string GetFormulaForViewing()
        {
            return formulaHolder.FormulaForViewing;
        }

        public void SetOnFormulaResultUpdatedAction(Action<float> onFormulaResultUpdatedAction)
        {
            this.onFormulaResultUpdatedAction = onFormulaResultUpdatedAction;
        }

        public void TryHighlightCellsAttachedToFormulaCell()
        {
            for (int index = 0; index < CellsUsingInFormula.Count; index++)
            {
                var variableName = FormulaCreator.BuildCellTextForFormulaWithIndex(index);
                CellsUsingInFormula[index].ActivateGatheredStateAndSetVariableName(variableName);
            }
        }

        public void TryFadeCellsAttachedToFormulaCell()
        {
            foreach (var cell in CellsUsingInFormula)
            {
                cell.DeactivateGatheredState();
            }
        }

        /// <summary>
        /// Unsubscribes first, so calling this again does not register RecalculateFormula twice on
        /// a cell.
        /// </summary>
        public void SubscribeToCellsChangingEvent()
        {
            UnsubscribeFromAllUsingCells();
                
            foreach (var cell in CellsUsingInFormula)
            {
                cell.SubscribeOnValueChanged(RecalculateFormula);
            }
        }

        public void UnsubscribeFromAllUsingCells()
        {
            foreach (var cell in CellsUsingInFormula)
            {
                cell.UnsubscribeOnValueChanged(RecalculateFormula);
            }
        }

        public void Reset()
        {
            TryFadeCellsAttachedToFormulaCell();
            UnsubscribeFromAllUsingCells();
        }

        /// <summary>
        /// The changed value itself is ignored; every cell is read again. Example: cells holding 3
        /// and 4 with cell0+cell1 give 7, passed on as 7f. If any cell holds text that is not a
        /// number, nothing is reported.
        /// </summary>
        private void RecalculateFormula(string value)
        {
            if (TryAssignCellsVariablesInFormula())
            {
                var resultObj = expressionFormula.Evaluate();
                string result = $"{resultObj}";
                onFormulaResultUpdatedAction?.Invoke(float.Parse(result));
            }
        }

        /// <summary>
        /// Stops at the first cell that fails to parse; the parameters already set for earlier
        /// cells stay on the expression.
        /// </summary>
        private bool TryAssignCellsVariablesInFormula()
        {
            for (int index = 0; index < CellsUsingInFormula.Count; index++)
            {
                string cellTextArgument = FormulaCreator.BuildCellTextForFormulaWithIndexWithoutBrackets(index);

                if (float.TryParse(CellsUsingInFormula[index].GetTextFromField(), out float result))
                {
                    expressionFormula.Parameters[cellTextArgument] = result;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A formula passes if it evaluates with every variable set to 2; for example,
        /// [cell0]/[cell1] evaluates to 1. NCalc parse or evaluation errors are logged and return
        /// false, while other exception types propagate to the caller.
        /// </summary>
        public static bool TestFormulaOnCorrectness(string formula, List<ITableCell> cellsUsingInFormula)
        {
            Expression expression = new Expression(formula);

            void AssignTestVariableForTestExpression()
            {
                for (int index = 0; index < cellsUsingInFormula.Count; index++)
                {
                    string tempVariableName = FormulaCreator.BuildCellTextForFormulaWithIndexWithoutBrackets(index);
                    expression.Parameters[tempVariableName] = TEMP_VALUE_FOR_TEST;
                }
            }
            
            AssignTestVariableForTestExpression();
            
            try
            {
                expression.Evaluate();
                return true;
            }
            catch (NCalcParserException ex)
            {
                Debug.LogError("Error parsing the expression: " + ex.Message);
                return false;
            }
            catch (NCalcEvaluationException ex)
            {
                Debug.LogError("Error evaluating the expression: " + ex.Message);
                return false;
            }
            catch (NCalcException ex)
            {
                Debug.LogError("Error while testing the expression: " + ex.Message);
                return false;
            }
        }
    }
}
