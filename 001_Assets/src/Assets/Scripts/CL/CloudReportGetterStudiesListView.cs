/*
 * Binds studies tab entry data to cloud report getter study unit rows.
 */
using Assets.Scripts.CL.UI;
using CL.UI;

namespace Assets.Scripts.CL
{
    public class CloudReportGetterStudiesListView : UnitsOfGroupListView<StudiesTabEntryData, StudyUnitGUIAtCloudReportGetter>
    {
    }
}
