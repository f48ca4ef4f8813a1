/*
 * Lets a user filter cloud reports by student, study and time span, fetch them and open one.
 * GetReports sends the chosen filters to the server, and the results go to the report list;
 * LoadCloudReport then finds which pictures, audio and measurements of a report are not stored
 * locally. Missing items are copied from the student's server folder and downloaded while three
 * counters track what is pending, and the completion handler that finds all three at zero shows
 * the report kept in reportToStart. Measurement zips are unpacked into a folder named after the
 * student id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using CL.Studies;
using CL.UI;
using CL.UI.Filters;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class CloudReportGetter : MonoBehaviour
    {
        [SerializeField] private GameObject cloudPanel;
        [SerializeField] private TMP_Dropdown chooseStudentDropdown;
        [SerializeField] private TMP_InputField filteringInputField;
        [SerializeField] private TMP_Text studyButtonText;
        [SerializeField] private GameObject studyPanel;
        [SerializeField] private TMP_Dropdown dayCountDropdown;
        [SerializeField] private ReportListController reportListController;
        private const string GET_REPORTS_URL = "/game/studies/students/reports";
        private const string FILE_COPY_ON_SERVER_FAILED = "newcl_label_1326";
        private const string CHECK_STUDY_ID = "newcl_label_1330";
        private const string CHECK_STUDENT_ID = "newcl_label_1331";
        private const string NO_FILTER_SELECTED = "interface_label_1242";
        private const string CHOOSE_STUDY_LABEL = "newcl_label_1397";

        /// <summary>
        /// Day spans offered in the time dropdown, indexed by the dropdown value in step with
        /// dayPeriodLabels, so value 2 selects 7 days. Both lists must keep the same length and
        /// order, since GetReports indexes this one directly.
        /// </summary>
        private List<int> dayPeriods = new List<int>{1, 3, 7, 31, 3650};
        private List<string> dayPeriodLabels = new List<string>
            {"newcl_label_1398", "newcl_label_1399", "newcl_label_1400", "authorization_label_24", "newcl_label_1401"};

        private string getReportsUrl => Statistics.statistics.BASE_URL + GET_REPORTS_URL;
        /// <summary>
        /// Item1 tells whether the filter is set and Item2 holds its id. (false, -1) means no
        /// student filter, and GetReports then sends 0 in its place.
        /// </summary>
        private (bool, long) chosenStudent = (false, -1L);
        /// <summary>
        /// Same layout for the study filter: ChooseStudy sets it and ShowPanel resets it.
        /// </summary>
        private (bool, long) chosenStudy = (false, -1L);
        private List<PupilInClassData> pupils = new List<PupilInClassData>();
        private List<PupilInClassData> filteredPupils = new List<PupilInClassData>();
        
        /// <summary>
        /// Report waiting for its downloads; whichever completion handler sees every pending count
        /// at zero shows it.
        /// </summary>
        private ReportResponseData reportToStart;
        /// <summary>
        /// Pending download counts per kind, all set in LoadCloudReport before any download starts.
        /// A kind with nothing missing starts at 0, so it does not hold back the report.
        /// </summary>
        private int picturesInDownloadQueue;
        private int audioInDownloadQueue;
        private int measurementsInDownloadQueue;

        void Start()
        {
            FillDaysDropdown();
        }

        /// <summary>
        /// Clears both filters, resets the study button to its prompt and empties the student list,
        /// then asks the pupil manager for pupils. The dropdown is filled in OnGotPupilsList once
        /// they arrive.
        /// </summary>
        public void ShowPanel()
        {
            chosenStudent = (false, -1L);
            chosenStudy = (false, -1L);
            studyButtonText.text = LanguageControl.languagecontrol.GetbyIndex(CHOOSE_STUDY_LABEL);
            chooseStudentDropdown.ClearOptions();
            PupilManagerBase.PupilManager.GetPupils(OnGotPupilsList);
            cloudPanel.SetActive(true);
        }

        public void HidePanel()
        {
            cloudPanel.SetActive(false);
        }
        
        private void OnGotPupilsList(GetPupilsResponse pupilsResponse)
        {
            pupils.Clear();
            // The response list replaces the stored one, and the dropdown is rebuilt with the
            // current search text.
            pupils = pupilsResponse.data;
            FillDropdown();
        }

        public void GetReports()
        {
            // An unset filter is sent as id 0.
            long studentID = chosenStudent.Item1 ? chosenStudent.Item2 : 0L;
            long studyID = chosenStudy.Item1 ? chosenStudy.Item2 : 0L;
            int dayPeriod = dayPeriods[dayCountDropdown.value];
            // At least one of student or study must be chosen; with neither, an error message is
            // shown and no request is sent.
            if (!chosenStudent.Item1 && !chosenStudy.Item1)
            {
                LoadingProgress.instance.RedProgramMessageShow(NO_FILTER_SELECTED);
                Debug.LogError("Choose better filters");
                return;
            }
            CloudReportRequest request = new CloudReportRequest(studyID, studentID, dayPeriod, 0L, 100);
            RequestReports(request);
        }

        private void RequestReports(CloudReportRequest request)
        {
            // Sends the request as a JSON body with PUT. The callback passes handlers to
            // ResponseParser.Parse in this order: null response, failed connection, parsing into
            // GetReportsResponse, success and parse failure.
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall(
                getReportsUrl, Statistics.HttpMethod.PUT,
                true, JsonConvert.SerializeObject(request),
                (resp) =>
                {
                    ConnectionStatus.Instance.ShowMessageByResponse(resp);
                    ResponseParser.Parse(resp,
                        () => { Debug.LogError("Failed to get reports. Response is null"); },
                        () => { Debug.LogError("Failed to get reports. Connection failed"); },
                        (response) => { return new GetReportsResponse(JsonConvert.DeserializeObject<JObject>(response)); },
                        (parsedResponse) =>
                        {
                            // The request that produced the data is passed along with it to the
                            // list controller.
                            reportListController.ShowReportList(request, parsedResponse.data);
                            Debug.Log($"Report count: {parsedResponse.data.Length}");
                        },
                        (parsedResponse) =>
                        {
                            Debug.LogError("Failed to parse reports. " + parsedResponse.details);
                        }
                    );
                }));
        }

        /// <summary>
        /// Being async void, the caller does not wait. The local measurement lookup is awaited,
        /// locally found measurements are preloaded, and then either the report is shown at once or
        /// downloads start.
        /// </summary>
        public async void LoadCloudReport(ReportResponseData reportResponseData)
        {
            bool hasMissingPictures = HasMissingPictures(reportResponseData.content.pictureIDs, out var pictureListToDownload);
            bool hasMissingAudio = HasMissingAudio(reportResponseData.content.audioIDs, out var audioListToDownload);
            var (hasMisMeas, measurementsListToDownload,foundLocallyList) = await HasMissingMeasurements(reportResponseData.content.measurementIDs, reportResponseData.student);
            
            if (foundLocallyList.Count > 0)
            {
                DataRepository.Instance.PreloadLocalReportMeasurements(foundLocallyList);
            }
            // Example: 2 missing pictures, no audio and 1 missing measurement give counts 2, 0 and
            // 1. When the pictures finish, the image handler still sees 1 measurement pending, so
            // OnMeasurementDownloaded, which clears that count, is the one that shows the report.
            if (hasMissingPictures || hasMissingAudio || hasMisMeas)
            {
                // The loading indicator stays on until the last completion handler or a failure
                // handler turns it off.
                LoadingProgress.isOn = true;
                reportToStart = reportResponseData;
                // Counts are set before any download begins, so a handler that fires early still
                // sees the other kinds as pending.
                picturesInDownloadQueue = pictureListToDownload.Count;
                audioInDownloadQueue = audioListToDownload.Count;
                measurementsInDownloadQueue = measurementsListToDownload.Count;
                if (hasMissingPictures)
                {
                    StartLoadingMissingPictures(pictureListToDownload, reportResponseData.student);
                }

                if (hasMissingAudio)
                {
                    StartLoadingMissingAudio(audioListToDownload, reportResponseData.student);
                }
                
                if (hasMisMeas)
                {
                    // Passes only the missing measurement IDs, so measurements found locally
                    // are not requested again.
                    StartLoadingMissingMeasurements(measurementsListToDownload, reportResponseData.student, reportResponseData.result.ID);
                }
            }
            else
            {
                ReportController.Instance.ShowReport(reportResponseData);
            }
        }

        /// <summary>
        /// Collects every picture id that PictureRepository has no local path for; an empty id set
        /// gives an empty list and false.
        /// </summary>
        private bool HasMissingPictures(HashSet<string> pictureIDs, out List<string> pictureListToDownload)
        {
            pictureListToDownload = new List<string>();
            foreach (var pictureID in pictureIDs)
            {
                if (!PictureRepository.Instance.TryGetPathByName(pictureID, out var _))
                {
                    pictureListToDownload.Add(pictureID);
                }
            }

            return pictureListToDownload.Count > 0;
        }

        /// <summary>
        /// Same check as for pictures, made against SoundResourceLoader for audio ids.
        /// </summary>
        private bool HasMissingAudio(HashSet<string> audioIDs, out List<string> audioListToDownload)
        {
            audioListToDownload = new List<string>();
            foreach (var audioID in audioIDs)
            {
                if (!SoundResourceLoader.Instance.TryGetPathByName(audioID, out var _))
                {
                    audioListToDownload.Add(audioID);
                }
            }

            return audioListToDownload.Count > 0;
        }

        /// <summary>
        /// Returns whether anything is missing, the ids to download and the matches found locally.
        /// In the found list, true marks an id matched in the study's measurement list and keeps
        /// the full id; false marks a match from MeasurementsController and keeps the value it
        /// returned.
        /// </summary>
        private async Task<(bool,List<string>,List<(bool,string)>)> HasMissingMeasurements(HashSet<string> measurementIDs, long studentID)
        {
            List<string> measurementsListToDownload = new List<string>();
            List<(bool,string)> foundLocally= new List<(bool, string)>();

            // An empty id set returns early with empty lists and false.
            if (measurementIDs.Count < 1) return (false, measurementsListToDownload, foundLocally);
            foreach (var measurement in measurementIDs)
            {

                // The text before the first underscore is taken as the study id, and the rest,
                // underscore included, is compared with MeasurementIdentifier. For "s1_m7" the
                // study is "s1" and the compared value is "_m7"; an id with no underscore becomes
                // the study id and is compared as an empty string.
                string studyUUID = measurement.Split("_")[0];
                string measurementUUID = measurement.Substring(studyUUID.Length);

                List<MeasurementMetadata> measurements = await DataRepository.Instance.GetMeasurementListAsync(studyUUID);
                bool found = false;
                foreach (var measurementMetadata in measurements)
                {
                    if (measurementMetadata.MeasurementIdentifier == measurementUUID)
                    {
                        found = true;
                        foundLocally.Add((true, measurement));
                        break;
                    }
                }

                // The student's own measurements are checked only when the study list has no match
                // and the student id is positive.
                if (!found && studentID > 0)
                {
                    var userMeasurements = MeasurementsController.Instance.CheckMeasurement(measurement, studentID);
                    if (userMeasurements.Item1)
                    {
                        found = true;
                        foundLocally.Add((false, userMeasurements.Item2));
                    }
                }

                if (!found)
                {
                    measurementsListToDownload.Add(measurement);
                }
            }

            return (measurementsListToDownload.Count > 0, measurementsListToDownload, foundLocally);
        }

        /// <summary>
        /// Asks the server to copy the files into the user's storage first. Only after that
        /// succeeds is the image handler attached and the user's custom files fetched again.
        /// </summary>
        private void StartLoadingMissingPictures(List<string> pictureListToDownload, long studentID)
        {
            Debug.Log($"{pictureListToDownload.Count} pictures from report are missing. Downloading...");
            
            var copyRequest = new CopyFilesRequest(studentID, pictureListToDownload.ToArray());
            PictureRepository.Instance.CopyStudentFiles(copyRequest, FileReplicationFailed,
                () =>
                {
                    PictureRepository.Instance.CustomImageDownloaded += OnCustomImageDownloaded;
                    PictureRepository.Instance.GetMyCustomFiles(true, true);
                });
        }

        private void StartLoadingMissingMeasurements(List<string> measurementsToDownload, long studentID, long studyID)
        {
            Debug.Log($"{measurementsToDownload.Count} measurements from report are missing. Downloading...");
            
            // The copy request names each measurement as a zip file, so "s1_m7" becomes
            // "s1_m7.zip".
            var zippedMeasurements = measurementsToDownload.Select(filename => filename + ".zip").ToArray();
            var copyRequest = new CopyFilesRequest(studentID, zippedMeasurements);
            PictureRepository.Instance.CopyStudentFiles(copyRequest, FileReplicationFailed,
                () =>
                {
                    // The student id becomes the local folder name that OnMeasurementDownloaded
                    // later unpacks.
                    string dirName = studentID.ToString();
                    MeasurementsController.Instance.GetRemoteMeasurements(measurementsToDownload, 
                        ()=>OnMeasurementDownloaded(dirName),dirName);
                });
        }

        /// <summary>
        /// Audio is fetched straight from the student's files without a copy step, and the clip
        /// handler is attached before the request starts.
        /// </summary>
        private void StartLoadingMissingAudio(List<string> audioListToDownload, long studentID)
        {
            Debug.Log($"{audioListToDownload.Count} audio from report are missing. Downloading...");
            SoundResourceLoader.Instance.CustomClipDownloaded += OnCustomAudioDownloaded;
            SoundResourceLoader.Instance.GetStudentSounds(studentID, audioListToDownload.ToArray(), GettingAudioFailed);
        }

        /// <summary>
        /// Takes the remaining count from the event instead of counting down, and detaches itself
        /// once the count reaches zero. The report opens here only if audio and measurements are
        /// already done.
        /// </summary>
        private void OnCustomImageDownloaded(string id, bool success, int downloadsInQueue)
        {
            picturesInDownloadQueue = downloadsInQueue;
            if (picturesInDownloadQueue > 0) return;
            Debug.Log("All custom images downloaded.");
            
            PictureRepository.Instance.CustomImageDownloaded -= OnCustomImageDownloaded;
            if (audioInDownloadQueue == 0 && measurementsInDownloadQueue == 0)
            {
                LoadingProgress.isOn = false;
                ReportController.Instance.ShowReport(reportToStart);
            }
        }

        /// <summary>
        /// Counts down once per downloaded clip, so 3 pending clips need three events; detaches
        /// itself at zero.
        /// </summary>
        private void OnCustomAudioDownloaded(string id)
        {
            audioInDownloadQueue--;
            if (audioInDownloadQueue > 0) return;
            Debug.Log("All custom audio downloaded. ");
            
            SoundResourceLoader.Instance.CustomClipDownloaded -= OnCustomAudioDownloaded;
            if (picturesInDownloadQueue == 0 && measurementsInDownloadQueue == 0)
            {
                LoadingProgress.isOn = false;
                ReportController.Instance.ShowReport(reportToStart);
            }
        }

        /// <summary>
        /// A single callback covers the whole batch, so the measurement count drops straight to 0.
        /// </summary>
        private void OnMeasurementDownloaded(string dirName)
        {
            measurementsInDownloadQueue = 0;
            Debug.Log($"All measurements downloaded. ");
            // The folder path is built by plain concatenation with the student id.
            string userFolder = Reporter.PATH_TO_SAVED_REPORTS + dirName;
            string userFolderFullPath = Path.GetFullPath(userFolder);
            // A trailing separator is ensured so that the prefix check below matches only paths
            // inside this folder. With folder .../12/, an entry "../123/a" resolves to .../123/a
            // and is rejected, rather than matching on .../12.
            string userFolderPrefix = userFolderFullPath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? userFolderFullPath
                : userFolderFullPath + Path.DirectorySeparatorChar;
            foreach (string file in Directory.EnumerateFiles(userFolder))
            {
                if (!".zip".Contains(Path.GetExtension(file)))
                {
                    Debug.LogError("found non-zipfile in tmp report folder");
                    continue;
                }
                // Each entry is resolved to a full path and extracted only if it stays under the
                // student folder; the zip itself is deleted afterwards.
                using (ZipFile zip = ZipFile.Read(file))
                {
                    foreach (ZipEntry entry in zip.ToList())
                    {
                        string targetPath = Path.GetFullPath(Path.Combine(userFolderFullPath, entry.FileName));
                        if (!targetPath.StartsWith(userFolderPrefix, StringComparison.Ordinal))
                        {
                            Debug.LogError($"Skipped zip entry outside of report folder: {entry.FileName}");
                            continue;
                        }
                        entry.Extract(userFolder);
                    }
                }
                File.Delete(file);
            }
            // Whatever the folder holds after unpacking is preloaded into the data repository.
            DataRepository.Instance.PreloadReportMeasurements(Directory.EnumerateFiles(userFolder).ToList(), false);
            foreach (string file in Directory.EnumerateFiles(userFolder).ToList())
            {
                // Each file gets its own delayed-quit handler, which deletes it on a pool task
                // after 100 ms; new handlers are added on every run of this method.
                Statistics.OnDelayedQuitPressed += () =>
                {
                    Task.Run(async () =>
                    {
                        await Task.Delay(100);
                        File.Delete(file);
                    });
                };
            }
            // Shows the report only if pictures and audio have also finished.
            if (picturesInDownloadQueue == 0 && audioInDownloadQueue == 0)
            {
                LoadingProgress.isOn = false;
                ReportController.Instance.ShowReport(reportToStart);
            }
        }
        
        /// <summary>
        /// No download handler needs detaching here, because the picture and measurement handlers
        /// are attached only after a successful copy. The report is not opened.
        /// </summary>
        private void FileReplicationFailed()
        {
            Debug.LogError("Failed to copy picture files from student's folder to yours");
            LoadingProgress.instance.RedProgramMessageShow(FILE_COPY_ON_SERVER_FAILED);
            LoadingProgress.isOn = false;
        }
        
        /// <summary>
        /// An audio failure also detaches the clip handler before turning off the loading
        /// indicator.
        /// </summary>
        private void GettingAudioFailed()
        {
            Debug.LogError("Failed to copy audio files from student's folder to yours");
            SoundResourceLoader.Instance.CustomClipDownloaded -= OnCustomAudioDownloaded;
            LoadingProgress.instance.RedProgramMessageShow(FILE_COPY_ON_SERVER_FAILED);
            LoadingProgress.isOn = false;
        }

        /// <summary>
        /// Index 0 is the blank entry that FillDropdown puts first and means no student; otherwise
        /// the index is shifted by one, so index 3 maps to filteredPupils[2].
        /// </summary>
        public void OnStudentChosen(int index)
        {
            if (index > 0)
            {
                chosenStudent = (true, filteredPupils[index - 1].ID);
            }
            else
            {
                chosenStudent = (false, -1L);
            }
        }

        /// <summary>
        /// Matches names by case-insensitive substring, so an empty search text keeps every pupil.
        /// </summary>
        private void FillDropdown()
        {
            string filter = filteringInputField.text;
            chooseStudentDropdown.ClearOptions();
            filteredPupils = pupils
                .Where(p => p.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)).ToList();
            List<string> names = filteredPupils.Select(p => p.Name).ToList();

            // OnStudentChosen treats this blank first option as no selection.
            names.Insert(0, "");
            chooseStudentDropdown.AddOptions(names);
            // A kept selection is restored without firing the change event. If the chosen student
            // is filtered out, chosenStudent is left as it is.
            if (chosenStudent.Item1)
            {
                int index = filteredPupils.FindIndex(p => p.ID == chosenStudent.Item2);
                if (index >= 0) chooseStudentDropdown.SetValueWithoutNotify(index + 1);
            }
        }

        public void RefillDropdown()
        {
            FillDropdown();
        }

        /// <summary>
        /// Called with the study picked in the study panel; the button shows its label and the
        /// panel closes.
        /// </summary>
        public void ChooseStudy(long id, string label)
        {
            chosenStudy = (true, id);
            studyButtonText.text = label;
            studyPanel.SetActive(false);
        }

        /// <summary>
        /// Labels are translated once at Start, in the same order as dayPeriods.
        /// </summary>
        private void FillDaysDropdown()
        {
            dayCountDropdown.ClearOptions();
            List<string> options = dayPeriodLabels.Select(label => LanguageControl.languagecontrol.GetbyIndex(label))
                .ToList();
            dayCountDropdown.AddOptions(options);
        }
    }
}
