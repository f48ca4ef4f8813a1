/*
 * Builds a formula that adds up every gathered cell, and starts creation through the shared
 * gathering flow of the table formula manager.
 */
using CL.Blocks.CustomTable;

namespace Assets.Scripts.CL
{
    public class AllCellsSumFormulaCreator : FormulaCreator
    {
        public override (bool, FormulaManager) TryCreateFormula()
        {
            string text = string.Empty;

            // For cells whose texts are a, b and c, the text becomes "a + b + c". With no cells
            // the text stays empty and the result still reports true.
            for (int i = 0; i < cellsUsingInFormula.Count; i++)
            {
                text += BuildCellTextForFormulaWithIndex(i);

                if (i != cellsUsingInFormula.Count - 1)
                {
                    text += " + ";
                }
            }

            return (true,
                new FormulaManager(
                    new FormulaHolder(text, text), cellsUsingInFormula));
        }

        public override void StartCreatingFormula()
        {
            TableFormulaManager.Instance.OpenDefaultFormulaCreatorWindow();
            TableFormulaManager.Instance.SetGatheringState();
            TableFormulaManager.Instance.ShowCellsGatheringInfoWindow();
            TableFormulaManager.Instance.AttachVerticalAndHorizontalCellsUsingInFormula();
        }
    }
}
