/*
 * Fills an educational-videos window from a YouTube playlist and keeps a copy of the list, through
 * the OnlyHddSavable mechanism, for use when offline. ShowAndSyncWithYouTube opens an empty window
 * and checks the connection. Online, it creates the YouTube SDK on the first call and requests the
 * playlist. Offline, it shows the saved list, or only the channel if nothing is saved. When a
 * playlist response arrives, the list is rebuilt and preview images are compared with the files on
 * disk: previews already on disk are loaded from there, and missing ones are downloaded one after
 * another. videoData is the shared persisted state: SavableObject writes it to JSON and
 * ParseSavableObject restores it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using YouTube;
using YouTube.Configs;
using Newtonsoft.Json;
using UnityEngine;


namespace CardsApp.EducationalVideos
{
    class YouTubeEducationalVideos : OnlyHddSavable
    {
        [SerializeField] SettingsConfig settings;
        [SerializeField] EducationalVideosWindow window;

        /// <summary>
        /// Serves two purposes: it is stored as Name in the saved data, and it is the text searched
        /// for among the parsed saved strings to find this object's JSON.
        /// </summary>
        const string OBJECT_NAME = "EducationalVideosData";
        List<EducationalVideo> educationalVideos = new List<EducationalVideo>();
        YouTubeSDK youTube;
        bool hasInternet;
        VideoData videoData;

        public class VideoData
        {
            public List<Video> Videos;
            public string Name;

            public static VideoData GetDefault()
            {
                return new VideoData()
                {
                    Name = OBJECT_NAME,
                    Videos = new List<Video>()
                };
            }
        }

        public override string SavableObject => JsonConvert.SerializeObject(videoData);

        public override void ParseSavableObject()
        {
            try
            {
                // The serialized VideoData contains Name = OBJECT_NAME, so the first saved string
                // containing that text is taken as this object's entry.
                int index = SettingsController.Instance.OnlyHddObjectsAfterParse.FindIndex(str => str.Contains(OBJECT_NAME));
                // Falls back to a default with an empty Videos list when no entry is found or
                // deserialization throws, so later code can read Videos.Count.
                videoData = index > -1 ? JsonConvert.DeserializeObject<VideoData>(SettingsController.Instance.OnlyHddObjectsAfterParse[index]) : VideoData.GetDefault();
            }
            catch (Exception) { videoData = VideoData.GetDefault(); }
        }

        public void ShowAndSyncWithYouTube()
        {
            LoadingProgress.isOn = true;
            // Opens the window with an empty list right away, so it is visible while the
            // connection check runs.
            window.InitAndShow(new List<EducationalVideo> { });

            InternetChecker.CheckInternetWithCallback((bool connected) =>
            {
                LoadingProgress.isOn = false;
                hasInternet = connected;

                if (hasInternet)
                {
                    SyncYouTube();
                }
                else
                {
                    // Offline, saved videos are shown with previews from disk; with nothing saved,
                    // only the channel view is shown.
                    if (videoData.Videos.Count > 0)
                    {
                        SetSavedData();
                        return;
                    }
                    window.ShowOnlyChannel();
                }
            }, null);
        }

        //Get Videos
        void SyncYouTube()
        {
            // A non-null SDK means a sync already ran in this session, and HandleVideoResponse has
            // already stored the fresh list in videoData, so the window reuses that list instead
            // of querying again.
            if (youTube != null)
            {
                SetSavedData();
                return;
            }

            // Switched off again only at the end of LoadVideoPreviewsFromURL, once the download
            // queue is empty.
            LoadingProgress.isOn = true;
            youTube = new YouTubeSDK(settings.KeyAPI);
           
            GetVideos();
        }

        void GetVideos()
        {
            var apiCall = new Statistics.ApiCall<BaseResponse<Video[]>>(youTube.CreateVideoPlaylistRequest(settings.PlayListID, 15), Statistics.HttpMethod.GET, (BaseResponse<Video[]> response) =>
            {
                HandleVideoResponse(response.data);
            });

            // The raw response is converted by the SDK into Video objects with medium thumbnails,
            // then wrapped as a successful BaseResponse for the callback above.
            Statistics.statistics.SendInThreadPoolWithCustomParsing(apiCall, (string response) => BaseResponse<Video[]>.WrapOk(youTube.GetVideoPlaylistResponse(response, ThumbnailsTypes.Medium)));
        }

        void HandleVideoResponse(Video[] videos)
        {
            VideoStates state = hasInternet ? VideoStates.HasInternetConnection : VideoStates.NoInternetConnection;
            educationalVideos.Clear();
            foreach (var video in videos)
            {
                EducationalVideo newVideo = new EducationalVideo(video.Title, video.Description, video.URL, video.IconURL, state, null, HandleClickVideo);
                educationalVideos.Add(newVideo);
            }
            window.SetVideosData(educationalVideos);

            UpdatePreviews(CastVideoToEducational(videoData.Videos));
            videoData.Videos = videos.ToList();
        }


        //Set Data
        void SetSavedData()
        {
            educationalVideos = CastVideoToEducational(videoData.Videos);
            window.SetVideosData(educationalVideos);
            LoadVideoPreviewsFromHardDisk(educationalVideos);
        }


        //Load Video Preview
        void UpdatePreviews(IEnumerable<EducationalVideo> oldData)
        {
            List<EducationalVideo> videosRequiringAnUpdate = GetPreviewsRequiringAnUpdate();

            // Except and Intersect match videos using EducationalVideo's equality under the
            // default LINQ comparer.
            IEnumerable<EducationalVideo> videosNotRequiringAnUpdate = educationalVideos.Except(videosRequiringAnUpdate);
            EducationalVideo[] newVideos = oldData.Intersect(videosRequiringAnUpdate).ToArray();

            // Videos that were in the previous saved list and lack a preview on disk first have
            // their preview removed through TryDeletePreview.
            if (newVideos.Length != 0)
            {
                DeleteOldPreviews(newVideos);
            }
            LoadVideoPreviewsFromHardDisk(videosNotRequiringAnUpdate);
            LoadVideoPreviewsFromURL(new Queue<EducationalVideo>(videosRequiringAnUpdate));
        }
        /// <summary>
        /// Downloads previews one at a time: each success or error callback calls this method again
        /// with the same queue, until the queue is empty. For example, three missing previews
        /// produce three requests in sequence, and the loading indicator goes off after the third
        /// one finishes.
        /// </summary>
        void LoadVideoPreviewsFromURL(Queue<EducationalVideo> videos)
        {
            EducationalVideo video;
            if (!videos.TryDequeue(out video))
            {
                LoadingProgress.isOn = false;
                return;
            }

            string name = PictureRepository.GetNameFromURL(video.IconURL);
            string fullPath = Path.Combine(new[] { PictureRepository.Instance.ExternalPreviewsPath, name });
            // The stream is opened with FileShare.None and handed to the ApiCall, which receives
            // the downloaded file.
            var targetFile = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

            var apiCall = new Statistics.ApiCall<BaseResponse>(video.IconURL, Statistics.HttpMethod.GetResource, fullPath, targetFile, (resp) =>
            {
                EducationalVideoGUI gui = window.GetGUI(video);
                // The repository is given this relative path to load the file it just downloaded.
                string localPath = "\\image\\previews\\" + name;
                
                PictureRepository.Instance.TryGetAndPut(name, localPath, (cacheSprite) => gui.SetSpriteAfterLoad(cacheSprite.sprite), gui.Maskable);
                LoadVideoPreviewsFromURL(videos);
            }, (error, status) =>
            {
                // A failed download is only logged; the chain continues so that the remaining
                // previews still load.
                Debug.LogError($"{nameof(EducationalVideosManager)} failed download preview {video.IconURL} for {video.Title}{Environment.NewLine}{status}");
                LoadVideoPreviewsFromURL(videos);
            });

            Statistics.statistics.SendInThreadPool(apiCall);
        }
        void LoadVideoPreviewsFromHardDisk(IEnumerable<EducationalVideo> videos)
        {
            foreach (var video in videos)
            {
                string name = PictureRepository.GetNameFromURL(video.IconURL);
                EducationalVideoGUI gui = window.GetGUI(video);

                string fullPath = Path.Combine(new[] { PictureRepository.Instance.ExternalPreviewsPath, name });
                string localPath = "\\image\\previews\\" + name;
                PictureRepository.Instance.TryGetAndPut(name, localPath, (cacheSprite) => gui.SetSpriteAfterLoad(cacheSprite.sprite), gui.Maskable);
            }
        }
        void DeleteOldPreviews(IEnumerable<EducationalVideo> videos)
        {
            foreach (var video in videos)
            {
                string name = PictureRepository.GetNameFromURL(video.IconURL);
                PictureRepository.Instance.TryDeletePreview(name);
            }
        }
        /// <summary>
        /// A preview needs an update when no file exists under the name derived from the video's
        /// icon URL.
        /// </summary>
        List<EducationalVideo> GetPreviewsRequiringAnUpdate()
        {
            List<EducationalVideo> videosRequiringAnUpdate = new List<EducationalVideo>();
            PictureRepository pictureRepositry = PictureRepository.Instance;

            foreach (var video in educationalVideos)
            {
                string name = PictureRepository.GetNameFromURL(video.IconURL);
                if (!pictureRepositry.ExistsPreview(name))
                {
                    videosRequiringAnUpdate.Add(video);
                }
            }

            return videosRequiringAnUpdate;
        }

        /// <summary>
        /// Builds the same EducationalVideo objects as HandleVideoResponse, with the state taken
        /// from the last connection check.
        /// </summary>
        List<EducationalVideo> CastVideoToEducational(IEnumerable<Video> videos)
        {
            List<EducationalVideo> newVideos = new List<EducationalVideo>();
            VideoStates state = hasInternet ? VideoStates.HasInternetConnection : VideoStates.NoInternetConnection;
            foreach (var video in videos)
            {
                EducationalVideo newVideo = new EducationalVideo(video.Title, video.Description, video.URL, video.IconURL, state, null, HandleClickVideo);
                newVideos.Add(newVideo);
            }

            return newVideos;
        }


        /// <summary>
        /// Application.OpenURL hands the video URL to the platform, which opens it in a browser or
        /// app.
        /// </summary>
        void HandleClickVideo(EducationalVideo data) => Application.OpenURL(data.URL);
    }
}
