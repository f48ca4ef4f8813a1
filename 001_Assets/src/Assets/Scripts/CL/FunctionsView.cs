/*
 * A data view showing operation symbols as FunctionGUI elements.
 */
namespace Assets.Scripts.CL
{
    public class FunctionsView : FlexibleSizeDataView<FunctionData, FunctionGUI>
    {
        
    }
}
