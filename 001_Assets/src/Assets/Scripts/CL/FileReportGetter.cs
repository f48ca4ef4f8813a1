/*
 * Lets the user pick a saved report and shows it. ChooseFileReport stores the screen resolution
 * and opens the system explorer at the reports folder. OnFileChosen routes by extension: a
 * single-file report is deserialized directly, and anything else is treated as a zip archive. An
 * archive is unpacked once into a folder named after it, with deletion scheduled for a delayed
 * quit. Measurement files found there are preloaded before the report is shown.
 * currentScreenResolution is set before the explorer opens and read when the chosen report is
 * displayed.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using Ionic.Zip;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class FileReportGetter : MonoBehaviour
    {
        private const string EVENT_LOCATION = nameof(FileReportGetter);
        private Vector2Int currentScreenResolution;


        public void ChooseFileReport()
        {
            // Captured before the explorer opens and used later in the callback, so the report is
            // laid out for the width in effect when the choice began.
            currentScreenResolution = CanvasScalerManager.GetCurrentResolution();
            FileExplorerManager.Instance.ShowSystemFolderExplorer(
                OnFileChosen,
                FileExplorerManager.SystemExplorerSettings.FileReportsNCL,
                Reporter.PATH_TO_SAVED_REPORTS
                );
        }

        /// <summary>
        /// A false correctFileSize only logs and stops; no event is sent and nothing is loaded.
        /// </summary>
        private async void OnFileChosen(string filePath, byte[] bytes, bool correctFileSize)
        {
            if (!correctFileSize)
            {
                UnityEngine.Debug.LogError("invalid file size");
                return;
            }

            SendEvent(UserEventType.EventType.ChooseFileReport, "Choose file report");

            // The name without its last extension selects the unpacked folder, and the extension
            // decides the report kind.
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            var extension = Path.GetExtension(filePath);

            if (extension == FileReporter.REPORT_SINGLE_FILE_EXTENSION)
            {
                await LoadSingleFileReport(filePath);
                return;
            }

            // Every extension other than the single-file one lands here, not just the archive
            // extension.
            LoadArchiveReport(filePath, fileNameWithoutExtension);
        }

        private async Task LoadSingleFileReport(string filePath)
        {
            UnityEngine.Debug.Log("It's single-file report");
            var fileReport = await DeserializeReport(filePath);

            UnityEngine.Debug.Log($"Loading report. Student: {fileReport.StudentID}, created: {fileReport.DateTime}");
            ReportController.Instance.ShowReport(fileReport.Study, currentScreenResolution.x, $"Student ID: {fileReport.StudentID}");
        }

        /// <summary>
        /// For ".../report.clrep" the folder is PATH_TO_SAVED_REPORTS + "report" and the content is
        /// "report/report.clsrep". This matches FileReporter, which adds the JSON at the archive
        /// root. If the folder already exists, extraction and the cleanup hook are skipped and its
        /// current contents are reused.
        /// </summary>
        private async void LoadArchiveReport(string archivePath, string nameOnly)
        {
            var unpackedDirectoryPath = Reporter.PATH_TO_SAVED_REPORTS + nameOnly;

            if (!Directory.Exists(unpackedDirectoryPath))
            {
                LoadingProgress.isOn = true;
                await Task.Run(() =>
                {
                    var archive = ZipFile.Read(archivePath);
                    Directory.CreateDirectory(unpackedDirectoryPath);
                    ExtractArchive(archive, unpackedDirectoryPath);
                });
                LoadingProgress.isOn = false;

                // Each fresh extraction adds its own handler; the 100 ms delay precedes the
                // recursive delete of that folder.
                Statistics.OnDelayedQuitPressed += () =>
                {
                    SafeTaskRunner.Run(async () =>
                    {
                        await Task.Delay(100);
                        Directory.Delete(unpackedDirectoryPath, true);
                    });
                };
            }

            var reportContentPath = unpackedDirectoryPath + "/" + nameOnly + FileReporter.REPORT_SINGLE_FILE_EXTENSION;

            if (!File.Exists(reportContentPath))
            {
                UnityEngine.Debug.LogError("Report file was not found in the archive!");
                return;
            }

            var fileReport = await DeserializeReport(reportContentPath);

            UnityEngine.Debug.Log($"Loading report. Student: {fileReport.StudentID}, created: {fileReport.DateTime}");
            var measurementFiles = new System.Collections.Generic.List<string>();

            // GetFiles is not recursive, so only files at the folder's top level are checked;
            // FileReporter places every file at the archive root.
            foreach (var filePath in Directory.GetFiles(unpackedDirectoryPath))
            {
                if (DataRepository.Instance.IsMeasurementFile(filePath))
                {
                    measurementFiles.Add(filePath);
                }
            }

            // Preloading happens before ShowReport so the study's measurements are available when
            // the canvas loads it.
            DataRepository.Instance.PreloadReportMeasurements(measurementFiles, true);
            ReportController.Instance.ShowReport(fileReport.Study, currentScreenResolution.x, $"Student ID: {fileReport.StudentID}");
        }
        
        /// <summary>
        /// An entry is extracted only if its full path stays under the target folder. The trailing
        /// separator stops a sibling prefix from passing: without it, base "/r/a" would accept
        /// "/r/ab/x". Entries such as "../x" are logged and skipped.
        /// </summary>
        private static void ExtractArchive(ZipFile archive, string targetDirectory)
        {
            var basePath = Path.GetFullPath(targetDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            foreach (var entry in archive)
            {
                var entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                if (!entryPath.StartsWith(basePath, StringComparison.Ordinal))
                {
                    UnityEngine.Debug.LogError("Skipping archive entry outside of report folder: " + entry.FileName);
                    continue;
                }

                entry.Extract(targetDirectory);
            }
        }

        /// <summary>
        /// Reads the file as UTF-8. If the top-level JSON is not an object, the cast yields null
        /// and the FileReport constructor receives null. Any exception is written to the console
        /// and rethrown to the caller.
        /// </summary>
        private async Task<FileReport> DeserializeReport(string path)
        {
            try
            {
                var fileContent = await File.ReadAllTextAsync(path, Encoding.UTF8);
                return new FileReport(JsonConvert.DeserializeObject(fileContent) as JObject);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }
    }
}
