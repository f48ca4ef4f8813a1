/*
 * Builds a formula for the mean of the gathered cells, and starts creation through the same
 * gathering flow as the sum creator.
 */
using CL.Blocks.CustomTable;

namespace Assets.Scripts.CL
{
    public class ArithmeticAverageFormulaCreator : FormulaCreator
    {
        public override (bool, FormulaManager) TryCreateFormula()
        {
            string text = string.Empty;

            for (int i = 0; i < cellsUsingInFormula.Count; i++)
            {
                text += BuildCellTextForFormulaWithIndex(i);

                if (i != cellsUsingInFormula.Count - 1)
                {
                    text += " + ";
                }
            }

            // With no gathered cells there is no mean to build.
            if (cellsUsingInFormula.Count == 0)
            {
                return (false, null);
            }

            // The count is appended as a literal, so texts a, b and c become "(a + b + c) / 3".
            // The same string serves as both the view formula and the calculation formula.
            text = "(" + text + ") / " + cellsUsingInFormula.Count;

            return (true,
                new FormulaManager(
                    new FormulaHolder(text, text), cellsUsingInFormula));
        }

        /// <summary>
        /// The formula window, gathering state, info window and cell attaching are triggered in
        /// this order.
        /// </summary>
        public override void StartCreatingFormula()
        {
            TableFormulaManager.Instance.OpenDefaultFormulaCreatorWindow();
            TableFormulaManager.Instance.SetGatheringState();
            TableFormulaManager.Instance.ShowCellsGatheringInfoWindow();
            TableFormulaManager.Instance.AttachVerticalAndHorizontalCellsUsingInFormula();
        }
    }
}
