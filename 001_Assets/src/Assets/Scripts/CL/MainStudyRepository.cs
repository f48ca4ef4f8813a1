/*
 * Keeps the user's own studies in a locally saved repository and syncs them with the game server.
 * Awake makes this the single instance, loads the saved studies, builds a media index from them,
 * and fetches the author's studies once the user is authorized. Each network method sends a
 * request through `statistics` and gets success and failure callbacks. Results go into `Container`
 * (own studies), `TemporaryStudyRepository` (paid or editor lists) or a DLC repository, and
 * `SaveObject` persists them. `repositoryMedia` tracks which studies use each image, video or
 * audio file, and every request failure goes through `OnGotFailedStudyResponse`.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Statistics;
using Authorization;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public class MainStudyRepository : StudyRepository<StudyContainer>
    {
        #region consts
        /// <summary>
        /// Appended directly to Unity's persistent data path by `Path`, so the leading backslash is
        /// the separator.
        /// </summary>
        const string STUDIES_PATH_WIN = @"\studies.json";
        const string NO_INTERNET_LABEL = "cardsapp_label_460";
        const string NO_ACCESS_LABEL = "interface_label_357";
        /// <summary>
        /// The label constants are localization keys handed to `LoadingProgress` messages, not
        /// display text.
        /// </summary>
        const string SAVED_LOCALLY_NOT_AUTHORIZED_LABEL = "newcl_label_1561";
        const string STUDY_REMOVED_SUCCESSFULLY = "newcl_label_1562";
        const string FAILED_TO_REMOVE_STUDY = "newcl_label_1563";
        const string EVENT_LOCATION = "MainStudyRepository";
        #endregion

        #region type extensions
        /// <summary>
        /// Response to create calls; it is built by `ParseStudyResponseObj` instead of default
        /// parsing, because `data` must become a `StudyResponseData`.
        /// </summary>
        class SaveStudyResponse : BaseResponse
        {
            internal StudyResponseData data;
            public StudyResponseData Data { get => data; }

            /// <summary>
            /// Fields are read by their own names via `nameof`, so renaming a field changes the
            /// JSON key it reads. `data` is filled only when `value` is "ok", so any other reply
            /// leaves `data` null.
            /// </summary>
            public SaveStudyResponse(JObject jResponceObj)
            {
                value = jResponceObj.Value<string>(nameof(value));
                details = jResponceObj.Value<string>(nameof(details));
                delay = jResponceObj.Value<int>(nameof(delay));
                data = value == "ok" ? new StudyResponseData(jResponceObj.Value<JToken>(nameof(data))) : null;
            }

            public SaveStudyResponse() { }
        }

        /// <summary>
        /// Serialized with `JsonConvert`, so the field names `content` and `personal` become the
        /// JSON keys the server receives.
        /// </summary>
        class UploadStudyRequest
        {
            public Study content;
            public bool personal;
            public UploadStudyRequest(Study content, bool personal)
            {
                this.content = content;
                this.personal = personal;
            }
        }

        class UploadPaidStudyRequest
        {
            public Study content;
            public bool personal;
            public string dlc;
            public UploadPaidStudyRequest(Study content, bool personal, string dlc)
            {
                this.content = content;
                this.personal = personal;
                this.dlc = dlc;
            }
        }

        /// <summary>
        /// An `id` of -1 marks a study that is new to the server; an existing study sends its own
        /// ID to the same endpoint.
        /// </summary>
        class SendStudyToEditorRequest
        {
            public Study content;
            public long id;
            public string dlc;
            public SendStudyToEditorRequest(Study content, long id, string dlc)
            {
                this.content = content;
                this.id = id;
                this.dlc = dlc;
            }
        }

        /// <summary>
        /// Nests the editor request under the key "research", next to the `isEditingFinished` flag.
        /// </summary>
        class UploadStudyAsEditorRequest
        {
            public SendStudyToEditorRequest research;
            public bool isEditingFinished;
            public UploadStudyAsEditorRequest(SendStudyToEditorRequest research, bool isEditingFinished)
            {
                this.research = research;
                this.isEditingFinished = isEditingFinished;
            }
        }
        #endregion

        #region singleton
        public static MainStudyRepository Instance { get; private set; }

        /// <summary>
        /// A second instance normally destroys itself. If `PreloaderContent.outOfAccount` is set,
        /// the new instance takes over and reloads.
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
                    Destroy(this.gameObject);
                    return;
                }
                Instance = this;
            }

            // `Load` runs before the media index is built, because `InitRepositoryMedia` indexes
            // whatever `GetStudyList` returns at that point.
            Load();
            InitRepositoryMedia();
            TryDownloadMyStudies();
        }

        /// <summary>
        /// If the user is not yet authorized, the fetch waits for the `AuthorizeCompleted` event
        /// instead of calling the server unauthenticated.
        /// </summary>
        private void TryDownloadMyStudies()
        {
            if (AuthorizationController.Instance.IsAuthorized)
            {
                GetStudiesOnAuth();
            }
            else
            {
                AuthorizationController.Instance.AuthorizeCompleted += GetStudiesOnAuth;
            }
        }

        private void GetStudiesOnAuth()
        {
            // The callback is empty because each downloaded study is already stored by
            // `Container.AddOrUpdateStudyDraft` inside `GetAllStudiesByMyAuthor`.
            GetAllStudies((List<StudyResponseData> studyResponseData) => { });
        }
        #endregion

        #region propertied
        /// <summary>
        /// Location of this repository's save file; `Id` and `Url` fill the base repository's
        /// identity and endpoint.
        /// </summary>
        public override string Path => UnityEngine.Application.persistentDataPath + STUDIES_PATH_WIN;
        public override string Id { get { return "Own"; } }
        public override string Url { get { return STUDY_URL; } }

        const string STUDY_URL = "/game/study";
        const string STUDIES_URL = "/game/studies";
        const string CREATE_PAID_STUDY_URL = "/game/study/paid";
        const string GET_PAID_STUDY_URL = "/game/studies/paid/";
        const string DELETE_STUDY_URL = "/game/studies/del/";
        const string PUBLISH_STUDY_URL = "/game/study/publish";
        const string GET_PAID_FILTERED_STUDIES_URL = "/game/studies/paid/new";
        const string FREE_FILTERED_STUDIES_URL = "/game/studies/new";
        const string SEND_TO_EDITOR_URL = "/game/study/end/create";
        const string GET_STUDY_STATUS_URL = "/game/study/status/";
        const string GET_EDITOR_STUDIES = "/game/studies/written";
        const string UPDATE_STUDY_AS_EDITOR = "/game/update/study/editor/";

        /// <summary>
        /// Server error name compared with `details` in `GetStudyStatus`, to tell "study has no
        /// status yet" apart from real failures.
        /// </summary>
        const string NO_STATUS_EXCEPTION = "net.allarex.util.exceptions.NoStatusException";

        private string getStudiesByMyAuthorURL { get { return "/game/studies/author/my"; } }
        private string getStudyByIdURL { get { return "/game/studies/"; } }
        private string getStudiesByMySchoolURL { get { return "/game/studies/school/my"; } }

        public static string GetPaidStudiesForDlcURL(string dlcID)
        {
            return GET_PAID_STUDY_URL + dlcID;
        }

        /// <summary>
        /// Each helper appends the study ID to its base path; for example, ID 42 gives
        /// "/game/study/42", "/game/study/paid/42" and "/game/studies/del/42".
        /// </summary>
        string updateStudyURL(long id) { return Url + String.Format("/{0}", id); }
        string updatePaidStudyURL(long id) { return CREATE_PAID_STUDY_URL + String.Format("/{0}", id); }
        string deleteStudyURL(long id) { return DELETE_STUDY_URL + id.ToString(); }
        string getStudyStatusURL(long id) { return GET_STUDY_STATUS_URL + id.ToString(); }
        string updateStudyAsEditorURL(long id) { return UPDATE_STUDY_AS_EDITOR + id.ToString(); }

        /// <summary>
        /// Index from media file IDs to the study IDs that use them. The upload, local save, update
        /// and delete paths keep it current through OnStudyAdded, OnStudyUpdated and
        /// OnStudyRemoved.
        /// </summary>
        RepositoryMedia repositoryMedia;

        private void InitRepositoryMedia()
        {
            repositoryMedia = new RepositoryMedia();
            var repositoryContent = GetStudyList();
            // Each study is indexed by its content version (`GetStudyWithContentPriority`), not by
            // its draft.
            repositoryMedia.Initialize(repositoryContent.Select((r) => r.GetStudyWithContentPriority(false)).ToList());
        }

        /// <summary>
        /// Turns a JSON array into `StudyResponseData` items and hands each one to
        /// `everyStudyProcessor`. The full list then goes to the callback. A null array still
        /// invokes the callback, with an empty list.
        /// </summary>
        private void ParseDownloadedList(JArray objData, Action<StudyResponseData> everyStudyProcessor, 
                Action<List<StudyResponseData>> studyResponceListCallback)
        {
            List<StudyResponseData> studiesList = new List<StudyResponseData>();
            if (objData != null)
            {
                foreach (var studyJson in objData)
                {
                    try
                    {
                        // An item is added to the list before the processor runs, so it stays in
                        // the list even if the processor throws a `JsonSerializationException`.
                        // Only that exception type is caught per item. For example, if the second
                        // of 3 items fails to deserialize, the callback gets 2. Any other
                        // exception leaves the loop and reaches the caller's handler.
                        StudyResponseData studyResp = new StudyResponseData(studyJson);
                        studiesList.Add(studyResp);

                        everyStudyProcessor(studyResp);
                    }
                    catch (JsonSerializationException)
                    {
                        UnityEngine.Debug.LogError("can't deserialize study");
                    }
                }
            }

            if (studyResponceListCallback != null)
            {
                studyResponceListCallback(studiesList);
            }
        }

        /// <summary>
        /// Only DLCs that the container already knows get the study. That DLC's repository is then
        /// saved at once.
        /// </summary>
        private void AddStudyToDLCRepository(StudyResponseData studyResponse)
        {
            var studyDLC = studyResponse.dlc;
            if (!ClDlcRepositoryContainer.Instance.ContainsDLC(studyDLC))
                return;

            ClDlcRepositoryContainer.Instance.AddOrUpdateStudyInDLC(studyDLC, studyResponse);
            ClDlcRepositoryContainer.Instance.GetDlcRepository(studyDLC).SaveObject();
        }
        #endregion

        #region public
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check. That handler has no
        /// other reference, so it cannot be unsubscribed.
        /// </summary>
        public event Action OnStudyDeleted = () => { };

        void GetAllStudies(Action<List<StudyResponseData>> callback)
        {
            GetAllStudiesByMyAuthor(callback);
        }

        public void GetAllStudiesByMyAuthor(Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log("Getting studies list");
            // The custom parser treats the whole response body as a bare JSON array and wraps it
            // as an ok response. A body that is not an array fails the `JArray` cast.
            statistics.SendInThreadPoolWithCustomParsing(new ApiCall<BaseResponse<JArray>>(
                    getStudiesByMyAuthorURL, HttpMethod.GET, (resp) =>
                    {
                        try
                        {
                            // Each of the author's studies is stored as a draft in this
                            // repository's container, not in the temporary one.
                            ParseDownloadedList(resp.data, Container.AddOrUpdateStudyDraft, callback);
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogError(e);
                        }
                    }, (response, status) =>
                    {
                        UnityEngine.Debug.LogError("GetAllMyFreeStudies: failed");
                    }), resp => BaseResponse<JArray>.WrapOk((JArray)JsonConvert.DeserializeObject(resp)));
        }

        /// <summary>
        /// The four public paid-list methods differ only in the `ModeratorSearchRequest` they
        /// build. The offset is passed into the request unchanged.
        /// </summary>
        public void GetAllPaidStudies(long offset, bool personal, Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log(String.Format("Getting paid studies list with status: ALL, personal: {0}", personal));
            var request = ModeratorSearchRequest.AllLessonsSearchRequest(personal, offset);
            GetPaidStudiesByRequest(request, callback);
        }

        public void GetUpdatedPaidStudies(long offset, bool personal, Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log(String.Format("Getting paid studies list with status: UPDATED, personal: {0}", personal));
            var request = ModeratorSearchRequest.UpdatedLessonsSearchRequest(personal, offset);
            GetPaidStudiesByRequest(request, callback);
        }

        public void GetReviewedPaidStudies(long offset, bool personal, Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log(String.Format("Getting paid studies list with status: REVIEWED, personal: {0}", personal));
            var request = ModeratorSearchRequest.ReviewedLessonsSearchRequest(personal, offset);
            GetPaidStudiesByRequest(request, callback);
        }

        public void GetInitialPaidStudies(long offset, Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log(String.Format("Getting paid studies list with status: INITIAL"));
            // Unlike the other paid-list methods, this one always passes `true` for personal.
            var request = ModeratorSearchRequest.InitialLessonsSearchRequest(true, offset);
            GetPaidStudiesByRequest(request, callback);
        }

        /// <summary>
        /// Shows the loading indicator and clears it on every outcome: success, a thrown exception,
        /// and request failure. A new exit path must clear it too.
        /// </summary>
        private void GetPaidStudiesByRequest(ModeratorSearchRequest request, Action<List<StudyResponseData>> callback)
        {
            LoadingProgress.isOn = true;

            statistics.SendInThreadPoolWithCustomParsing(new ApiCall<BaseResponse<JArray>>(
                GET_PAID_FILTERED_STUDIES_URL, HttpMethod.PUT, UnityEngine.JsonUtility.ToJson(request), (resp) => {
                    UnityEngine.Debug.Log("Got paid filtered response with status " + request.status);
                    try
                    {
                        ParseDownloadedList(resp.data, studyResp =>
                        {
                            // Paid results go into `TemporaryStudyRepository`, tagged with the
                            // request's `personal` flag, so they never enter this repository's
                            // container.
                            TemporaryStudyRepository.Instance.AddOrUpdateStudy(studyResp, request.personal);
                        }, callback);

                        LoadingProgress.isOn = false;
                    }
                    catch (Exception e)
                    {
                        LoadingProgress.isOn = false;
                        UnityEngine.Debug.LogError(e);
                    }
                }, (response, status) => {
                    UnityEngine.Debug.LogError("GetAllMyFreeStudies: failed " + status);
                    LoadingProgress.isOn = false;
                }), resp => BaseResponse<JArray>.WrapOk((JArray)JsonConvert.DeserializeObject(resp))
            );
        }

        /// <summary>
        /// Uploads as personal. On success it adopts the server's ID, indexes the study's media,
        /// stores the returned draft, and only then runs the caller's callback.
        /// </summary>
        public void UploadNewStudy(Study study, Action successCallback)
        {
            SetJson();
            var requestObject = new UploadStudyRequest(study, true);

            statistics.SendInThreadPoolWithCustomParsing(new ApiCall<SaveStudyResponse>(
                Url, HttpMethod.POST, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log("Study uploaded");
                    SendEvent(UserEventType.EventType.UploadStudy, string.Format("Save and upload study {0}", study.ID));
                    // The media index keeps the study under the id the server gave it.
                    study.SetID(response.data.id);
                    repositoryMedia.OnStudyAdded(study);

                    OnUploadStudyResponseReceived(response.data);
                    successCallback?.Invoke();
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Study not uploaded: {0}. ", study.ID));
                }), ParseStudyResponseObj);
        }

        /// <summary>
        /// Offline path: stores the study without any server call, shows the "saved locally"
        /// message, then runs the callback.
        /// </summary>
        public void SaveStudyLocally(Study study, bool asNew, Action successCallback)
        {
            SaveStudyLocally(study, asNew);
            LoadingProgress.instance.GreenProgramMessageShow(SAVED_LOCALLY_NOT_AUTHORIZED_LABEL);
            UnityEngine.Debug.Log("Study saved locally");

            successCallback?.Invoke();
        }

        /// <summary>
        /// Unlike `UploadNewStudy`, this does not change the study's ID or add its media to the
        /// index, and it shows no green "ok" message.
        /// </summary>
        public void UploadNewPaidStudy(Study study, string dlc, Action successCallback)
        {
            var requestObject = new UploadPaidStudyRequest(study, true, dlc);

            statistics.SendInThreadPoolWithCustomParsing(new ApiCall<SaveStudyResponse>(
                CREATE_PAID_STUDY_URL, HttpMethod.POST, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log("Paid study uploaded");
                    SendEvent(UserEventType.EventType.UploadStudy, String.Format("Save and upload paid study {0} with {1}", study.ID, dlc));
                    OnUploadStudyResponseReceived(response.data);
                    successCallback?.Invoke();
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Paid study not uploaded: {0}. ", study.ID));
                }), ParseStudyResponseObj);
        }
        
        /// <summary>
        /// Shared by the create paths. It stores the server copy as a draft, shows the draft
        /// version on the field, refreshes the save button, and persists.
        /// </summary>
        private void OnUploadStudyResponseReceived(StudyResponseData response)
        {
            Container.AddOrUpdateStudyDraft(response);
            Study studyContent = response.GetStudyWithDraftPriority(false);

            CanvasCL.Instance.UpdateStudyOnField(studyContent);
            SaveStudyController.Instance.SetupUpdateButton();
            SaveObject();
        }

        /// <summary>
        /// A study saved as new gets the container's current local ID. `RemoveStudy` treats
        /// negative IDs as studies the server never saw.
        /// </summary>
        private void SaveStudyLocally(Study study, bool asNew)
        {
            if (asNew)
            {
                study.SetID(Container.CurrentIdOfLocalStudy);
            }
            repositoryMedia.OnStudyAdded(study);
            Container.AddOrUpdateStudy(study, true, "");

            CanvasCL.Instance.UpdateStudyOnField(study);
            SaveStudyController.Instance.SetupUpdateButton();
            SaveObject();
        }
        
        /// <summary>
        /// Moderators may not update a study that sits in the temporary (paid) repository. They get
        /// the no-access message for 3 seconds, and no request is sent.
        /// </summary>
        public void UpdateStudy(Study study, Action successCallback)
        {
            if (TemporaryStudyRepository.Instance.ContainsStudy(study.ID) && OfflineLicenseController.IsUserModerator)
            {
                LoadingProgress.instance.RedProgramMessageShow(NO_ACCESS_LABEL, null, 3f, true);
                return;
            }
            // The personal flag is taken from the copy already in the container, so the study must
            // be stored there before an update.
            bool isPersonal = Container.StudyById(study.ID).personal;
            var requestObject = new UploadStudyRequest(study, isPersonal);

            // Uses default response parsing, since a successful update needs no data back.
            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                updateStudyURL(study.ID), HttpMethod.PUT, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log(string.Format("successfully updated study #{0}", study.ID));
                    SendEvent(UserEventType.EventType.UpdateStudy, string.Format("Update study {0}", study.ID));
                    repositoryMedia.OnStudyUpdated(study);
                    OnStudyUpdated(study, "");
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                    successCallback?.Invoke();
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Didn't update study: {0}. ", study.ID));
                }));
        }

        /// <summary>
        /// The personal flag is fixed to true for paid updates. No media index update happens here.
        /// </summary>
        public void UpdatePaidStudy(Study study, string dlc, Action successCallback)
        {
            bool personal = true;

            var requestObject = new UploadPaidStudyRequest(study, personal, dlc);
            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                updatePaidStudyURL(study.ID), HttpMethod.PUT, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log(string.Format("successfully updated study #{0}", study.ID));
                    SendEvent(UserEventType.EventType.UpdateStudy, String.Format("Update paid study {0} with {1}", study.ID, dlc));
                    OnStudyUpdated(study, dlc);
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                    successCallback?.Invoke();
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Didn't update paid study: {0}. ", study.ID));
                }));
        }
        
        /// <summary>
        /// Called by every update path after the server confirms. It overwrites the container entry
        /// with the given DLC (empty for free studies), notifies the save controller, and persists.
        /// </summary>
        private void OnStudyUpdated(Study study, string dlc)
        {
            UnityEngine.Debug.LogError(string.Format("successfully updated study #{0}", study.ID));
            Container.AddOrUpdateStudy(study, true, dlc);
            SaveStudyController.Instance.OnStudyUpdated();
            SaveObject();
        }

        /// <summary>
        /// A failure whose `details` equals `NO_STATUS_EXCEPTION` runs `noStatusAction` instead of
        /// showing an error. All other failures go to the common handler.
        /// </summary>
        public void GetStudyStatus(long id, Action<StudyStatus> successCallback, Action noStatusAction)
        {
            statistics.SendInThreadPool(new ApiCall<StringDataResponse>(
                getStudyStatusURL(id), HttpMethod.GET, (response) =>
                {
                    UnityEngine.Debug.Log(string.Format("successfully got status for study #{0}, {1}", id, response.data));
                    var status = StudyStatusFromString(response.data);
                    successCallback(status);
                }, (responseObj, status) =>
                {
                    if (responseObj.details == NO_STATUS_EXCEPTION)
                    {
                        noStatusAction?.Invoke();
                    }
                    else
                    {
                        OnGotFailedStudyResponse(responseObj, status, String.Format("Failed to get status for study {0}: ", id));
                    }
                }));
        }

        /// <summary>
        /// An empty string maps to `undefined`. Otherwise `Enum.TryParse` decides, which is
        /// case-sensitive and also accepts numeric strings, so "3" yields `(StudyStatus)3`. A null
        /// or unknown name is logged and thrown.
        /// </summary>
        private StudyStatus StudyStatusFromString(string status)
        {
            if (status == "")
            {
                return StudyStatus.undefined;
            }else if (Enum.TryParse(status, out StudyStatus studyStatus))
            {
                return studyStatus;
            }
            else
            {
                UnityEngine.Debug.LogError("Failed to parse study status: " + status);
                throw new Exception("Failed to parse study status: " + status);
            }
        }

        /// <summary>
        /// Creates and submits in one request (ID -1). The reply is handled like an upload, but the
        /// media index is not touched.
        /// </summary>
        public void CreateNewStudyAndSendToEditor(Study study, string dlc, Action successCallback)
        {
            var requestObject = new SendStudyToEditorRequest(study, -1, dlc);

            statistics.SendInThreadPoolWithCustomParsing(new ApiCall<SaveStudyResponse>(
                SEND_TO_EDITOR_URL, HttpMethod.POST, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log("Study uploaded for editor");
                    SendEvent(UserEventType.EventType.UploadStudy, string.Format("Save and upload study {0} with {1} and send to editor", study.ID, dlc));

                    OnUploadStudyResponseReceived(response.data);
                    successCallback?.Invoke();
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, "Study not uploaded for editor: ");
                }), ParseStudyResponseObj);
        }

        /// <summary>
        /// Same endpoint as creation, but sends the existing ID and expects no data back. The local
        /// copy is stored with the DLC through `OnStudyUpdated`.
        /// </summary>
        public void UpdateStudyAndSendToEditor(Study study, string dlc, Action successCallback)
        {
            var requestObject = new SendStudyToEditorRequest(study, study.ID, dlc);

            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                SEND_TO_EDITOR_URL, HttpMethod.POST, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log(string.Format("successfully updated study #{0} and sent it to editor", study.ID));
                    SendEvent(UserEventType.EventType.UpdateStudy, String.Format("Update study {0} with {1} and send to editor", study.ID, dlc));

                    OnStudyUpdated(study, dlc);
                    successCallback?.Invoke();
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, string.Format("Didn't [update paid study and send it to editor] for {0}: ", study.ID));
                }));
        }

        /// <summary>
        /// Editor studies are parsed from a wrapped `data` array by default parsing, unlike the
        /// author list, which reads a bare array. They are stored in `TemporaryStudyRepository` as
        /// personal.
        /// </summary>
        public void GetEditorStudies(Action<List<StudyResponseData>> callback)
        {
            UnityEngine.Debug.Log("Getting studies for editor");
            statistics.SendInThreadPool(new ApiCall<BaseResponse<JArray>>(
                GET_EDITOR_STUDIES, HttpMethod.GET, (response) =>
                {
                    UnityEngine.Debug.Log(String.Format("successfully got studies for editor, {0}", response.data));
                    ParseDownloadedList(response.data, (studyResp) =>
                    {
                        TemporaryStudyRepository.Instance.AddOrUpdateStudy(studyResp, true);
                    }, callback);
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, "Failed to get studies for editor");
                }
            ));
        }

        /// <summary>
        /// The DLC is read from the temporary repository, so the study must already be there, for
        /// example loaded by `GetEditorStudies`.
        /// </summary>
        public void UpdateStudyAsEditor(Study study, bool finishedEditing, Action successCallback)
        {
            var sendToEditorRequest = new SendStudyToEditorRequest(study, study.ID, TemporaryStudyRepository.Instance.StudyById(study.ID).dlc);
            var requestObject = new UploadStudyAsEditorRequest(sendToEditorRequest, finishedEditing);

            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                updateStudyAsEditorURL(study.ID), HttpMethod.POST, JsonConvert.SerializeObject(requestObject), (response) =>
                {
                    UnityEngine.Debug.Log(string.Format("successfully updated study #{0} as editor", study.ID));
                    SendEvent(UserEventType.EventType.UpdateStudy, String.Format("Update study {0} as editor", study.ID));
                    // After the server accepts, the study is stored in this repository's container
                    // with an empty DLC.
                    OnStudyUpdated(study, "");
                    ConnectionStatus.Instance.ShowGreenMessage("ok");
                    successCallback?.Invoke();
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Didn't update paid study: {0}. ", study.ID));
                }));
        }

        /// <summary>
        /// Common failure handler. It runs through `MainThreadInvoker` because it touches the
        /// loading indicator and message UI.
        /// </summary>
        void OnGotFailedStudyResponse(BaseResponse responseObj, ResponseParser.BadResponseStatus status, string customErrorInfo)
        {
            MainThreadInvoker.Invoke(() =>
            {
                LoadingProgress.isOn = false;

                // Any status other than `ResponseCorrect` is shown as "server unreachable". A
                // well-formed error reply instead has its `details` mapped to a localized message,
                // which is logged and shown in red for 3 seconds.
                if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                {
                    LoadingProgress.instance.ShowServerUnreachable();
                }
                else
                {
                    UnityEngine.Debug.LogError(customErrorInfo + " " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                    LoadingProgress.instance.RedProgramMessageShow(
                            ConnectionStatus.ConvertErrorToMessage(responseObj.details), null, 3f, true);
                }
            });
        }

        /// <summary>
        /// All analytics events from this repository carry the same location tag.
        /// </summary>
        private void SendEvent(UserEventType.EventType eventType, string details)
        {
            EventProcessor.Instance.AddEvent(eventType, EVENT_LOCATION, new EventDetails(details));
        }

        /// <summary>
        /// A negative ID is handled only locally, with no request. For any other ID, the study is
        /// removed locally only after the server confirms the DELETE.
        /// </summary>
        public void RemoveStudy(long id)
        {
            if (id < 0)
            {
                TryRemoveLocalStudy(id);
                return;
            }
            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                deleteStudyURL(id), HttpMethod.DELETE, (response) =>
                {
                    UnityEngine.Debug.LogError(String.Format("successfully removed study #{0}", id));
                    SendEvent(UserEventType.EventType.DeleteStudy, string.Format("Delete study with ID {0}", id));
                    // Both deletions run, since a study may be in the free container or in a DLC
                    // repository. The after-delete step runs even if neither had it.
                    TryDeleteFreeStudy(id);
                    TryDeletePaidStudy(id);
                    AfterStudyDeletedFromMachine(id);
                }, (responseObj, status) =>
                {
                    OnGotFailedStudyResponse(responseObj, status, String.Format("Didn't remove study {0}: ", id));
                }));
        }

        /// <summary>
        /// Local studies exist only in the free container, so a miss there shows the failure
        /// message for 1.5 seconds.
        /// </summary>
        private void TryRemoveLocalStudy(long id)
        {
            if (TryDeleteFreeStudy(id))
            {
                AfterStudyDeletedFromMachine(id);
                return;
            }
            LoadingProgress.instance.RedProgramMessageShow(FAILED_TO_REMOVE_STUDY, null, 1.5f, true);
        }

        private void AfterStudyDeletedFromMachine(long id)
        {
            var currentStudyInfo = CanvasCL.Instance.CurrentStudy;
            // If the deleted study is the one open on the canvas, the canvas is reset so the study
            // does not stay in view. Then subscribers are notified and success is shown.
            if (currentStudyInfo.Item1 && currentStudyInfo.Item2.HasStudy() && currentStudyInfo.Item2.GetID() == id)
            {
                CanvasCL.Instance.ResetCurrentStudy(false);
            }
            OnStudyDeleted();
            LoadingProgress.instance.GreenProgramMessageShow(STUDY_REMOVED_SUCCESSFULLY);
        }

        /// <summary>
        /// The repository is saved and the media index trimmed only when the container actually
        /// held the study.
        /// </summary>
        private bool TryDeleteFreeStudy(long id)
        {
            if (Container.TryDeleteStudy(id))
            {
                SaveObject();
                repositoryMedia.OnStudyRemoved(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// `TryFindStudy` returns whether the study was found and in which DLC. That DLC's
        /// repository deletes it and is saved right away.
        /// </summary>
        private bool TryDeletePaidStudy(long id)
        {
            var result = ClDlcRepositoryContainer.Instance.TryFindStudy(id);
            var found = result.Item1;
            var dlc = result.Item2;

            if (found)
            {
                var repository = ClDlcRepositoryContainer.Instance.GetDlcRepository(dlc);
                repository.TryDeleteStudy(id);
                repository.SaveObject();
                return true;
            }
            return false;
        }

        /// <summary>
        /// PUT of the publish/reject request. `successCallback` is invoked directly, so callers
        /// must pass one.
        /// </summary>
        public void PublishOrRejectStudy(NCLPublishRequest request, Action successCallback)
        {
            statistics.SendInThreadPool(new ApiCall<BaseResponse>(
                    PUBLISH_STUDY_URL, HttpMethod.PUT, JsonConvert.SerializeObject(request), (response) =>
                    {
                        UnityEngine.Debug.LogError(string.Format("successfully published/rejected({0}) study #{1}", request.personal, request.id));
                        SendEvent(UserEventType.EventType.PublishOrRejectStudy, String.Format("Publish or reject study {0}", request.id));
                        successCallback();
                        ConnectionStatus.Instance.ShowGreenMessage("ok");
                    }, (responseObj, status) =>
                    {
                        OnGotFailedStudyResponse(responseObj, status, String.Format("Didn't publish/reject({0}) paid study #{1}: ", request.personal, request.id));
                    }));
        }

        /// <summary>
        /// Custom parser for create responses. It needs a JSON object at the top level so
        /// `SaveStudyResponse` can read its fields.
        /// </summary>
        private static SaveStudyResponse ParseStudyResponseObj(string json)
        {
            return new SaveStudyResponse((JObject)JsonConvert.DeserializeObject(json));
        }

        /// <summary>
        /// Answers from the media index and returns the IDs of the studies that use the file. Paid
        /// uploads and paid updates do not feed that index.
        /// </summary>
        public bool IsVisualFileUsedInStudies(string fileID, out HashSet<long> studies)
        {
            return repositoryMedia.IsImageOrVideoUsed(fileID, out studies);
        }

        public bool IsAudioFileUsedInStudies(string fileID, out HashSet<long> studies)
        {
            return repositoryMedia.IsAudioUsed(fileID, out studies);
        }
        #endregion
    }
}
