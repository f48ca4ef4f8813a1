/*
 * Shows educational videos from a config asset rather than an online source. Each configured entry
 * becomes an EducationalVideo, and the window opens with the resulting list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CardsApp.EducationalVideos
{
    public class HardCodeEducationalVideos : MonoBehaviour
    {
        [SerializeField] private HardCodeVideosConfiguration config;
        [SerializeField] private EducationalVideosWindow window;

        public void Show()
        {
            window.InitAndShow(ConvertToEducationVideo(config.VideoData));
        }

        private List<EducationalVideo> ConvertToEducationVideo(IEnumerable<HardCodeVideosConfiguration.VideoContainer> videos)
        {
            List<EducationalVideo> listVideos = new List<EducationalVideo>();
            foreach (HardCodeVideosConfiguration.VideoContainer video in videos)
            {
                // The icon URL is empty and the state is fixed to HasInternetConnection, so every
                // card shows the play badge. The preview comes straight from the config sprite.
                EducationalVideo educationVideo = new EducationalVideo(
                    video.Title,
                    video.Description, 
                    video.URL, 
                    "",
                    VideoStates.HasInternetConnection,
                    video.Preview,
                    HandleClickVideo);
                    listVideos.Add(educationVideo);
            }
            return listVideos;
        }

        /// <summary>
        /// Clicking a card opens the video's URL through Application.OpenURL.
        /// </summary>
        private void HandleClickVideo(EducationalVideo data)
        {
            Application.OpenURL(data.URL);
        }
    }
}
