/*
 * Builds a three-part report filter (study, pupil, date range), requests matching cloud reports
 * from the server, and opens a chosen report once its pictures, audio and measurements exist
 * locally. GetReports reads the three buttons and sends a PUT request, and the results go to the
 * report list controller. LoadCloudReport checks each media kind and starts a download for every
 * kind that is missing. It stores the report and a counter per kind in fields. Each download
 * callback updates its own counter, and the callback that finds all three at zero shows the
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.IO;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL;
using CL.Tags;
using CL.UI.Filters;
using Ionic.Zip;
using CL.UI.Tabs;
using CL.UI;

namespace CL.Tags
{
	public class CloudReportFilterManager : FilterManager<ReportFilterButton, ReportsFilters, ReportFilterData>
	{
		[FormerlySerializedAs("studyReportFilter")]
		[SerializeField]
		private ReportFilterButton studyReportFilterButton;
		[FormerlySerializedAs("pupilReportFilter")]
		[SerializeField]
		private ReportFilterButton pupilReportFilterButton;
		[FormerlySerializedAs("dateRangeReportFilter")]
		[SerializeField]
		private ReportFilterButton dateRangeReportFilterButton;
		[SerializeField]
		private ReportFilterView reportFilterView;
		/// <summary>
		/// Pupil entries built from the last GetPupils reply; it stays empty until that reply
		/// arrives after OnEnable, so the pupil filter lists nothing before then.
		/// </summary>
		private List<ReportFilterData> cachedPupilsResponseList = new List<ReportFilterData>();
		/// <summary>
		/// Day counts offered by the date filter, each used as a variant Id: picking the third
		/// entry yields Id "7", which GetReports parses as dayPeriod 7.
		/// </summary>
		private readonly List<int> dayPeriods = new List<int>() { 1, 3, 7, 31, 3650 };
		/// <summary>
		/// Localization keys matched to dayPeriods by index, so both lists must keep the same
		/// length and order.
		/// </summary>
		private readonly List<string> dayPeriodLabels = new List<string>() { "newcl_label_1398", "newcl_label_1399", "newcl_label_1400", "authorization_label_24", "newcl_label_1401" };

		private const string EVENT_LOCATION = "CloudReportFilterManager";
		private const string GET_REPORTS_URL = "/game/studies/students/reports";
		private const string FILE_COPY_ON_SERVER_FAILED = "newcl_label_1326";
		private const string NO_FILTER_SELECTED = "interface_label_1242";
		private const string NEED_TO_AUTHORIZE = "interface_label_1194";

		[SerializeField]
		private ReportListController reportListController;
		/// <summary>
		/// Report held while downloads run, shown by whichever download callback finishes last.
		/// </summary>
		private ReportResponseData reportToStart;
		/// <summary>
		/// Outstanding downloads per media kind; the report is shown only once all three are zero.
		/// </summary>
		private int picturesInDownloadQueue, audioInDownloadQueue, measurementsInDownloadQueue;

		private void OnEnable()
		{
			// Refreshes the pupil list on every enable; the reply replaces
			// cachedPupilsResponseList when it arrives.
			PupilManagerBase.PupilManager.GetPupils(OnGotPupilsList);
		}

		protected override void Awake()
		{
			// base.Awake builds and subscribes the filter list, so it must run before PrepareGUI
			// iterates filters.
			base.Awake();
			PrepareGUI();
		}

		protected override void BuildFiltersList()
		{
			// List order is the order AutoOpenNextFilter steps through: study, then pupil, then
			// date range.
			filters = new List<ReportFilterButton>()
			{
				studyReportFilterButton,
				pupilReportFilterButton,
				dateRangeReportFilterButton
			};
		}

		private void PrepareGUI()
		{
			foreach (var filter in filters)
			{
				filter.ResetChosenData();
			}
		}

		protected override void UpdateTagsList()
		{
			reportFilterView.DataElements = activeFilterVariantsList;
		}

		/// <summary>
		/// Picks the variants for the opened filter and moves the shared popup under that filter's
		/// button; a type not listed here leaves the previous list in place.
		/// </summary>
		protected override void UpdateActiveFilterVariantsListByFilterType(ReportsFilters filterType)
		{
			switch (filterType)
			{
				case ReportsFilters.Study:
					activeFilterVariantsList = GetStudyFilterList();
					SetNewParentToFilterVariantsWindow(studyReportFilterButton);
					break;

				case ReportsFilters.Pupil:
					activeFilterVariantsList = cachedPupilsResponseList;
					SetNewParentToFilterVariantsWindow(pupilReportFilterButton);
					break;

				case ReportsFilters.DateRange:
					activeFilterVariantsList = GetDateFilterList();
					SetNewParentToFilterVariantsWindow(dateRangeReportFilterButton);
					break;
			}
		}

		private void OnGotPupilsList(GetPupilsResponse pupilsResponse)
		{
			cachedPupilsResponseList = GetPupilsFilterList(pupilsResponse);
		}

		private List<ReportFilterData> GetStudyFilterList()
		{
			List<StudiesTabEntryData> myStudyDatas = new List<StudiesTabEntryData>();
			// Own authored studies are listed before DLC studies in one combined list.
			var myStudies = AuthoredStudiesController.Instance.GetMyStudies();
			var dlcStudies = DLCStudiesController.Instance.GetStudiesOfAllDLC();

			myStudyDatas.AddRange(myStudies);
			myStudyDatas.AddRange(dlcStudies);
			List<ReportFilterData> result = new List<ReportFilterData>();
			foreach (var myStudyData in myStudyDatas)
			{
				// IDs become strings so they fit the button Id and are parsed back with long.Parse
				// in GetReports.
				result.Add(new ReportFilterData(myStudyData.ID.ToString(), myStudyData.Label,
					ReportsFilters.Study));
			}
			return result;
		}

		private List<ReportFilterData> GetPupilsFilterList(GetPupilsResponse pupilsResponse)
		{
			List<ReportFilterData> result = new List<ReportFilterData>();
			foreach (var pupil in pupilsResponse.data)
			{
				result.Add(new ReportFilterData(pupil.ID.ToString(), pupil.Name, ReportsFilters.Pupil));
			}
			return result;
		}

		private List<ReportFilterData> GetDateFilterList()
		{
			List<ReportFilterData> result = new List<ReportFilterData>();
			for (int i = 0; i < dayPeriods.Count; i++)
			{
				result.Add(new ReportFilterData(dayPeriods[i].ToString(),
					LanguageControl.languagecontrol.GetbyIndex(dayPeriodLabels[i]),
					ReportsFilters.DateRange));
			}
			return result;
		}

		private string getReportsUrl => GET_REPORTS_URL;

		public void GetReports()
		{
			// Stops with a message when not authorized, before any filter is read.
			if (!Authorization.AuthorizationController.Instance.IsAuthorized)
			{
				LoadingProgress.instance.RedProgramMessageShow(NEED_TO_AUTHORIZE);
				return;
			}
			// An unset filter counts as 0; a set filter's Id is parsed, and a non-numeric Id makes
			// Parse throw a FormatException.
			long pupilId = pupilReportFilterButton.Exist ? long.Parse(pupilReportFilterButton.Id) : 0;
			long studyId = studyReportFilterButton.Exist ? long.Parse(studyReportFilterButton.Id) : 0;
			int dayPeriod = dateRangeReportFilterButton.Exist ? int.Parse(dateRangeReportFilterButton.Id) : 0;

			// A request needs a day period and at least a pupil or a study: pupil 0, study 5,
			// period 7 passes, while pupil 3, study 0, period 0 is rejected.
			if ((pupilId < 1 && studyId < 1) || dayPeriod < 1)
			{
				LoadingProgress.instance.RedProgramMessageShow(NO_FILTER_SELECTED);
				Debug.LogError("Choose better filters");
				return;
			}
			CloudReportRequest request = new CloudReportRequest(studyId, pupilId, dayPeriod, 0, 100);
			RequestReports(request);

		}

		private void RequestReports(CloudReportRequest request)
		{
			// Sends the request as a JSON body with PUT; on success it records an event, clears
			// the loading indicator and hands the request and the returned reports to the report
			// list.
			var apiCall = new Statistics.ApiCall<GetReportsResponse>(getReportsUrl, Statistics.HttpMethod.PUT, JsonConvert.SerializeObject(request),
				(resp) =>
				{
					SendEvent(UserEventType.EventType.GetCloudReports, $"Get reports for student {request.student} in study {request.research} by period {request.daysDuration}");
					ConnectionStatus.Instance.ShowGreenMessage("ok");
					LoadingProgress.isOn = false;
					reportListController.SetReportHeaderAndShowReportList(request, resp.data);
					Debug.Log($"Report count: {resp.data.Length}");
					
				},
				(responseObj, status) =>
			   {
				   LoadingProgress.isOn = false;
				   // ResponseCorrect on the failure path means the server answered with a
				   // refusal, so no "unreachable" message is shown.
				   if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
				   {
					   Debug.LogError("Failed to parse reports. " + responseObj.details);
				   }
				   else
				   {
					   LoadingProgress.instance.ShowServerUnreachable();
				   }
			   });
			// The raw response text is parsed into a JObject and wrapped in GetReportsResponse.
			Statistics.statistics.SendInThreadPoolWithCustomParsing(apiCall,
				response =>
			   {
				   return new GetReportsResponse((JObject)JsonConvert.DeserializeObject(response));
			   });
		}

		/// <summary>
		/// Each check is awaited in turn before any download starts, so the counters below are set
		/// from complete lists.
		/// </summary>
		public async Task LoadCloudReport(ReportResponseData reportResponseData)
		{
			(bool hasMissingPictures, List<string> pictureListToDownload) = await HasMissingPictures(
					reportResponseData.research, reportResponseData.content.pictureIDs);
			(bool hasMissingAudio, List<string> audioListToDownload) = await HasMissingAudio(
					reportResponseData.research, reportResponseData.content.audioIDs);
			var hasMissingMeasurementsRes = await HasMissingMeasurements(
					reportResponseData.content.measurementIDs, reportResponseData.student);
			// Measurements already on disk are preloaded whether or not others must still be
			// downloaded.
			if (hasMissingMeasurementsRes.foundLocally.Count > 0)
			{
				DataRepository.Instance.PreloadLocalReportMeasurements(hasMissingMeasurementsRes.foundLocally);
			}
			if (hasMissingPictures || hasMissingAudio || hasMissingMeasurementsRes.missing)
			{
				// Loading stays on until the last download callback or a failure handler turns it
				// off.
				LoadingProgress.isOn = true;
				reportToStart = reportResponseData;
				// Counters are set before any download starts, so a callback that fires early
				// already sees the other kinds as pending.
				picturesInDownloadQueue = pictureListToDownload.Count;
				audioInDownloadQueue = audioListToDownload.Count;
				// When any are missing, this counts all measurement IDs, not just the missing ones,
				// because the measurement step finishes in one callback that sets the counter to zero.
				measurementsInDownloadQueue = hasMissingMeasurementsRes.missing ? reportResponseData.content.measurementIDs.Count : 0;
				if (hasMissingPictures)
				{
					StartLoadingMissingPictures(pictureListToDownload, reportResponseData.student);
				}
				if (hasMissingAudio)
				{
					StartLoadingMissingAudio(audioListToDownload, reportResponseData.student);
				}
				if (hasMissingMeasurementsRes.missing)
				{
					// Passes every measurement ID, not only the missing ones, to the download.
					StartLoadingMissingMeasurements(reportResponseData.content.measurementIDs.ToList(), reportResponseData.student, reportResponseData.result.ID);
				}
			}
			else
			{
				// Nothing to fetch, so the report opens at once.
				ReportController.Instance.ShowReport(reportResponseData);
			}
		}

		/// <summary>
		/// Returns a flag and the picture IDs found neither in resources nor in other media dirs;
		/// an empty ID set gives false and an empty list.
		/// </summary>
		private async Task<(bool, List<string> list)> HasMissingPictures(long studyId, HashSet<string> pictureIDs)
		{
			List<string> pictureListToDownload = new List<string>();
			foreach (var pictureID in pictureIDs)
			{
				string studyFolder = ClDlcRepositoryContainer.Instance.TryFindStudy(studyId).Item2;
				if (!await PictureRepository.Instance.HasMediaInResourcesOrOtherDirs(studyFolder, studyId, pictureID))
				{
					pictureListToDownload.Add(pictureID);
				}
			}
			return (pictureListToDownload.Count > 0, pictureListToDownload);
		}

		/// <summary>
		/// An audio ID counts as missing only if it is neither in study resources nor on disk or in
		/// the custom or temp dirs.
		/// </summary>
		private async Task<(bool, List<string>)> HasMissingAudio(long studyId, HashSet<string> audioIDs)
		{
			List<string> audioListToDownload = new List<string>();
			foreach (var audioID in audioIDs)
			{
				string studyFolder = ClDlcRepositoryContainer.Instance.TryFindStudy(studyId).Item2;
				bool foundInResources = await PictureRepository.Instance.IsStudyMediaExistsInResources(studyFolder, studyId, audioID);
				bool foundInOtherDir = SoundResourceLoader.Instance.HasMediaOnHddOrCustomOrTempDirs(audioID);
				if (!foundInResources && !foundInOtherDir)
				{
					audioListToDownload.Add(audioID);
				}
			}
			return (audioListToDownload.Count > 0, audioListToDownload);
		}

		/// <summary>
		/// Each ID is a study folder, an underscore and the rest: for "abc_12" the folder is "abc"
		/// and the compared identifier is "_12", underscore kept. A match in that folder's
		/// measurement list is recorded as (true, full ID). Otherwise CheckMeasurement may find a
		/// file, recorded as (false, filename). IDs matched neither way go to the download list.
		/// </summary>
		private async Task<(bool missing, List<string> list, List<(bool, string)> foundLocally)> HasMissingMeasurements(HashSet<string> measurementIDs, long studentID)
		{
			List<string> measurementsListToDownload = new List<string>();
			List<(bool, string)> foundLocally = new List<(bool, string)>();
			// An empty set returns early with nothing missing.
			if (measurementIDs.Count < 1)
			{
				return (false, measurementsListToDownload, foundLocally);
			}
			foreach (var measurement in measurementIDs)
			{
				string studyFolder = measurement.Split("_")[0];
				string measurementID = measurement.Substring(studyFolder.Length);
				var existing = await DataRepository.Instance.GetMeasurementListAsync(studyFolder);
				bool found = false;
				foreach (var item in existing)
				{
					if (item.MeasurementIdentifier == measurementID)
					{
						found = true;
						foundLocally.Add((true, measurement));
						break;
					}
				}
				// The student-specific check runs only for positive student IDs; 0 skips it.
				if (!found && studentID > 0)
				{
					(bool hasMyMeasurement, string filename) = MeasurementsController.Instance.CheckMeasurement(measurement, studentID);
					if (hasMyMeasurement)
					{
						found = true;
						foundLocally.Add((false, filename));
					}
				}
				if (!found)
				{
					measurementsListToDownload.Add(measurement);
				}
			}
			return (measurementsListToDownload.Count > 0, measurementsListToDownload, foundLocally);
		}

		private void StartLoadingMissingPictures(List<string> pictureListToDownload, long studentID)
		{
			Debug.Log($"{pictureListToDownload.Count} pictures from report are missing. Downloading...");
			// The student's files are first copied on the server; only after a successful copy
			// does it subscribe to image completions and fetch the custom files.
			PictureRepository.Instance.CopyStudentFiles(new CopyFilesRequest(studentID, pictureListToDownload.ToArray()), FileReplicationFailed, () =>
			{
				PictureRepository.Instance.CustomImageDownloaded += OnCustomImageDownloaded;
				PictureRepository.Instance.GetMyCustomFiles();
			});
		}

		private void StartLoadingMissingMeasurements(List<string> measurementsToDownload, long studentID, long studyID)
		{
			Debug.Log($"{measurementsToDownload.Count} measurements from report are missing. Downloading...");
			// Each measurement is requested as a .zip; after the copy, the whole batch reports
			// completion once through OnMeasurementDownloaded, with the student ID as folder name.
			PictureRepository.Instance.CopyStudentFiles(new CopyFilesRequest(studentID, measurementsToDownload.Select(filename => filename + ".zip").ToArray()), FileReplicationFailed, () =>
			{
				string dirName = studentID.ToString();
				MeasurementsController.Instance.GetMissingMeasurementsForReport(measurementsToDownload, () => OnMeasurementDownloaded(dirName), dirName);
			});
		}

		private void StartLoadingMissingAudio(List<string> audioListToDownload, long studentID)
		{
			Debug.Log($"{audioListToDownload.Count} audio from report are missing. Downloading...");
			// Subscribes before requesting so no completion event is missed; audio has no server
			// copy step.
			SoundResourceLoader.Instance.CustomClipDownloaded += OnCustomAudioDownloaded;
			SoundResourceLoader.Instance.GetStudentSounds(studentID, audioListToDownload.ToArray(), GettingAudioFailed);
		}

		private void OnCustomImageDownloaded(string id, bool success, int downloadsInQueue)
		{
			// Takes the queue size reported by the repository rather than counting down; the
			// handler unsubscribes once it reaches 0.
			picturesInDownloadQueue = downloadsInQueue;
			if (picturesInDownloadQueue > 0)
			{
				return;
			}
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
			// Counts down once per downloaded clip: with two clips the second event brings it to 0
			// and unsubscribes.
			audioInDownloadQueue--;
			if (audioInDownloadQueue > 0)
			{
				return;
			}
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
			// The whole measurement batch finishes here, so the counter drops straight to 0.
			measurementsInDownloadQueue = 0;

			Debug.Log("All measurements downloaded. ");

			string dir = Reporter.PATH_TO_SAVED_REPORTS + dirName;
			// Every zip in the student's report folder is extracted into that folder and then
			// deleted; other files are logged and left in place.
			foreach (string file in Directory.EnumerateFiles(dir))
			{
				if (!".zip".Contains(Path.GetExtension(file)))
				{
					Debug.LogError("found non-zipfile in tmp report folder");
					continue;
				}

				using (ZipFile zip = ZipFile.Read(file))
				{
					foreach (ZipEntry entry in zip)
					{
						// Entries whose resolved path falls outside the folder are skipped.
						if (!IsEntryInsideFolder(dir, entry.FileName))
						{
							Debug.LogError($"Skipped zip entry outside of report folder: {entry.FileName}");
							continue;
						}
						entry.Extract(dir);
					}
				}
				File.Delete(file);
			}
			// All files now in the folder are preloaded as report measurements.
			DataRepository.Instance.PreloadReportMeasurements(Directory.EnumerateFiles(Reporter.PATH_TO_SAVED_REPORTS + dirName).ToList(), false);
			// Each file gets a handler on Statistics.OnDelayedQuitPressed that deletes it 100 ms
			// later, so the extracted files stay until that quit path runs.
			foreach (string file in Directory.EnumerateFiles(Reporter.PATH_TO_SAVED_REPORTS + dirName).ToList())
			{
				Statistics.OnDelayedQuitPressed += () => {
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

		/// <summary>
		/// Resolves both paths and checks that the target starts with the base folder plus a
		/// trailing separator: for folder "r/5", entry "../x" resolves to "r/x" and fails, while
		/// "a/b" resolves under "r/5/" and passes. The added separator keeps a sibling such as
		/// "r/55" from matching.
		/// </summary>
		private static bool IsEntryInsideFolder(string folder, string entryName)
		{
			string baseDir = Path.GetFullPath(folder);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseDir += Path.DirectorySeparatorChar;
			}
			string target = Path.GetFullPath(Path.Combine(baseDir, entryName));
			return target.StartsWith(baseDir, StringComparison.Ordinal);
		}

		/// <summary>
		/// Failure callback of both CopyStudentFiles calls, for pictures and measurements alike.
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
			LoadingProgress.instance.RedProgramMessageShow(FILE_COPY_ON_SERVER_FAILED);
			LoadingProgress.isOn = false;
		}

		/// <summary>
		/// Returns the first button whose holder type matches, or null when none does.
		/// </summary>
		protected override ReportFilterButton GetFilterButtonByFilterType(ReportsFilters filterType)
		{
			return filters.Find(filter => filter.GetTypeOfHolder() == filterType);
		}

		private void SendEvent(UserEventType.EventType eventType, string details)
		{
			EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
		}
	}
}
