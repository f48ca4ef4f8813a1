/*
 * Binds the generic widget components to a WebcamBlock with no added behaviour.
 */
namespace Assets.Scripts.CL
{
    public class WebcamComponents : WidgetComponentsTyped<WebcamBlock>
    {
    }
}
