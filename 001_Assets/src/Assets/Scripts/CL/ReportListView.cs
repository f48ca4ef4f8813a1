/*
 * Displays ReportResponseData items through ReportEntryGUI elements and passes column visibility
 * to each built element.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class ReportListView : FlexibleSizeDataView<ReportResponseData, ReportEntryGUI>
    {
        private List<ReportResponseData> reports;

        public void SetupView(bool showStudentName, bool showStudyLabel)
        {
            foreach (var entry in ViewElements)
            {
                entry.SetupView(showStudentName, showStudyLabel);
            }
        }
    }
}
