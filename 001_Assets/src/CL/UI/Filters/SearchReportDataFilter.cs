/*
 * Search field specialised for report filter data.
 */
using UnityEngine;

namespace CL.UI.Filters
{
    public class SearchReportDataFilter : SearchFilter<ReportFilterData>
    {
    }
}
