/*
 * Rewrites an infix '^' into a Pow call. Its arguments are the tokens FormulaParser finds before
 * and after the symbol. The whole span from the first token's start to the second token's end is
 * replaced.
 */
namespace Assets.Scripts.CL.Functions
{
    public class PowOperation : TableOperation
    {
        private const char OPERATION_SYMBOL_FOR_VIEWING = '^';
        private const string OPERATION_SYMBOL_FOR_CALCULATING = "Pow";
        
        public override char GetOperationSymbolForViewing()
        {
            return OPERATION_SYMBOL_FOR_VIEWING;
        }

        public override (bool, string) GetFormulaAfterReplacingFromViewingToCalculatingSymbol(string formula, int caretPosition)
        {
            FormulaParser.TokenResult tokenBeforeOperatorResult = FormulaParser.FindPreviousToken(formula, caretPosition);
            string tokenBeforeOperator = tokenBeforeOperatorResult.Value;
            
            FormulaParser.TokenResult tokenAfterOperatorResult = FormulaParser.FindNextToken(formula, caretPosition);
            string tokenAfterOperator = tokenAfterOperatorResult.Value;
            
            string newFormula = OPERATION_SYMBOL_FOR_CALCULATING + "(" + tokenBeforeOperator + ", " + tokenAfterOperator + ")";
            // Both tokens must be found, because NotFound carries Position -1 and string.Remove
            // throws on a negative start. Example: "2 ^ 3" with caret 2 finds tokens at 0 and 4,
            // so five characters become "Pow(2, 3)".
            string formulaInStringFormat = formula.Remove(tokenBeforeOperatorResult.Position, tokenAfterOperatorResult.Position + tokenAfterOperatorResult.Length - tokenBeforeOperatorResult.Position).Insert(tokenBeforeOperatorResult.Position, newFormula);
            
            return (true, formulaInStringFormat);
        }
    }
}
