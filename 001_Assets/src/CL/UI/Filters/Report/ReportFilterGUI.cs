/*
 * Report filter list item. It shows the data's Label, and a click passes its data to the report
 * filter window, which chooses it and opens the next filter window.
 */
using Assets.Scripts.CL.UI;
using CL.Tags;
using CL.UI.Filters;

namespace CL.UI.Filters.Report
{
    public class ReportFilterGUI : ClickableViewElementGUI<ReportFilterData>
    {
        protected override void UpdateGUI()
        {
            base.UpdateGUI();
            labelText.SetText(data.Label);
        }
        public override void OnClick()
        {
            CloudReportFilterWindow.Instance.ChooseTagAndOpenNextFilterWindow(data);
        }
    }
}
