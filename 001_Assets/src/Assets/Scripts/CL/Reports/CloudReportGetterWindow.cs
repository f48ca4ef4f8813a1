/*
 * Singleton window that builds report filters for study, pupil and date range, requests matching
 * reports from the server, and opens a chosen report once its media is available locally. A filter
 * tab click resets the search field and fills reportFilterView with search-filtered entries; pupil
 * entries arrive later through a callback. LoadCloudReport checks pictures, audio and measurements
 * against local storage, keeps the report in reportToStart and starts downloads for whatever is
 * missing. Three counters track the outstanding downloads. Each completion handler shows the
 * report only when the other two counters are zero.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using Authorization;
using CL.UI;
using CL.UI.Filters;
using CL.UI.Tabs;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Statistics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System.Linq;
using System.IO;
using System;

namespace Assets.Scripts.CL.Reports
{
    public class CloudReportGetterWindow : MonoBehaviour
    {
	    [SerializeField] private ReportListController reportListController;

	    [FormerlySerializedAs("studyReportFilter")] [SerializeField]
	    private ReportFilterButton studyReportFilterButton;
	    [FormerlySerializedAs("pupilReportFilter")] [SerializeField]
	    private ReportFilterButton pupilReportFilterButton;
	    [FormerlySerializedAs("dateRangeReportFilter")] [SerializeField]
	    private ReportFilterButton dateRangeReportFilterButton;
	    [SerializeField]
	    private ReportFilterView reportFilterView;
	    [SerializeField]
	    private SearchReportDataFilter searchReportData;

	    private const string GET_REPORTS_URL = "/game/studies/students/reports";
	    /// <summary>
	    /// Read by index together with dayPeriodLabels in GetDateFilterList, so both lists must
	    /// keep the same length and order. Each number becomes a filter Id that GetReports parses
	    /// as the request period.
	    /// </summary>
	    private List<int> dayPeriods = new List<int> { 1, 3, 7, 31, 3650};
	    private List<string> dayPeriodLabels = new List<string>()
	    {
		    "newcl_label_1398", "newcl_label_1399", "newcl_label_1400", "authorization_label_24", "newcl_label_1401"
	    };
	    
	    private const string FILE_COPY_ON_SERVER_FAILED = "newcl_label_1326";
	    private const string NO_FILTER_SELECTED = "interface_label_1242";
	    private const string NEED_TO_AUTHORIZE = "interface_label_1194";
	    
	    private List<ReportFilterButton> reportFilterHolders;
	    /// <summary>
	    /// Remembers the last tab shown so UpdateCurrentChosenFilterData can rebuild it. While it
	    /// is None, that rebuild falls to the default case and does nothing.
	    /// </summary>
	    private ReportsFilters currentReportFilterType = ReportsFilters.None;

	    private ReportResponseData reportToStart;

	    /// <summary>
	    /// Outstanding download counts. They are set together in LoadCloudReport and read across
	    /// the three completion handlers to decide when the report can open.
	    /// </summary>
	    private int picturesInDownloadQueue;
	    private int audioInDownloadQueue;
	    private int measurementsInDownloadQueue;

	    private string getReportsUrl => GET_REPORTS_URL;

        public static CloudReportGetterWindow Instance { get; private set; }
        
        protected void Awake()
        {
	        // A duplicate window is destroyed only while PreloaderContent.outOfAccount is false.
	        // The early return keeps the destroyed copy from subscribing to the filter buttons.
	        if (Instance == null)
		        Instance = this;
		    else
			    if (PreloaderContent.outOfAccount)
					Instance = this;
				else
				{
					Destroy(gameObject);
					return;
				}
		    
		    // The holder list must exist before subscribing and preparing, because both loop over
		    // it.
		    InitTabHoldersList();
		    SubscribeToHolders();
		    PrepareGUI();
        }

        private void PrepareGUI()
        {
	        // The search field stays disabled until a tab is clicked;
	        // ResetSearchAndChangeStateOfTabContent enables it.
	        searchReportData.DisableField();
	        foreach (var holder in reportFilterHolders)
	        {
		        holder.ResetChosenData();
	        }
        }
        
        private void SubscribeToHolders()
        {
	        foreach (var holder in reportFilterHolders)
	        {
		        holder.OnTabButtonClick += ResetSearchAndChangeStateOfTabContent;
	        }
        }

        private void InitTabHoldersList()
        {
	        reportFilterHolders = 
		        new List<ReportFilterButton> { studyReportFilterButton, pupilReportFilterButton, dateRangeReportFilterButton };
        }

        public void UpdateCurrentChosenFilterData()
        {
	        ChangeStateOfTabContent(currentReportFilterType);
        }
        
        /// <summary>
        /// Subscribed to every filter button's OnTabButtonClick, so each tab switch starts from an
        /// empty search.
        /// </summary>
        private void ResetSearchAndChangeStateOfTabContent(ReportsFilters reportsFilterButtonType)
        {
	        searchReportData.EnableField();
	        searchReportData.Reset();
	        ChangeStateOfTabContent(reportsFilterButtonType);
        }
        
        private void ChangeStateOfTabContent(ReportsFilters reportsFilterButtonType)
        {
	        var reportFilterList = new List<ReportFilterData>();
	        var searchFilteredFilterList = new List<ReportFilterData>();

	        // Study and DateRange fill the view at once. Pupil only starts an asynchronous
	        // request, and OnGotPupilsList fills the view when it answers, so
	        // currentReportFilterType already names Pupil before the data arrives.
	        switch (reportsFilterButtonType)
	        {
		        case ReportsFilters.Study:
			        reportFilterList = GetStudyFilterList();
			        searchFilteredFilterList = searchReportData.GetDataFilteredBySearch(reportFilterList);
			        reportFilterView.DataElements = searchFilteredFilterList;
			        currentReportFilterType = ReportsFilters.Study;
			        break;
		        case ReportsFilters.Pupil:
			        PupilManagerBase.PupilManager.GetPupils(OnGotPupilsList);
			        currentReportFilterType = ReportsFilters.Pupil;
			        break;
		        case ReportsFilters.DateRange:
			        reportFilterList = GetDateFilterList();
			        searchFilteredFilterList = searchReportData.GetDataFilteredBySearch(reportFilterList);
			        reportFilterView.DataElements = searchFilteredFilterList;
			        currentReportFilterType = ReportsFilters.DateRange;
			        break;
		        default:
			        break;
	        }
        }

        private void OnGotPupilsList(GetPupilsResponse pupilsResponse)
        {
	        var reportFilterList = GetPupilsFilterList(pupilsResponse);
	        // The search filter is applied when the pupils arrive, so it uses whatever the search
	        // field holds at that moment.
	        var searchFilteredFilterList = searchReportData.GetDataFilteredBySearch(reportFilterList);
	        reportFilterView.DataElements = searchFilteredFilterList;
        }
        
        public void GetReports()
        {
	        if (!AuthorizationController.Instance.IsAuthorized)
	        {
		        LoadingProgress.instance.RedProgramMessageShow(NEED_TO_AUTHORIZE);
		        return;
	        }
	        
	        // Filters that were not chosen count as 0. A chosen Id is parsed as a number, which
	        // holds for the Ids built in this class from numeric IDs and day counts.
	        var pupilId = pupilReportFilterButton.Exist ? long.Parse(pupilReportFilterButton.Id) : 0;
	        var studyId = studyReportFilterButton.Exist ? long.Parse(studyReportFilterButton.Id) : 0;
	        var period = dateRangeReportFilterButton.Exist ? int.Parse(dateRangeReportFilterButton.Id) : 0;

	        // Because && binds tighter than ||, a date range is always required, plus at least a
	        // pupil or a study. Study 12, no pupil and period 7 passes; study 12 with period 0
	        // fails; period 7 with neither pupil nor study fails.
	        if (pupilId < 1 && studyId < 1
	         || period < 1)
	        {
		        LoadingProgress.instance.RedProgramMessageShow(NO_FILTER_SELECTED);
		        Debug.LogError("Choose better filters");
		        return;
	        }

	        var request = new CloudReportRequest(studyId, pupilId, period, 0, 100);
	        RequestReports(request);
        }

        private void RequestReports(CloudReportRequest request)
        {
	        // Sends the request as a PUT with the serialized request as its body. The last
	        // argument parses the raw response text into a GetReportsResponse through a JObject.
	        statistics.SendInThreadPoolWithCustomParsing(
		        new ApiCall<GetReportsResponse>(getReportsUrl, HttpMethod.PUT, JsonConvert.SerializeObject(request),
			        resp =>
			        {
				        ConnectionStatus.Instance.ShowGreenMessage("ok");
				        LoadingProgress.isOn = false;
				        // The request is passed along with the results so the list can show which
				        // filters produced them.
				        reportListController.SetReportHeaderAndShowReportList(request, resp.data);
				        Debug.Log($"Report count: {resp.data.Length}");
			        }, (responseObj, status) =>
			        {
				        LoadingProgress.isOn = false;
				        // Only connection errors get a message on screen; other failures are just
				        // logged with the response details.
				        if (status == ResponseParser.BadResponseStatus.ConnectionError)
				        {
					        LoadingProgress.instance.ShowServerUnreachable();
					        return;
				        }
				        Debug.LogError($"Failed to parse reports. {responseObj.details}");
			        }), response => new GetReportsResponse((JObject)JsonConvert.DeserializeObject(response))
	        );
        }
	    
        public async Task LoadCloudReport(ReportResponseData reportResponseData)
        {
	        // The three checks run one after another, each awaited before the next starts.
	        var (hasMissingPictures, pictureListToDownload) =
		        await HasMissingPictures(reportResponseData.research, reportResponseData.content.pictureIDs);
	        var (hasMissingAudio, audioListToDownload) =
		        await HasMissingAudio(reportResponseData.research, reportResponseData.content.audioIDs);
	        var (hasMissingMeasurements, measurementsListToDownload, measurementMetadataFoundLocally) = 
		        await HasMissingMeasurements(reportResponseData.content.measurementIDs, reportResponseData.student);
	        // Measurements already found locally are preloaded even when other items still have to
	        // be downloaded.
	        if (measurementMetadataFoundLocally.Count > 0)
		        DataRepository.Instance.PreloadLocalReportMeasurements(measurementMetadataFoundLocally);
	        if (hasMissingPictures || hasMissingAudio || hasMissingMeasurements)
	        {
		        LoadingProgress.isOn = true;
		        reportToStart = reportResponseData;

		        // All three counters are set before any download starts, so a handler that
		        // finishes first still sees the other kinds as pending.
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

		        if (hasMissingMeasurements)
		        {
			        // Passes only the missing measurement ids, so those found locally are not
			        // requested again.
			        StartLoadingMissingMeasurements(
				        measurementsListToDownload,
				        reportResponseData.student, reportResponseData.result.ID);
		        }

		        return;
	        }
	        // Reached only when nothing is missing; otherwise one of the completion handlers opens
	        // the report later.
	        ReportController.Instance.ShowReport(reportResponseData);
        }

        private async Task<(bool, List<string>)> HasMissingPictures(long studyId, HashSet<string> pictureIDs)
        {
	        var pictureListToDownload = new List<string>();
	        foreach (var pictureID in pictureIDs)
	        {
		        // The found flag is discarded, so directoryPath is passed on whether or not the
		        // study was found.
		        var (_, directoryPath) = ClDlcRepositoryContainer.Instance.TryFindStudy(studyId);
		        if (!await PictureRepository.Instance
			        .HasMediaInResourcesOrOtherDirs(directoryPath, studyId, pictureID))
			        pictureListToDownload.Add(pictureID);
	        }

	        return (pictureListToDownload.Count > 0, pictureListToDownload);
        }

        private async Task<(bool, List<string>)> HasMissingAudio(long studyId, HashSet<string> audioIDs)
        {
	        var audioListToDownload = new List<string>();
	        foreach (var audioID in audioIDs)
	        {
		        var (_, directoryPath) = ClDlcRepositoryContainer.Instance.TryFindStudy(studyId);
		        var isInResources = await PictureRepository.Instance
			        .IsStudyMediaExistsInResources(directoryPath, studyId, audioID);
		        // An audio file counts as missing only when it is absent both from the study
		        // resources and from the HDD, custom and temp directories.
		        var isInHdd = SoundResourceLoader.Instance.HasMediaOnHddOrCustomOrTempDirs(audioID);
		        if (!isInResources && !isInHdd)
			        audioListToDownload.Add(audioID);
	        }

	        return (audioListToDownload.Count > 0, audioListToDownload);
        }

        private async Task<(bool, List<string>, List<(bool, string)>)> HasMissingMeasurements(HashSet<string> measurementIDs, long studentID)
        {
	        var measurementsListToDownload = new List<string>();
	        var foundLocally = new List<(bool, string)>();
	        // An empty id set returns straight away with nothing to download and nothing found
	        // locally.
	        if (measurementIDs.Count < 1)
		        return (false, measurementsListToDownload, foundLocally);
	        foreach (var measurement in measurementIDs)
	        {
		        // The DLC id is the text before the first underscore, and the rest, underscore
		        // included, is compared with MeasurementIdentifier. For "abc_42" that gives dlcID
		        // "abc" and measurementID "_42".
		        var dlcID = measurement.Split("_")[0];
		        var measurementID = measurement.Substring(dlcID.Length);
		        var allMeasurementsLocally = await DataRepository.Instance
			        .GetMeasurementListAsync(dlcID);
		        var hasMeasurementLocally = false;
		        foreach (var measurementMetadataLocal in allMeasurementsLocally)
		        {
			        if (measurementMetadataLocal.MeasurementIdentifier == measurementID)
			        {
				        hasMeasurementLocally = true;
				        // Repository hits are recorded as (true, full id) and controller hits as
				        // (false, path), so the preload can tell the two kinds apart.
				        foundLocally.Add((true, measurement));
				        break;
			        }
		        }

		        // The controller check needs a positive student id; with 0 or less, a measurement
		        // missing from the repository goes straight to the download list.
		        if (!hasMeasurementLocally && studentID > 0)
		        {
			        var (isSuccess, path) = MeasurementsController.Instance.CheckMeasurement(measurement, studentID);
			        if (isSuccess)
			        {
				        hasMeasurementLocally = true;
				        foundLocally.Add((false, path));
			        }
		        }

		        if (!hasMeasurementLocally)
			        measurementsListToDownload.Add(measurement);
	        }

	        return (measurementsListToDownload.Count > 0, measurementsListToDownload, foundLocally);
        }

        private void StartLoadingMissingPictures(List<string> pictureListToDownload, long studentID)
        {
	        Debug.Log($"{pictureListToDownload.Count} pictures from report are missing. Downloading...");
	        // The student's files are first copied on the server. Only after that copy succeeds
	        // does the handler subscribe to CustomImageDownloaded and fetch the custom files.
	        PictureRepository.Instance.CopyStudentFiles(
		        new CopyFilesRequest(studentID, pictureListToDownload.ToArray()),
		        FileReplicationFailed,
		        () =>
		        {
			        PictureRepository.Instance.CustomImageDownloaded += OnCustomImageDownloaded;
			        PictureRepository.Instance.GetMyCustomFiles();
		        });
        }

        private void StartLoadingMissingMeasurements(List<string> measurementsToDownload, long studentID, long studyID)
        {
	        Debug.Log($"{measurementsToDownload.Count} measurements from report are missing. Downloading...");
	        PictureRepository.Instance.CopyStudentFiles(
		        new CopyFilesRequest(studentID,
			        measurementsToDownload.Select(filename => filename + ".zip").ToArray()),
		        FileReplicationFailed,
		        () =>
		        {
			        var dirName = studentID.ToString();
			        MeasurementsController.Instance.GetMissingMeasurementsForReport(measurementsToDownload,
				        () => OnMeasurementDownloaded(dirName), dirName);
		        });
        }

        private void StartLoadingMissingAudio(List<string> audioListToDownload, long studentID)
        {
	        Debug.Log($"{audioListToDownload.Count} audio from report are missing. Downloading...");
	        // Subscribes before requesting, so no clip that finishes early is missed.
	        SoundResourceLoader.Instance.CustomClipDownloaded += OnCustomAudioDownloaded;
	        SoundResourceLoader.Instance.GetStudentSounds(studentID, audioListToDownload.ToArray(), GettingAudioFailed);
        }

        private void OnCustomImageDownloaded(string id, bool success, int downloadsInQueue)
        {
	        // The count comes from the event as the picture queue's remaining total rather than
	        // being decremented here. The success flag is not checked, so a failed image still
	        // counts toward completion.
	        picturesInDownloadQueue = downloadsInQueue;
	        if (picturesInDownloadQueue > 0)
		        return;
	        Debug.Log("All custom images downloaded.");
	        PictureRepository.Instance.CustomImageDownloaded -= OnCustomImageDownloaded;
	        if (audioInDownloadQueue == 0 && measurementsInDownloadQueue == 0)
	        {
		        LoadingProgress.isOn = false;
		        ReportController.Instance.ShowReport(reportToStart);
	        }
        }

        private void OnCustomAudioDownloaded(string id)
        {
	        // Decremented once per downloaded clip. For example, 3 clips reach 0 on the third
	        // event, which unsubscribes this handler.
	        audioInDownloadQueue--;
	        if (audioInDownloadQueue > 0)
		        return;
	        Debug.Log("All custom audio downloaded. ");
	        SoundResourceLoader.Instance.CustomClipDownloaded -= OnCustomAudioDownloaded;
	        if (picturesInDownloadQueue == 0 && measurementsInDownloadQueue == 0)
	        {
		        LoadingProgress.isOn = false;
		        ReportController.Instance.ShowReport(reportToStart);
	        }
        }
        
        private void OnMeasurementDownloaded(string dirName)
        {
	        // The controller reports the whole measurement batch at once, so the counter drops
	        // straight to zero.
	        measurementsInDownloadQueue = 0;
	        Debug.Log("All measurements downloaded. ");
	        var dirPath = Reporter.PATH_TO_SAVED_REPORTS + dirName;
	        var zipList = Directory.EnumerateFiles(dirPath);
	        foreach (var zipFile in zipList)
	        {
		        // Files whose extension is part of ".zip" are extracted into the same folder and
		        // then deleted; anything else is logged and left in place.
		        if (!".zip".Contains(Path.GetExtension(zipFile)))
			        Debug.LogError("found non-zipfile in tmp report folder");
		        else
		        {
			        using (ZipFile zip = ZipFile.Read(zipFile))
				        ExtractEntriesInsideFolder(zip, dirPath);
			        File.Delete(zipFile);
		        }
	        }
	        // The unpacked files are preloaded first. Their deletion is postponed to the
	        // delayed-quit event so they stay on disk while the report is open.
	        DataRepository.Instance.PreloadReportMeasurements(Directory.EnumerateFiles(dirPath).ToList(), false);
	        foreach (var file in Directory.EnumerateFiles(dirPath).ToList())
	        {
		        // Each file adds its own handler to the static event. On quit, each handler waits
		        // 100 ms in a background task and then deletes its file.
		        Statistics.OnDelayedQuitPressed += () =>
		        {
			        SafeTaskRunner.Run(async () =>
			        {
				        await Task.Delay(100);
				        File.Delete(file);
			        });
		        };
	        }
	        if (picturesInDownloadQueue == 0 && audioInDownloadQueue == 0)
	        {
		        LoadingProgress.isOn = false;
		        ReportController.Instance.ShowReport(reportToStart);
	        }
        }
        
        private static void ExtractEntriesInsideFolder(ZipFile zip, string dirPath)
        {
	        // Guards extraction so no entry can land outside dirPath. Each target is resolved to a
	        // full path and must begin with the base path plus a separator. With base "/r/12", an
	        // entry resolving to "/r/12/a.csv" passes, while "../13/x" resolves to "/r/13/x" and
	        // is skipped. The trailing separator also keeps "/r/123/x" from matching.
	        var basePath = Path.GetFullPath(dirPath);
	        var basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
		        ? basePath
		        : basePath + Path.DirectorySeparatorChar;
	        foreach (ZipEntry entry in zip)
	        {
		        var targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
		        if (!targetPath.StartsWith(basePrefix, StringComparison.Ordinal))
		        {
			        Debug.LogError($"Skipped zip entry outside of report folder: {entry.FileName}");
			        continue;
		        }
		        entry.Extract(dirPath);
	        }
        }
        
        /// <summary>
        /// Used for both picture and measurement copies. The picture handler is only subscribed
        /// after a successful copy, so there is nothing to unsubscribe here. Loading stops, but the
        /// counters and reportToStart are left as they were.
        /// </summary>
        private void FileReplicationFailed()
        {
	        Debug.LogError("Failed to copy picture files from student's folder to yours");
	        LoadingProgress.instance.RedProgramMessageShow(FILE_COPY_ON_SERVER_FAILED);
	        LoadingProgress.isOn = false;
        }

        private void GettingAudioFailed()
        {
	        Debug.LogError("Failed to copy audio files from student's folder to yours");
	        // Unsubscribes so a clip that arrives after the failure does not decrement the counter
	        // or open the report.
	        SoundResourceLoader.Instance.CustomClipDownloaded -= OnCustomAudioDownloaded;
	        LoadingProgress.instance.RedProgramMessageShow(FILE_COPY_ON_SERVER_FAILED);
	        LoadingProgress.isOn = false;
        }

	    public void OnFilterElementChosen(ReportFilterData data)
        {
	        // Sends the chosen entry to the filter button whose holder type matches the entry's
	        // FilterType.
	        reportFilterHolders
		        .Find(filter => filter.GetTypeOfHolder() == data.FilterType).ChooseDataAndSetNewName(data);
        }
        
        private void OnFilterReset(ReportFilterButton resetedFilterButton)
        {
	        resetedFilterButton.ResetChosenData();
        }

        private List<ReportFilterData> GetStudyFilterList()
        {
	        var studies = new List<StudiesTabEntryData>();
	        // Authored studies come first, then DLC studies. Their numeric IDs are stored as
	        // strings and parsed back in GetReports.
	        var authoredStudies = AuthoredStudiesController.Instance.GetMyStudies();
	        var dlcStudies = DLCStudiesController.Instance.GetStudiesOfAllDLC();
	        studies.AddRange(authoredStudies);
	        studies.AddRange(dlcStudies);
	        var reportFilterList = new List<ReportFilterData>();
	        foreach (var studyEntry in studies)
	        {
		        reportFilterList.Add(new ReportFilterData(studyEntry.ID.ToString(), studyEntry.Label, ReportsFilters.Study));
	        }

	        return reportFilterList;
        }

        private List<ReportFilterData> GetPupilsFilterList(GetPupilsResponse pupilsResponse)
        {
	        var reportFilterList = new List<ReportFilterData>();
	        foreach (var pupil in pupilsResponse.data)
	        {
		        reportFilterList.Add(new ReportFilterData(pupil.ID.ToString(), pupil.Name, ReportsFilters.Pupil));
	        }

	        return reportFilterList;
        }
        
        private List<ReportFilterData> GetDateFilterList()
        {
	        var reportFilterList = new List<ReportFilterData>();
	        for (var i = 0; i < dayPeriods.Count; i++)
	        {
		        reportFilterList.Add(new ReportFilterData(
			        $"{dayPeriods[i]}",
			        LanguageControl.languagecontrol.GetbyIndex(dayPeriodLabels[i]), ReportsFilters.DateRange));
	        }
	        return reportFilterList;
        }
    }
}
