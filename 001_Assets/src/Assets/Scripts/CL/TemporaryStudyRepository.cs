/*
 * Keeps downloaded studies in a StudyContainer and fetches a study, with its pictures and sounds,
 * when no usable copy is held. GetStudyWithMedia first tries the stored draft or content and its
 * media check. Otherwise DownloadStudyWithMedia checks the connection, requests the study JSON,
 * works out which media files are missing and downloads them through the picture and sound
 * loaders. Only then does it hand the study to the caller and store it in the container. The
 * failure callbacks along the download path end in the caller's badResponse, and a long realtime
 * coroutine clears the loading state if a media download never finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    /*Репозиторий для курса, который в данный момент пользователь проходит, скачанный по сети.*/
    public class TemporaryStudyRepository : MonoBehaviour
    {
        private const string FAILED_DOWNLOAD_STUDY_CONTENT = "interface_label_1193";
        
        /// <summary>
        /// The request path is built from the id and the lower-cased language name; for example, id
        /// 42 gives /game/studies/content/42/ followed by that name.
        /// </summary>
        private string urlForStudyByIdWithContent(long id, Language language) => $"/game/studies/content/{id}/{language.ToString().ToLower()}";

        /// <summary>
        /// Created in Start, so the public accessors need Start to have run before they are called.
        /// </summary>
        private StudyContainer Container { get; set; }
        
        
        public static TemporaryStudyRepository Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // When an instance already exists, a new one replaces it only if
                // PreloaderContent.outOfAccount is set; otherwise the newcomer destroys its own
                // object and the first instance stays.
                if (PreloaderContent.outOfAccount)
                    Instance = this;
                else
                    Destroy(gameObject);
            }
        }
        
        
        private void Start()
        {
            Container = new StudyContainer();
            // Temporary images, and temporary audio for the current language, are deleted when the
            // delayed quit is pressed.
            Statistics.OnDelayedQuitPressed += ClearTempData;
        }

        public bool ContainsStudy(long id)
        {
            return Container.ContainsStudy(id);
        }
        
        
        public StudyResponseData StudyById(long id)
        {
            return Container.StudyById(id);
        }
        
        public void AddOrUpdateStudy(StudyResponseData study, bool isDraft)
        {
            Container.AddOrUpdateStudy(study, isDraft);
        }
        
        public void AddOrUpdateStudy(Study study, bool isDraft, string dlc)
        {
            Container.AddOrUpdateStudy(study, isDraft, dlc);
        }
        
        private void ClearTempData()
        {
            PictureRepository.Instance.DeleteAllTempImages();
            SoundResourceLoader.Instance.DeleteAllTempAudio(LanguageControl.languagecontrol.Language.ToString());
        }

        public async void GetStudyWithMedia(long id, bool getDraft, Action badResponse, Action<Study> successResponse)
        {
            if (Container.ContainsStudy(id))
            {
                StudyResponseData container = Container.StudyById(id);

                // The stored draft or content is used only if it exists and its media check
                // succeeds; any other case, including a study not in the container, falls through
                // to a download.
                if (getDraft)
                {
                    if (container.TryGetDraft(out Study draft) && await draft.CheckStudyMedia(draft.ID, container.dlc))
                    {
                        successResponse?.Invoke(draft);
                        Debug.Log($"Using local draft version of study {id}");
                        return;
                    }
                }
                else
                {
                    if (container.TryGetContent(out Study draft) && await draft.CheckStudyMedia(draft.ID, container.dlc))
                    {
                        successResponse?.Invoke(draft);
                        Debug.Log($"Using local content version of study {id}");
                        return;
                    }
                }
            }
            
            DownloadStudyWithMedia(id, getDraft, badResponse, successResponse);
        }

        public void DownloadStudyWithMedia(long id, bool getDraft, Action badResponse, Action<Study> successResponse)
        {
            LoadingProgress.isOn = true;
            
            // The steps are chained: parsed response, then media download, then handing over the
            // requested draft or content; each failure callback ends in badResponse.
            GetStudyWithMedia(id,
                onParsedCallback: response =>
                {
                    OnMediaStudyResponseParsed(response, getDraft,
                        onDownloadedResponse: studyResponseData =>
                        {
                            OnStudyWithMediaDownloaded(studyResponseData, getDraft, badResponse, successResponse);
                        },
                        onFailedCallback: () => badResponse?.Invoke());
                },
                noInternetCallback: () =>
                {
                    badResponse?.Invoke();
                },
                onFailedCallback: () =>
                {
                    badResponse?.Invoke();
                });
        }

        private void OnMediaStudyResponseParsed(MediaStudyResponse response, bool getDraft, Action<StudyResponseData> onDownloadedResponse, Action onFailedCallback)
        {
            // && binds tighter than ||, so this reads as draft requested and present, or content
            // requested and present.
            if (getDraft && response.data.draft != null || !getDraft && response.data.content != null)
            {
                DownloadStudyContent(response.data, onDownloadedResponse, onFailedCallback, isDraft: getDraft);
            }
            else
            {
                LoadingProgress.isOn = false;
                // When the requested part is missing, the download stops here with a generic error
                // message.
                ConnectionStatus.Instance.ShowRedMessage(null, ConnectionStatus.ExсeptionType.Default);
                onFailedCallback?.Invoke();
            }
        }

        private void OnStudyWithMediaDownloaded(StudyResponseData response, bool isDraft, Action badResponse, Action<Study> successResponse)
        {
            Debug.LogError("OnStudyWithMediaDownloaded");
            // The same draft-or-content choice made for the download picks which study is handed
            // over; if that part is absent, the caller gets badResponse.
            if (isDraft)
            {
                if (response.TryGetDraft(out Study draft))
                    successResponse?.Invoke(draft);
                else
                    badResponse?.Invoke();
            }
            else
            {
                if (response.TryGetContent(out Study content))
                    successResponse?.Invoke(content);
                else
                    badResponse?.Invoke();
            }
        }

        private void GetStudyWithMedia(long studyID, Action<MediaStudyResponse> onParsedCallback,
            Action noInternetCallback, Action onFailedCallback)
        {
            // The connection is checked first; without it the caller is told through
            // noInternetCallback, a message is shown and no request is sent.
            InternetChecker.CheckInternetWithCallback(internetConnect =>
            {
                if(!internetConnect)
                {
                    noInternetCallback?.Invoke();
                    Debug.LogError("Study was not loaded. No internet connection. Study id: " + studyID);
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"), null, 3f);
                    return;
                }

                LoadingProgress.isOn = true;
                
                // The response text is turned into a MediaStudyResponse by
                // ParseMediaStudyResponseObj before onParsedCallback receives it.
                Statistics.statistics.SendInThreadPoolWithCustomParsing(new Statistics.ApiCall<MediaStudyResponse>(urlForStudyByIdWithContent(studyID, LanguageControl.languagecontrol.Language), Statistics.HttpMethod.GET,
                        response =>
                        {
                            onParsedCallback?.Invoke(response);
                        },
                        (responseObj, status) =>
                        {
                            LoadingProgress.isOn = false;
                            
                            // Any status other than ResponseCorrect is treated as the server being unreachable;
                            // ResponseCorrect means the server answered with error details.
                            if (status != ResponseParser.BadResponseStatus.ResponseCorrect)
                            {
                                LoadingProgress.instance.ShowServerUnreachable();
                            }
                            else
                            {
                                Debug.LogError("Didn't get study: " + studyID + " details: " + LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details), null, 3f);
                            }
                            
                            // Both failure branches end by notifying the caller.
                            onFailedCallback?.Invoke();
                        }
                    ),
                    ParseMediaStudyResponseObj);
            });
        }

        private static MediaStudyResponse ParseMediaStudyResponseObj(string json)
        {
            // Deserializing without a target type yields a JObject only for a top-level JSON
            // object, so the body must be an object for this cast to succeed.
            return new MediaStudyResponse((JObject) Newtonsoft.Json.JsonConvert.DeserializeObject(json));
        }

        private void DownloadStudyContent(MediaStudyResponseData mediaResponse, Action<StudyResponseData> onDownloadedResponse, Action onFailedCallback, bool isDraft)
        {
            // The isDraft flag, passed on as personal, selects whether the draft's or the
            // content's media list is checked.
            var (picturesToDownload, soundToDownload) = GetListsOfUnloadedMedia(mediaResponse, isDraft);
            // contentCount is the number of files still to fetch; for 2 pictures and 3 sounds it
            // starts at 5.
            int? contentCount = picturesToDownload?.Count + soundToDownload.Count;
            
            if (contentCount == 0)
            {
                // With nothing to fetch, the caller gets the study before it is stored in the
                // container.
                onDownloadedResponse?.Invoke(
                    mediaResponse.GetStudyResponseData());
                
                Container.AddOrUpdateStudy(mediaResponse.GetStudyResponseData(), isDraft);
                
                LoadingProgress.isOn = false;
                return;
            }
            
            LoadingProgress.isOn = true;
            // Started by name so that StopCoroutine with the same name can cancel it once loading
            // ends or fails; otherwise it clears the loading state after 1200 real seconds.
            StartCoroutine(nameof(UnBlockAfterFailedDownloadStudy));

            // One counter is shared by the picture and sound loaders; with 5 files, the fifth
            // success brings it to 0 and sets allContentLoading.
            PictureRepository.SuccessLoadingLessonElement onElementLoaded = (out bool allContentLoading) =>
            {
                contentCount--;
                Debug.Log("Successfully loaded study element. ContentCount: " + contentCount);
                allContentLoading = contentCount == 0;
            };

            // Cancels the timeout, hands the study to the caller, then stores it and clears the
            // loading state.
            Action onAllContentLoaded = () =>
            {
                StopCoroutine(nameof(UnBlockAfterFailedDownloadStudy));
                onDownloadedResponse?.Invoke(mediaResponse.GetStudyResponseData());
                Container.AddOrUpdateStudy(mediaResponse.GetStudyResponseData(), isDraft);
                LoadingProgress.isOn = false;
                Debug.Log($"Successfully loaded all study content");
            };
            
            // A failed element stops the timeout, shows the failure message and notifies the
            // caller.
            Action onElementFailed = () =>
            {
                FailedLoadingStudy();
                onFailedCallback?.Invoke();
            };
            
            // Pictures and audio are requested one after the other with the same three callbacks.
            PictureRepository.Instance.DownloadTempImages(picturesToDownload, onElementLoaded, onAllContentLoaded, onElementFailed);

            SoundResourceLoader.Instance.DownloadTempAudio(soundToDownload, onElementLoaded, onAllContentLoaded, onElementFailed);
        }
        

        public (List<Pair>, List<OriginalPair>) GetListsOfUnloadedMedia(MediaStudyResponseData response, bool personal)
        {
            // A null response, or a missing study or media block, gives two empty lists instead of
            // null.
            if (response == null)
                return (new List<Pair>(), new List<OriginalPair>());

            MediaStudy study = personal ? response.draft : response.content;

            if (study == null || study.Media == null)
            {
                Debug.LogError("GetListsUnloadedMedia. Study or study.Media is empty!");
                return (new List<Pair>(), new List<OriginalPair>());
            }

            // Pictures are de-duplicated and kept only if they have a non-empty key and value,
            // have no temporary copy on disk, and have either no PictureList entry for the key or
            // an entry equal to -1; when images is null, the result is null rather than empty.
            var pictureDownload = study.Media.images?
                .Distinct()
                .Where(pair =>
                    !string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value) &&
                    !PictureRepository.Instance.TempImageExistHdd(pair.Key) &&
                    (!PictureRepository.Instance.PictureList.Dictionary.ContainsKey(pair.Key) ||
                     PictureRepository.Instance.PictureList.Dictionary[pair.Key] == -1))
                .ToList();

            // Speeches and sounds are merged, with each sound given an empty Original. An entry is
            // kept when its key is set, it has a value or an original, and no copy of it exists in
            // resources, temporary audio or custom resources.
            var soundDownload = (study.Media.speeches ?? new OriginalPair[0])
                .Concat(
                    (study.Media.sounds ?? new Pair[0]).Select(sound => new OriginalPair(sound.Key, sound.Value, "")))
                .Where(pair =>
                    !string.IsNullOrEmpty(pair.Key) && (!string.IsNullOrEmpty(pair.Value) ||
                                                        !string.IsNullOrEmpty(pair.Original)) &&
                    !SoundResourceLoader.Instance.HasSpeechInResourcesOrHdd(pair.Key,
                        LanguageControl.languagecontrol.Language) &&
                    !SoundResourceLoader.Instance.HasTempAudioOnHdd(pair.Key,
                        LanguageControl.languagecontrol.Language) &&
                    !SoundResourceLoader.Instance.HasCustomResourceOnHdd(pair.Key))
                .ToList();

            return (pictureDownload, soundDownload);
        }
        
        /// <summary>
        /// Stops the timeout coroutine so that its delayed message doesn't follow this one.
        /// </summary>
        protected void FailedLoadingStudy()
        {
            StopCoroutine(nameof(UnBlockAfterFailedDownloadStudy));
            LoadingProgress.instance.RedProgramMessageShow(FAILED_DOWNLOAD_STUDY_CONTENT, null, 3f);
            
            LoadingProgress.isOn = false;
        }

        protected IEnumerator UnBlockAfterFailedDownloadStudy()
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the 1200 seconds pass even while
            // the game is paused or slowed.
            yield return new WaitForSecondsRealtime(1200f);
            LoadingProgress.isOn = false;
            LoadingProgress.instance.RedProgramMessageShow(FAILED_DOWNLOAD_STUDY_CONTENT, null, 3f);
            // After the timeout, the loading state is cleared, the failure message is shown and
            // the decks and theme window is reactivated.
            ContentController.Instance.SetActiveDecksAndThemeWindow(true);
        }
    }
}
