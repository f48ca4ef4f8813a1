/*
 * Uploads user-chosen images, videos, documents, sounds and measurement files, and deletes custom
 * media, as a scene singleton. Every upload takes two server steps. First a PUT to a fixed
 * endpoint with a JSON body asks for a link. Only if the reply carries both uploadUrl and url are
 * the bytes sent to uploadUrl. A per-kind step then keeps a local copy, and the caller's
 * successCallback runs. Deletion first refuses media still in use on the canvas or in studies,
 * then goes through SoundResourceLoader for audio or a POST for images and videos. The shared
 * LoadingProgress.isOn flag is raised before requests and lowered on each exit path.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.Networking;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.CL.UI
{
	public class StudyMediaManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; see there for which object wins when several exist.
		/// </summary>
		public static StudyMediaManager Instance { get; private set; }

		/// <summary>
		/// Relative endpoints for the link request of each upload kind, plus the POST endpoint for
		/// deleting an image or video.
		/// </summary>
		protected const string CREATE_LINK_FOR_CUSTOM_IMAGE = "/game/lessons/files";
		protected const string CREATE_LINK_FOR_CUSTOM_SOUND = "/game/lessons/sounds";
		protected const string CREATE_LINK_FOR_MEASUREMENT = "/game/studies/measurement";
		protected const string DELETE_CUSTOM_FILE = "/game/lessons/file/del";
		protected const string SUCCESS_DELETE_FILE = "interface_label_779";

		/// <summary>
		/// Message identifiers passed to RedProgramMessageShow for a blocked delete, a rejected
		/// file size, an unsupported extension and an unknown media type.
		/// </summary>
		private const string FILE_IS_USED_ON_CANVAS = "newcl_label_1328";
		private const string INCORRECT_FILE_SIZE = "interface_label_843";
		private const string WRONG_FORMAT = "wrong_format";
		private const string UNKNOWN_FILE_TYPE = "newcl_label_1472";

		private const string EVENT_LOCATION = "StudyMediaManager";

		protected Action onClickHideWarningUnSafeRequest;

		/// <summary>
		/// Keeps the first instance and destroys later copies, except when
		/// PreloaderContent.outOfAccount is true. In that case the newest object takes over
		/// Instance and this code leaves the older one in place.
		/// </summary>
		private void Awake()
		{
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				if (!PreloaderContent.outOfAccount)
				{
					Destroy(gameObject);
				}
				else
				{
					Instance = this;
				}
			}
		}

		/// <summary>
		/// Returns the dated name from DetermineFileInfoBy on success and an empty string on any
		/// failure. The markup tag is set before the link request, so it stays recorded even when
		/// no upload happens. Images, videos and documents all come through here.
		/// </summary>
		public async Task<string> UploadCustomPicture(string filePath,
			byte[] bytes, Action successCallback)
		{
			(string path, string datetimeFilename, string fileName) = DetermineFileInfoBy(filePath);

			CustomMarkup.Instance.SetTag(datetimeFilename, fileName);

			CreateCustomFileLinkResponse response =
				await GetPathForSavingCustomFile(datetimeFilename, CREATE_LINK_FOR_CUSTOM_IMAGE,
					CreateCustomImageUrlRequest(datetimeFilename), ParseCustomFilePathResponse);
			if (await ProcessGetImagePathResponse(response, path, datetimeFilename, bytes, successCallback))
			{
				return datetimeFilename;
			}

			return "";
		}

		/// <summary>
		/// Follows the same flow as UploadCustomPicture, but against the sound endpoint. The
		/// request body also carries language and tags, and the local copy is made by copying the
		/// source file rather than writing the bytes.
		/// </summary>
		public async Task<string> UploadCustomAudio(string filePath,
			byte[] bytes, Action successCallback)
		{
			(string path, string datetimeFilename, string fileName) = DetermineFileInfoBy(filePath);

			CustomMarkup.Instance.SetTag(datetimeFilename, fileName);

			CreateCustomFileLinkResponse response =
				await GetPathForSavingCustomFile(datetimeFilename, CREATE_LINK_FOR_CUSTOM_SOUND,
					CreateCustomAudioUrlRequest(datetimeFilename), ParseCustomFilePathResponse);
			if (await ProcessGetAudioPathResponse(response, path, datetimeFilename, bytes, successCallback))
			{
				return datetimeFilename;
			}

			return "";
		}

	    /// <summary>
	    /// Builds the bucket key without a date prefix. For studentID 42, filePath
	    /// "C:/data/run.csv" and dirInBucket "m", fileName is "42/run.csv" and the key is
	    /// "m/42/run.csv". With studentID 0 or below, the key is "m/run.csv". On success only
	    /// fileName is returned, not the full key.
	    /// </summary>
	    public async Task<string> UploadMeasurement(string filePath, long studentID, string dirInBucket, Action successCallback)
	    {
	        string fileName = "";
	        if (studentID > 0)
	            fileName = $"{studentID}/{Path.GetFileName(filePath)}";
	        else
	            fileName = $"{Path.GetFileName(filePath)}";

	        string datetimeFilename = $"{dirInBucket}/{fileName}";
	        CreateCustomFileLinkResponse response =
	        await GetPathForSavingCustomFile(datetimeFilename, CREATE_LINK_FOR_MEASUREMENT,
	            CreateMeasurementUrlRequest(datetimeFilename), ParseCustomFilePathResponse);
	        // The file is read after the link request whatever its result; the reply is checked
	        // only in the next step.
	        byte[] bytes = await File.ReadAllBytesAsync(filePath);
	        if (await ProcessGetMeasurementPathResponse(response, filePath, datetimeFilename, bytes, successCallback))
	        {
	            return fileName;
	        }

	        return "";
	    }

		/// <summary>
		/// Lower-cases the extension first, so both names come from the same path. The dated name
		/// from CreateDateFilename is what goes into the link request and back to callers.
		/// </summary>
		private (string path, string datetimeFilename, string fileName) DetermineFileInfoBy(string filePath)
		{
			string path = PictureRepository.ChangeExtensionToLower(filePath);
			string fileName = Path.GetFileName(path);
			string datetimeFilename = FileExplorerManager.CreateDateFilename(Path.GetFileName(path));
			return (path, datetimeFilename, fileName);
		}

		/// <summary>
		/// Returns null when there is no connection, after showing a red message. It also returns
		/// null when the request fails, since the failure handler only logs, so callers must
		/// null-check. The raw reply goes through parseResponseMethod and is wrapped as an OK
		/// response, so okResp.data is the parsed link object.
		/// </summary>
		private async static Task<CreateCustomFileLinkResponse> GetPathForSavingCustomFile(string fileName, string url,
			string request, Func<string, CreateCustomFileLinkResponse> parseResponseMethod)
		{
			if (!await InternetChecker.CheckInternet())
			{
				Debug.LogError("Not internet connection. Not create custom image link: " + fileName);
				LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3);
				return null;
			}

			CreateCustomFileLinkResponse linkResponse = null;

			// Awaited so the OK callback has assigned linkResponse before it is returned.
			await Statistics.statistics.SendInThreadPoolWithAwaitingAndCustomParsing(new Statistics.ApiCall<BaseResponse<CreateCustomFileLinkResponse>>(url,
					Statistics.HttpMethod.PUT, request,
					okResp =>
					{
						linkResponse = okResp.data;
	                }, 
					(resp, status) =>
	                {
	                    Debug.LogError("failed GetPathForSavingCustomFile for " + fileName + " (empty or null response)");
	                }),
				resp => BaseResponse<CreateCustomFileLinkResponse>.WrapOk(parseResponseMethod.Invoke(resp)));

			return linkResponse;
		}

		private string CreateCustomImageUrlRequest(string fileName)
		{
			ValueContainer container = new ValueContainer();
			container.value = fileName;
			return JsonUtility.ToJson(container);
		}

		/// <summary>
		/// Produces the same ValueContainer body as the image request; only the endpoint differs.
		/// </summary>
		private string CreateMeasurementUrlRequest(string fileName)
	    {
	        ValueContainer container = new ValueContainer();
	        container.value = fileName;
	        return JsonUtility.ToJson(container);
	    }

	    /// <summary>
	    /// The sound request adds the interface language in lower case and one tag pairing the
	    /// SoundType name with NCL_user.
	    /// </summary>
	    private string CreateCustomAudioUrlRequest(string fileName)
		{
			PutSoundsContainer container = new PutSoundsContainer();
			container.filename = fileName;
			container.language = LanguageControl.languagecontrol.Language.ToString().ToLower();
			container.tags = new List<Pair> { new Pair(nameof(SoundType), SoundType.NCL_user.ToString()) };

			return JsonUtility.ToJson(container);
		}

		private CreateCustomFileLinkResponse ParseCustomFilePathResponse(string response)
		{
			return JsonUtility.FromJson<CreateCustomFileLinkResponse>(response);
		}

		/// <summary>
		/// Both uploadUrl and url must be non-empty, though only uploadUrl is used here. Non-video
		/// files enter the sprite cache from the raw bytes before the upload starts. The
		/// post-upload lambda is async but the parameter is a plain Action, so it runs as async
		/// void. That means SendCustomFileToServer can return true before the disk write and
		/// successCallback finish.
		/// </summary>
		private async Task<bool> ProcessGetImagePathResponse(CreateCustomFileLinkResponse response,
			string path, string fileName, byte[] bytes, Action successCallback)
		{
			if (response != null && !string.IsNullOrEmpty(response.uploadUrl) && !string.IsNullOrEmpty(response.url))
			{
				LoadingProgress.isOn = true;
				bool noSave = FileExplorerManager.IsVideoFile(fileName);
				byte[] noEditeddata = bytes;
				if (!noSave)
				{
					PictureRepository.Instance.UpdateSpriteInCache(fileName, noEditeddata);
				}
				Debug.LogError("started loading");
				return await SendCustomFileToServer(response.uploadUrl, path, bytes, async () =>
				{
					await AfterCustomImageSavedToServer(fileName, bytes);
					Debug.Log("file saved to hdd");
					HideLoadingProcess();
					successCallback();
				});
			}

			Debug.LogError("Failed to get path for new custom image " + response?.ToString());
			HideLoadingProcess();
			return false;
		}

		/// <summary>
		/// Needs the same two non-empty URLs; after the upload, the local file at path is copied
		/// into the voice-over folder.
		/// </summary>
		private async Task<bool> ProcessGetAudioPathResponse(CreateCustomFileLinkResponse response,
			string path, string fileName, byte[] bytes, Action successCallback)
		{
			if (response != null && !string.IsNullOrEmpty(response.uploadUrl) && !string.IsNullOrEmpty(response.url))
			{
				LoadingProgress.isOn = true;

				return await SendCustomFileToServer(response.uploadUrl, path, bytes, async () =>
				{
					await AfterCustomAudioSavedToServer(fileName, path);
					HideLoadingProcess();
					successCallback();
				});
			}

			Debug.LogError("Failed to get path for new custom audio " + response?.ToString());
			HideLoadingProcess();
			return false;
		}

		/// <summary>
		/// Measurements get no local copy; success only lowers the loading flag and runs
		/// successCallback.
		/// </summary>
		private async Task<bool> ProcessGetMeasurementPathResponse(CreateCustomFileLinkResponse response,
			string path, string fileName, byte[] bytes, Action successCallback)
		{
			if (response != null && !string.IsNullOrEmpty(response.uploadUrl) && !string.IsNullOrEmpty(response.url))
			{
				LoadingProgress.isOn = true;

	            Debug.Log("started uploading measurement");
				return await SendCustomFileToServer(response.uploadUrl, path, bytes, async () =>
				{
					HideLoadingProcess();
					successCallback();
				});
			}

			Debug.LogError("Failed to get path for new measurement " + response?.ToString());
			HideLoadingProcess();
			return false;
		}

		/// <summary>
		/// Returns true only when the OK callback ran; an error response or an exception leaves
		/// isUpload false. onResponse runs before the loading flag is lowered, and filePath travels
		/// with the bytes in the SendResource call.
		/// </summary>
		private async Task<bool> SendCustomFileToServer(string url, string filePath, byte[] bytes, Action onResponse)
		{
			LoadingProgress.isOn = true;
			bool isUpload = false;

			await Statistics.statistics.SendInThreadPoolWithAwaiting(new Statistics.ApiCall<BaseResponse>(url,
					Statistics.HttpMethod.SendResource, bytes,
					okResp =>
					{
						isUpload = true;
						onResponse();
						HideLoadingProcess();
					},
					(resp, status) =>
					{
						isUpload = false;
						HideLoadingProcess();
	                },
					exc => { }, filePath)
			);

			return isUpload;
		}
	    private void HideLoadingProcess()
		{
			LoadingProgress.isOn = false;
		}

		/// <summary>
		/// Writes the uploaded bytes to disk under the dated name on a thread-pool thread.
		/// </summary>
		private async Task AfterCustomImageSavedToServer(string filename, byte[] fileData)
		{
			await Task.Run(() =>
			{
				PictureRepository.Instance.SaveCustomFileToHdd(filename, fileData);
			});
		}

		/// <summary>
		/// Copies the source file to the path SoundResourceLoader gives for the dated name.
		/// File.Copy without the overwrite argument throws if that path already exists, and the
		/// exception surfaces through this await.
		/// </summary>
		private async Task AfterCustomAudioSavedToServer(string filename, string oldPath)
		{
			Debug.Log(filename + " saved to server");
			await Task.Run(() =>
			{
				string savePath = SoundResourceLoader.Instance.GetCustomVoiceOverPath(filename);
				File.Copy(oldPath, savePath);
			});
		}

		/// <summary>
		/// Media in use gets a red message and nothing is deleted; otherwise dispatches by type,
		/// and callback runs only after a successful delete.
		/// </summary>
		public void DeleteFile(string fileID, FileListEntryType type, Action callback)
		{
			if (IsUsedInAnyStudy(fileID, type))
			{
				Debug.LogError("Can't remove media as it's used on current canvas.");
				LoadingProgress.instance.RedProgramMessageShow(FILE_IS_USED_ON_CANVAS, null, 3);
				return;
			}

			if (type == FileListEntryType.Audio)
			{
				DeleteAudioFile(fileID, callback);
			}
			else if (type == FileListEntryType.Image || type == FileListEntryType.Video)
			{
				DeleteImageOrVideoFile(fileID, callback);
			}
			else
			{
				Debug.LogError("Unknown file type");
				LoadingProgress.instance.RedProgramMessageShow(UNKNOWN_FILE_TYPE, null, 3);
			}
		}

		/// <summary>
		/// On success logs the event, runs callback and shows the green message; on failure shows a
		/// red message built from the reply details.
		/// </summary>
		private void DeleteAudioFile(string fileID, Action callback)
		{
			SoundResourceLoader.Instance.DeleteCustomClip(fileID, () =>
			{
				SendEvent(UserEventType.EventType.DeleteFile, "Delete audio file " + fileID);
				callback();
				LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_DELETE_FILE, 3);
			}, response =>
			{
				LoadingProgress.instance.RedProgramMessageShow(
					ConnectionStatus.ConvertErrorToMessage(response.details), null, 3);
			});
		}

		/// <summary>
		/// The internet check reports through a callback, so all work happens inside the lambda.
		/// The delete reply is cast to JObject, and that cast throws if the JSON is not an object.
		/// </summary>
		private void DeleteImageOrVideoFile(string fileID, Action callback)
		{
			InternetChecker.CheckInternetWithCallback(internetConnect =>
			{
				if (!internetConnect)
				{
					Debug.LogError("File was not deleted. No internet connection. File: " + fileID);
					LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3);
					LoadingProgress.isOn = false;
					return;
				}

				ValueContainer obj = new ValueContainer();
				obj.value = fileID;

				string request = JsonUtility.ToJson(obj);
				LoadingProgress.isOn = true;
				Statistics.statistics.SendInThreadPoolWithCustomParsing(
					new Statistics.ApiCall<ArrayLessonResponse>(
						DELETE_CUSTOM_FILE,
						Statistics.HttpMethod.POST,
						request,
						response =>
						{
							SendEvent(UserEventType.EventType.DeleteFile, "Delete image/video file " + fileID);

							Debug.Log("Delete file response: " + response);
							LoadingProgress.isOn = false;
							Debug.Log("File deleted successfully: " + fileID);

							// Overwrites the tag that upload set for this name with an empty
							// value.
							CustomMarkup.Instance.SetTag(fileID, "");
							LoadingProgress.instance.GreenProgramMessageShow(SUCCESS_DELETE_FILE, 3);

							// A local copy may be in the custom or temp directory; it is deleted
							// only when a path was found.
							string path;
							PictureRepository.Instance.TryGetPathInCustomOrTempDirByName(fileID, out path);
							if (!string.IsNullOrEmpty(path))
							{
								File.Delete(path);
							}
							callback();
						},
						(responseObj, status) =>
						{
							LoadingProgress.isOn = false;
							// A status other than ResponseCorrect means no usable answer arrived.
							// Otherwise the server replied with an error whose details are shown.
							if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
							{
								LoadingProgress.instance.ShowServerUnreachable();
								return;
							}
							Debug.LogError("File was not deleted: " + fileID + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
							LoadingProgress.instance.RedProgramMessageShow(
								ConnectionStatus.ConvertErrorToMessage(responseObj.details), null, 3);
						}),
					resp => new ArrayLessonResponse(
						(JObject)JsonConvert.DeserializeObject(resp)));
			}, null);
		}

		/// <summary>
		/// The canvas check applies to every type. Images and videos are then looked up as visual
		/// files and audio as audio files, and the IDs of studies using them are logged. Any other
		/// type is reported as used.
		/// </summary>
		private bool IsUsedInAnyStudy(string fileID, FileListEntryType type)
		{
			if (RepositoryMedia.IsUsedOnCurrentCanvas(fileID))
			{
				return true;
			}

			if (type == FileListEntryType.Image || type == FileListEntryType.Video)
			{
				HashSet<long> usedStudies;
				bool isUsed = MainStudyRepository.Instance.IsVisualFileUsedInStudies(fileID, out usedStudies);
				if (isUsed)
				{
					Debug.LogError("media " + fileID + " is used in studies: " + string.Join(" ", usedStudies));
				}

				return isUsed;
			}

			if (type == FileListEntryType.Audio)
			{
				HashSet<long> usedStudies;
				bool isUsed = MainStudyRepository.Instance.IsAudioFileUsedInStudies(fileID, out usedStudies);
				if (isUsed)
				{
					Debug.LogError("media " + fileID + " is used in studies: " + string.Join(" ", usedStudies));
				}

				return isUsed;
			}
			return true;
		}

		/// <summary>
		/// Opens the system explorer in directoryPath. Once a file is picked, it sends an upload
		/// event and passes the path, bytes and the explorer's size flag on for routing.
		/// </summary>
		public void OpenFileExplorerInTargetDirToUploadFile(Action successCallback,
			FileExplorerManager.SystemExplorerSettings fileTypes, string directoryPath)
		{
			FileExplorerManager.Instance.ShowSystemFolderExplorerInTargetDir((filePath, bytes, correctFileSize) =>
			{
				SendEvent(UserEventType.EventType.UploadFile, "Upload file");
				TryUploadOnFileChosenFromExplorer(filePath, bytes, correctFileSize, successCallback);
			}, fileTypes, directoryPath);
		}

		public void OpenFileExplorerToUploadFile(Action successCallback,
			FileExplorerManager.SystemExplorerSettings fileTypes)
		{
			OpenFileExplorerInTargetDirToUploadFile(successCallback, fileTypes, "");
		}

		/// <summary>
		/// async void, so callers cannot await it. Images, videos and documents take the picture
		/// upload path, and sounds take the audio path. The document check uses Path.GetExtension
		/// as returned, dot and original case included, so "Notes.PDF" is tested as ".PDF". The
		/// loading flag is lowered after whichever branch ran.
		/// </summary>
		private async void TryUploadOnFileChosenFromExplorer(string filePath,
			byte[] bytes, bool correctFileSize, Action successCallback)
		{
			if (!correctFileSize)
			{
				Debug.LogError("invalid file size");
				LoadingProgress.instance.RedProgramMessageShow(INCORRECT_FILE_SIZE, null, 3);
				return;
			}

			LoadingProgress.isOn = true;

			if (FileExplorerManager.IsImageFile(filePath) || FileExplorerManager.IsVideoFile(filePath))
				await UploadCustomPicture(filePath, bytes, successCallback);
			else if (FileExplorerManager.IsSoundFile(filePath))
				await UploadCustomAudio(filePath, bytes, successCallback);
			else if (FileExplorerManager.DOCUMENT_EXTENSIONS.Contains(Path.GetExtension(filePath)))
				await UploadCustomPicture(filePath, bytes, successCallback);
			else
			{
				Debug.LogError("unsupported file format");
				LoadingProgress.instance.RedProgramMessageShow(WRONG_FORMAT, null, 3);
			}

			LoadingProgress.isOn = false;
		}

		private void SendEvent(UserEventType.EventType eventType, string details)
		{
			EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
		}
	}
}
