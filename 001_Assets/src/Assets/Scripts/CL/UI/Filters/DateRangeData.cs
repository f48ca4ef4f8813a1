namespace Assets.Scripts.CL.UI.Filters
{
    /// <summary>
    /// A report date range: the reports of the last DayPeriod days, shown under Label.
    /// </summary>
    public class DateRangeData
    {
        public readonly int DayPeriod;
        public readonly string Label;

        public DateRangeData(int dayPeriod, string label)
        {
            DayPeriod = dayPeriod;
            Label = label;
        }
    }
}
