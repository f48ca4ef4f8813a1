/*
 * Non-generic view for BlockWithShowInReportSwitching, so it can be attached as a Unity component.
 */
namespace Assets.Scripts.CL
{
    public class WidgetWithShowModeEditingView : BaseWidgetWithShowModeEditingView<BlockWithShowInReportSwitching>
    {
    }
}
