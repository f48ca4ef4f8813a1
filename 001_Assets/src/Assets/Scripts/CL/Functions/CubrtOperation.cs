/*
 * Rewrites a cube-root symbol at the caret into a Pow call with exponent 1/3. The operand is the
 * token that FormulaParser finds after the symbol.
 */
namespace Assets.Scripts.CL.Functions
{
    public class CubrtOperation : TableOperation
    {
        private const char OPERATION_SYMBOL_FOR_VIEWING = '∛';
        private const string OPERATION_SYMBOL_FOR_CALCULATING = "Pow";
        private const string CUBE_DEGREE = "1/3";
        
        public override char GetOperationSymbolForViewing()
        {
            return OPERATION_SYMBOL_FOR_VIEWING;
        }

        public override (bool, string) GetFormulaAfterReplacingFromViewingToCalculatingSymbol(string formula, int caretPosition)
        {
            FormulaParser.TokenResult tokenAfterOperatorResult = FormulaParser.FindNextToken(formula, caretPosition);
            string tokenAfterOperator = tokenAfterOperatorResult.Value;
            string newFormula = OPERATION_SYMBOL_FOR_CALCULATING + "(" + tokenAfterOperator + ", " + CUBE_DEGREE + ")";
            // NotFound has Position -1, so the removal then runs to the end of the formula. For
            // "3+∛" with caret 2 the result is "3+Pow(, 1/3)".
            int removalEnd = tokenAfterOperatorResult.Position < 0 ? formula.Length : tokenAfterOperatorResult.Position + tokenAfterOperatorResult.Length;
            // Example: "2+∛27" with caret 2 finds "27" at index 3 with length 2. The span from 2
            // to 5 is replaced, giving "2+Pow(27, 1/3)".
            string formulaInStringFormat = formula.Remove(caretPosition, removalEnd - caretPosition).Insert(caretPosition, newFormula);
            
            return (true, formulaInStringFormat);
        }
    }
}
