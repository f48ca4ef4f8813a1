/*
 * Typed widget components for the end-page block; nothing is added to the base.
 */
namespace Assets.Scripts.CL
{
    public class EndPageComponents : WidgetComponentsTyped<EndPageBlock>
    {
        
    }
}
