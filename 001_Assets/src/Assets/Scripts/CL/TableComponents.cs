/*
 * Binds the generic widget components to a CustomTableBlock with no added behaviour.
 */
namespace Assets.Scripts.CL
{
    public class TableComponents : WidgetComponentsTyped<CustomTableBlock>
    {
    }
}
