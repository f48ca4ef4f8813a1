namespace Assets.Scripts.CL.Functions
{
    /// <summary>
    /// Base for formula symbols. Only operations that need rewriting override the replacement
    /// method.
    /// </summary>
    public abstract class TableOperation
    {
        public abstract char GetOperationSymbolForViewing();

        /// <summary>
        /// first param - whether the process has been started
        /// second parameter - changed formula
        /// </summary>
        /// <param name="formula">formula initial </param>
        /// <param name="caretPosition">caret position </param>
        public virtual (bool, string) GetFormulaAfterReplacingFromViewingToCalculatingSymbol(string formula, int caretPosition)
        {
            // The false flag means this symbol needs no rewrite and the formula comes back
            // unchanged.
            return (false, formula);
        }

        public bool CheckFunctionMatching(char value)
        {
            return GetOperationSymbolForViewing() == value;
        }
    }
}
