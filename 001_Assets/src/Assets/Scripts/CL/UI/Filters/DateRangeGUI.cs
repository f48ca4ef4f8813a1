using Assets.Scripts.CL.Reports;
using CL.UI.Filters;

namespace Assets.Scripts.CL.UI.Filters
{
    /// <summary>
    /// One date range row; clicking it applies that range as a report filter.
    /// </summary>
    public class DateRangeGUI : ViewElementGUI<DateRangeData>
    {
        protected override void InitGUI()
        {
            base.InitGUI();
            labelText.SetText(data.Label);
        }

        public override void OnClick()
        {
            // The period in days is passed as a string in the filter data, as the window reads it.
            CloudReportGetterWindow.Instance.OnFilterElementChosen(new ReportFilterData(data.DayPeriod.ToString(), data.Label, ReportsFilters.DateRange));
        }
    }
}
