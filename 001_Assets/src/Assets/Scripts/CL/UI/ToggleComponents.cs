/*
 * Binds the generic widget components to a ToggleBlock with no added behaviour.
 */
namespace Assets.Scripts.CL.UI
{
    public class ToggleComponents : WidgetComponentsTyped<ToggleBlock>
    {
    }
}
