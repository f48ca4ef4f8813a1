/*
 * List view pairing DateRangeData with DateRangeGUI rows.
 */
using Assets.Scripts.CL.UI.Filters;

namespace Assets.Scripts.CL.UI.ListView
{
    public class DateRangeListView : ListView<DateRangeData, DateRangeGUI>
    {
        
    }
}
