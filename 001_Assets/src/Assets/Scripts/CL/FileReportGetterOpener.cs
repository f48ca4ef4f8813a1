/*
 * Forwards a UI request to choose a report file to ReportController, which hands it to its
 * FileReportGetter.
 */
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FileReportGetterOpener : MonoBehaviour
    {
        public void ChooseFileReport()
        {
            ReportController.Instance.ChooseFileReport();
        }
    }
}
