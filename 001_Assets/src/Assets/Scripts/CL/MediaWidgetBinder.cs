/*
 * Pairs MediaBlock with MediaWidgetView through Binder, adding no members.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class MediaWidgetBinder : Binder<MediaBlock, MediaWidgetView>
    {
    }
}
