/*
 * Lists study entries as clickable units for the cloud report study picker.
 */
using Assets.Scripts.CL.UI;
using CL.UI;

namespace Assets.Scripts.CL
{
    public class CloudReportGetterStudiesClickableListView : UnitsOfGroupClickableListView<StudiesTabEntryData,
        StudyUnitGUIAtCloudReportGetter>
    {
    }
}
