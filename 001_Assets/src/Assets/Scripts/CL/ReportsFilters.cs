/*
 * Report filter kinds: study, pupil, date range, or None.
 */
namespace Assets.Scripts.CL
{
    public enum ReportsFilters { Study, Pupil, DateRange, None };
}
