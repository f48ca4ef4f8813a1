/*
 * Typed widget components for the media block; nothing is added to the base.
 */
namespace Assets.Scripts.CL
{
    public class MediaComponents : WidgetComponentsTyped<MediaBlock>
    {
        
    }
}
