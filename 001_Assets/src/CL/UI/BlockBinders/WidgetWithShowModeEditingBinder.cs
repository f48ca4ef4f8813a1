/*
 * Binder that pairs BlockWithShowInReportSwitching with WidgetWithShowModeEditingView through the
 * generic base and has no members of its own.
 */
using Assets.Scripts.CL;
using Assets.Scripts.CL.UI;

namespace CL.UI.BlockBinders
{
    public class WidgetWithShowModeEditingBinder :
        Binder<BlockWithShowInReportSwitching, WidgetWithShowModeEditingView>
    {
    }
}
