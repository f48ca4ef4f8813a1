/*
 * Saves the current study for a student as a JSON file with the single-file extension. When the
 * study has associated files, the JSON and those files are zipped into an archive, the JSON is
 * deleted, and measurement files among them are removed. The loading indicator covers the whole
 * run, and any exception is logged and turns it off.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Random = UnityEngine.Random;

namespace Assets.Scripts.CL
{
    public static class FileReporter
    {
        public const string REPORT_ARCHIVE_EXTENSION = ".clrep";
        public const string REPORT_SINGLE_FILE_EXTENSION = ".clsrep";


        public static async void CreateReport(long studentID)
        {
            LoadingProgress.isOn = true;
            try
            {
            UnityEngine.Debug.Log("Gathering data for archive report");

            var studyAndFiles = await CanvasCL.Instance.GetDataForReport();
            var fileReport = new FileReport(studyAndFiles.study, studentID);
            // Uses the same naming scheme as ExcelReporter but takes the time from the report
            // object, so the name and the serialized dateTime match.
            var reportName = $"{studentID}_{fileReport.Study.ID}_{fileReport.DateTime}_{UnityEngine.Random.Range(0, int.MaxValue)}"
                .Replace('.', '-')
                .Replace(':', '-')
                .Replace('/', '-');
            var serializedReportName = reportName + REPORT_SINGLE_FILE_EXTENSION;
            var serializedReportPath = Reporter.PATH_TO_SAVED_REPORTS + serializedReportName;
            var serializedFileReport = Newtonsoft.Json.JsonConvert.SerializeObject(fileReport);


            // Written to disk first because the archive below adds it from this path.
            await File.WriteAllTextAsync(serializedReportPath, serializedFileReport);

            if (studyAndFiles.files.FilePaths.Count == 0)
            {
                LoadingProgress.isOn = false;
                UnityEngine.Debug.Log("Report is saved as file " + serializedReportName);
                ConnectionStatus.Instance.ShowGreenMessage("ok");
                return;
            }

            var archivePath = Reporter.PATH_TO_SAVED_REPORTS + reportName + REPORT_ARCHIVE_EXTENSION;

            await Task.Run(() =>
            {
                using (ZipFile archive = new ZipFile(archivePath))
                {
                    // The empty directory argument puts every entry at the archive root, which is
                    // where FileReportGetter looks for reportName plus the single-file extension.
                    archive.AddFile(serializedReportPath, "");

                    foreach (var filePath in studyAndFiles.files.FilePaths)
                    {
                        archive.AddFile(filePath, "");
                    }

                    archive.Save();
                }

                File.Delete(serializedReportPath);

                // Only files whose name without extension is listed in Measurements are deleted;
                // pictures, audio and other sources stay in place.
                foreach (var filePath in studyAndFiles.files.FilePaths)
                {
                    var nameOnly = Path.GetFileNameWithoutExtension(filePath);

                    if (studyAndFiles.files.Measurements.Contains(nameOnly))
                    {
                        File.Delete(filePath);
                    }
                }
            });

            LoadingProgress.isOn = false;
            ConnectionStatus.Instance.ShowGreenMessage("ok");
            UnityEngine.Debug.Log("Report is saved as archive " + archivePath);
            }
            catch (Exception e)
            {
                LoadingProgress.isOn = false;
                UnityEngine.Debug.LogException(e);
            }
        }
    }
}
