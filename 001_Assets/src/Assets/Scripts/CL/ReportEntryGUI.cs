/*
 * A clickable list row for one cloud report. A click passes the row's data to
 * CloudReportFilterWindow. Its text joins the optional student name, the optional study label and
 * the time.
 */
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class ReportEntryGUI : ClickableViewElementGUI<ReportResponseData>
    {
        /// <summary>
        /// Each tuple pairs a column's visibility flag, set by SetupView, with the text last built
        /// for it.
        /// </summary>
        private (bool show, string value) studentName;
        private (bool show, string value) studyLabel;
        private (bool show, string value) dateTime;

        public override void OnClick()
        {
            LoadReport();
        }

        private void LoadReport()
        {
            UnityEngine.Debug.Log("Loading report...");
            global::CL.Tags.CloudReportFilterWindow.Instance.LoadCloudReport(data);
        }

        public override void SetData(ReportResponseData newData)
        {
            base.SetData(newData);
            if (newData != null)
            {
                InitEntryGUI();
                ShowModel(true);
            }
            else
            {
                ShowModel(false);
            }
        }

        /// <summary>
        /// With both columns shown the text reads "name label time". If the result is null or its
        /// label is empty, the research ID stands in for the label. A hidden column contributes an
        /// empty string.
        /// </summary>
        private void InitEntryGUI()
        {
            studentName.value = studentName.show ? data.name + " " : string.Empty;
            var resultLabel = data.result == null ? "" : data.result.Label;
            var label = string.IsNullOrEmpty(resultLabel) ? data.research.ToString() : resultLabel;
            studyLabel.value = studyLabel.show ? label + " " : string.Empty;
            dateTime.value = data.time.ToString();
            labelText.SetText(studentName.value + studyLabel.value + dateTime.value);
        }

        public void SetupView(bool showStudentName, bool showStudyLabel)
        {
            studentName.show = showStudentName;
            studyLabel.show = showStudyLabel;
            // The list sets the columns after the entries are filled, so a shown entry's text is built again.
            if (data != null)
            {
                InitEntryGUI();
            }
        }
    }
}
