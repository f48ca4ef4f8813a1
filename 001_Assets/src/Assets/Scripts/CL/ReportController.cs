/*
 * Central point for showing reports, reached through a static Instance. Awake keeps the first
 * instance; a later one replaces it only when PreloaderContent.outOfAccount is set and otherwise
 * destroys itself. Both ShowReport overloads load the study into CanvasCL and then hide the report
 * windows and the enter window.
 */
using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class ReportController : MonoBehaviour
    {
        [SerializeField] private Reporter reporter;
        [SerializeField] private FileReportGetter fileReportGetter;
        [SerializeField] private GameObject reportListPanel;
        public static ReportController Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (PreloaderContent.outOfAccount)
                {
                    Instance = this;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }

            // Only a surviving instance reaches this. Init sets Reporter.PATH_TO_SAVED_REPORTS,
            // which the file reporter and getter use, so it must run before them.
            reporter.Init();
        }

        private void HideAllWindows()
        {
            reporter.HideReportCreator();
            reportListPanel.SetActive(false);
            EnterWindowTabsManager.Instance.CloseEnterWindow();
        }

        public void ChooseFileReport()
        {
            fileReportGetter.ChooseFileReport();
        }

        public void ShowReport(ReportResponseData report)
        {
            CanvasCL.Instance.LoadReport(report.result, report.name);
            HideAllWindows();
        }

        public void ShowReport(Study report, int currentScreenWidth, string studentName)
        {
            CanvasCL.Instance.LoadReport(report, currentScreenWidth, studentName);
            HideAllWindows();
        }
    }
}
