/*
 * Clickable list that binds ReportFilterData elements to ReportFilterGUI items.
 */
using Assets.Scripts.CL.UI;
using CL.UI.Filters.Report;

namespace CL.UI.Filters
{
    public class ReportFilterView : ClickableListView<ReportFilterData, ReportFilterGUI>
    {

    }
}
