/*
 * Rewrites a square-root symbol at the caret into a Sqrt call around the token FormulaParser finds
 * after it. Everything before the caret is kept.
 */
namespace Assets.Scripts.CL.Functions
{
    public class SqrtOperation : TableOperation
    {
        private const char OPERATION_SYMBOL_FOR_VIEWING = '√';
        private const string OPERATION_SYMBOL_FOR_CALCULATING = "Sqrt";
        
        public override char GetOperationSymbolForViewing()
        {
            return OPERATION_SYMBOL_FOR_VIEWING;
        }
        
        public override (bool, string) GetFormulaAfterReplacingFromViewingToCalculatingSymbol(string formula, int caretPosition)
        {
            FormulaParser.TokenResult tokenAfterOperatorResult = FormulaParser.FindNextToken(formula, caretPosition);
            string tokenAfterOperator = tokenAfterOperatorResult.Value;
            string newFormula = OPERATION_SYMBOL_FOR_CALCULATING + "(" + tokenAfterOperator + ")";
            // With no operand, the removal runs to the end of the formula. For example, "3+√" with
            // caret 2 becomes "3+Sqrt()".
            int removalEnd = tokenAfterOperatorResult.Position < 0 ? formula.Length : tokenAfterOperatorResult.Position + tokenAfterOperatorResult.Length;
            // Example: "√16" with caret 0 finds "16" at index 1. The span from 0 to 3 is replaced
            // with "Sqrt(16)".
            string formulaInStringFormat = formula.Remove(caretPosition, removalEnd - caretPosition).Insert(caretPosition, newFormula);
            
            return (true, formulaInStringFormat);
        }
    }
}
