/*
 * Base for report filter buttons; its empty data is a ReportFilterData with blank strings and the
 * None filter, flagged false.
 */
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public abstract class ReportFilterButton : FilterButton<ReportsFilters, ReportFilterData>
    {
        protected override (bool, ReportFilterData) GetEmptyData()
        {
            return (false, new ReportFilterData(string.Empty, string.Empty, ReportsFilters.None));
        }
    }
}
