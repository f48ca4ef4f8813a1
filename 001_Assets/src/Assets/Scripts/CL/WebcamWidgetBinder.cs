/*
 * Pairs WebcamBlock with WebcamWidgetView through the generic Binder and adds no members.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class WebcamWidgetBinder: Binder<WebcamBlock, WebcamWidgetView>
    {
        
    }
}
