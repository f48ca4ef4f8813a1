/*
 * Stores a formula in two forms, one for display and one for calculation, together with an IsEmpty
 * flag.
 */
namespace Assets.Scripts.CL
{
    public class FormulaHolder
    {
        public string FormulaForViewing;
        public string FormulaForCalculation;
        /// <summary>
        /// Set only by the constructors and Reset; assigning the strings directly does not update
        /// it.
        /// </summary>
        public bool IsEmpty;
    
        public FormulaHolder()
        {
            Reset();
        }

        public FormulaHolder(string formulaForViewing, string formulaForCalculation)
        {
            FormulaForViewing = formulaForViewing;
            FormulaForCalculation = formulaForCalculation;
            IsEmpty = false;
        }
    
        public void Reset()
        {
            FormulaForViewing = string.Empty;
            FormulaForCalculation = string.Empty;
            IsEmpty = true;
        }
    }
}
