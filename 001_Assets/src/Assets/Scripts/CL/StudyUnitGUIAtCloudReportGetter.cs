/*
 * On click, sends the study to the cloud report window as a Study filter, with its id as a string
 * and its label.
 */
using Assets.Scripts.CL.Reports;
using CL.UI;
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public class StudyUnitGUIAtCloudReportGetter : StudyUnitGUI
    {
        public override void OnClick()
        {
            CloudReportGetterWindow.Instance.OnFilterElementChosen(new ReportFilterData(data.ID.ToString(), data.Label, ReportsFilters.Study));
        }
    }
}
