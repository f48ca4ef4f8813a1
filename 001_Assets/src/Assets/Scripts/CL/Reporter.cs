/*
 * Entry point for creating reports. Init fixes the reports folder under persistentDataPath and
 * creates it if needed. A cloud report requires authorization, a chosen student and an available
 * study before CloudReporter runs. A file report needs only an available study. Each failed check
 * shows a red localized message for three seconds.
 */
using System.IO;
using Assets.Scripts.CL.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class Reporter : MonoBehaviour
    {
        [SerializeField] private GameObject startWindow;

        private const string CHOOSE_STUDENT = "newcl_label_1316";
        private const string LAUNCH_STUDY_FIRST = "newcl_label_1332";
        private const string REQUIRE_AUTHORIZATION = "newcl_label_1380";

        private const string CREATE_CLOUD_REPORT_LABEL = "newcl_label_1421";

        private CloudReporter cloudReporter;

        private const string REPORTS_PATH_WIN = "\\StudyReports\\";
        private const string REPORTS_PATH_LIN = "/StudyReports/";
        private const string AUTHORIZE_FIRST_LABEL = "newcl_label_1380";
        public static Reporter Instance;

        /// <summary>
        /// Null until Init runs, which ReportController does in its Awake; every other report path
        /// is built by concatenating onto this value.
        /// </summary>
        public static string PATH_TO_SAVED_REPORTS
        {
            get;
            private set;
        }

        public void Awake()
        {
            SingletonHelper.TrySetInstance(Instance, this, (newInstance) => Instance = newInstance);
        }

        public void Init()
        {
            // The trailing slash lets callers append file names directly.
            PATH_TO_SAVED_REPORTS = Application.persistentDataPath + REPORTS_PATH_LIN;
            
            if (!Directory.Exists(PATH_TO_SAVED_REPORTS))
            {
                Directory.CreateDirectory(PATH_TO_SAVED_REPORTS);
            }
            
            cloudReporter = new CloudReporter();
        }

        /// <summary>
        /// An unauthorized user gets the red message here, before the student or study is checked.
        /// </summary>
        public void CreateCloudReport(long studentId)
        {
            var isAuthorized = Authorization.AuthorizationController.Instance.IsAuthorized;

            if (isAuthorized)
            {
                if (CheckStudentAndStudyIDsForCloudReport())
                {
                    cloudReporter.CreateReport(studentId);
                }
            }
            else
            {
                LoadingProgress.instance.RedProgramMessageShow(REQUIRE_AUTHORIZATION, null, 3.0f);
            }
        }

        /// <summary>
        /// Uses the ID of the student currently chosen in StudentPanels; only the study is checked.
        /// </summary>
        public void CreateFileReport()
        {
            if (CheckStudyForFileReport())
            {
                FileReporter.CreateReport(StudentPanels.Instance.ChosenStudent.ID);
            }
        }

        /// <summary>
        /// &amp;&amp; stops at the first failing check, so only that check's message is shown.
        /// </summary>
        private bool CheckStudentAndStudyIDsForCloudReport() => IsStudentExists() && IsStudyAvailable() && IsUserAuthorized();
        private bool CheckStudyForFileReport() => IsStudyAvailable();

        private bool IsStudentExists()
        {
            if (!StudentPanels.Instance.ChosenStudent.Exist)
            {
                UnityEngine.Debug.LogError("Choose student first");
                LoadingProgress.instance.RedProgramMessageShow(CHOOSE_STUDENT, null, 3.0f);
                return false;
            }

            return true;
        }

        private bool IsStudyAvailable()
        {
            if (!CanvasCL.Instance.IsStudyAvailable)
            {
                UnityEngine.Debug.LogError("Wrong study ID");
                LoadingProgress.instance.RedProgramMessageShow(LAUNCH_STUDY_FIRST, null, 3.0f);
                return false;
            }

            return true;
        }

        private bool IsUserAuthorized()
        {
            if (!Authorization.AuthorizationController.Instance.IsAuthorized)
            {
                LoadingProgress.instance.RedProgramMessageShow(REQUIRE_AUTHORIZATION, null, 3.0f);
                return false;
            }

            return true;
        }

        public void HideReportCreator()
        {
            gameObject.SetActive(false);
        }

        public void OpenStartWindow()
        {
            TurnOffAllWindows();
            startWindow.SetActive(true);
        }

        public void OpenChooseStudentWindow()
        {
            TurnOffAllWindows();
            // CreateCloudReport is passed as the callback, so the report is created with the ID of
            // the student picked in that panel.
            StudentPanels.Instance.OpenChooseStudentPanel(CREATE_CLOUD_REPORT_LABEL, CreateCloudReport);
        }

        private void TurnOffAllWindows()
        {
            startWindow.gameObject.SetActive(false);
        }
    }
}
