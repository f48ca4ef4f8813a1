/*
 * Row for a pupil that shows the pupil's name. On click it sends CloudReportGetterWindow a Pupil
 * report filter built from the pupil's ID as a string and the pupil's name.
 */
using TMPro;
using CL.UI.Filters;
using Assets.Scripts.CL.Reports;

namespace Assets.Scripts.CL.UI.ListView
{
    public class PupilElementGUI : ViewElementGUI<PupilInClassData>
    {
        protected override void InitGUI()
        {
            base.InitGUI();
            labelText.SetText(data.Name);
        }

        public override void OnClick()
        {
            CloudReportGetterWindow.Instance.OnFilterElementChosen(new ReportFilterData(data.ID.ToString(), data.Name, ReportsFilters.Pupil));
        }
    }
}
