/*
 * Binds the generic widget components to a TextBlock with no added behaviour.
 */
namespace Assets.Scripts.CL
{
    public class TextComponents : WidgetComponentsTyped<TextBlock>
    {
    }
}
