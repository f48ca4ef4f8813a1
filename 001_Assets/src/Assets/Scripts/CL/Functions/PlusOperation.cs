/*
 * Maps the '+' symbol and keeps the base default, which returns false and leaves formulas
 * unchanged.
 */
namespace Assets.Scripts.CL.Functions
{
    public class PlusOperation : TableOperation
    {
        private const char OPERATION_SYMBOL_FOR_VIEWING = '+';
        
        public override char GetOperationSymbolForViewing()
        {
            return OPERATION_SYMBOL_FOR_VIEWING;
        }
    }
}
