/*
 * Closes the generic Binder over Block and WidgetView, adding no members.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;
public class WidgetBinder : Binder<Block, WidgetView>
{
}
