/*
 * Fills the report list panel and its header. The header names the student and/or study the
 * request was filtered by, preferring a name or label found in the results and falling back to the
 * numeric ID. Columns that the filter makes redundant are hidden in each entry.
 */
using System.Linq;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ReportListController : MonoBehaviour
    {
        [SerializeField] private ReportListView reportList;
        [SerializeField] private TMP_Text label;
        [SerializeField] private GameObject emptyMessageObj;

        private const string REPORTS_FOR_STUDY_LABEL = "newcl_label_1315";
        private const string REPORTS_OF_STUDENT = "newcl_label_1312";


        private void Start()
        {
            reportList.Init();
        }

        /// <summary>
        /// An ID above zero counts as a filter. For student 5 and research 7, the text is the
        /// localized student label plus the name, then " &amp;&amp; ", then the localized study
        /// label plus the label. With neither set, the header is empty.
        /// </summary>
        public void SetReportHeaderAndShowReportList(CloudReportRequest request, ReportResponseData[] reports)
        {
            string labelText = "";

            if (request.student > 0)
            {
                TryGetStudentName(reports, out string studentName);
                string name = string.IsNullOrEmpty(studentName) ? request.student.ToString() : studentName;
                labelText += LanguageControl.languagecontrol.GetbyIndex(REPORTS_OF_STUDENT) + " " + name;
            }

            if (request.research > 0)
            {
                if (request.student > 0)
                {
                    labelText += " && ";
                }

                TryGetResearchLabel(reports, out string studyLabel);
                string studyLabelOrId = string.IsNullOrEmpty(studyLabel) ? request.research.ToString() : studyLabel;
                labelText += LanguageControl.languagecontrol.GetbyIndex(REPORTS_FOR_STUDY_LABEL) + " " + studyLabelOrId;
            }

            label.text = labelText;
            ShowReportList(reports);
            // Runs after the list is filled so the built entries exist. The name column shows only
            // when no student filter is set, and the label column only when no study filter is
            // set.
            reportList.SetupView(request.student < 1, request.research < 1);
        }

        /// <summary>
        /// Returns the first non-empty name in order; an empty array or all-empty names give "" and
        /// false.
        /// </summary>
        private bool TryGetStudentName(ReportResponseData[] reports, out string studentName)
        {
            foreach (var report in reports)
            {
                studentName = report.name;
                if (!string.IsNullOrEmpty(studentName)) return true;
            }

            studentName = "";
            return false;
        }

        /// <summary>
        /// result may be null, so the label is read with ?. and such reports are skipped.
        /// </summary>
        private bool TryGetResearchLabel(ReportResponseData[] reports, out string studyLabel)
        {
            foreach (var report in reports)
            {
                studyLabel = report.result?.Label;
                if (!string.IsNullOrEmpty(studyLabel)) return true;
            }

            studyLabel = "";
            return false;
        }

        /// <summary>
        /// The empty message shows exactly when the array has no reports.
        /// </summary>
        private void ShowReportList(ReportResponseData[] reports)
        {
            var sensors = reports.ToList();
            emptyMessageObj.SetActive(sensors.Count == 0);
            reportList.DataElements = sensors;
        }
    }
}
