/*
 * Tab group data tagged with a ReportsFilters value, shown in the report filter list.
 */
using Assets.Scripts.CL;

namespace CL.UI.Filters
{
    public class ReportFilterData : DataWithFilterType<ReportsFilters>
    {
        public ReportFilterData(string id, string groupLabel, ReportsFilters filterType) : base(id, groupLabel, filterType) { }
    }
}
