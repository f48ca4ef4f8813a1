/*
 * Opens the educational videos from the source chosen in the inspector, either the YouTube-backed
 * list or the fixed list from a config asset.
 */
using System;
using UnityEngine;

namespace CardsApp.EducationalVideos
{
    public class EducationalVideosManager : MonoBehaviour
    {
        [SerializeField] private VideoHostingType videoHosting;
        [SerializeField] private YouTubeEducationalVideos youTubeEducationalVideos;
        [SerializeField] private HardCodeEducationalVideos hardCodeEducationalVideos;

        public void ShowAndSyncWithYouTube()
        {
            switch (videoHosting)
            {
                case VideoHostingType.YouTube:
                    youTubeEducationalVideos.ShowAndSyncWithYouTube();
                    break;
                case VideoHostingType.HardCode:
                    hardCodeEducationalVideos.Show();
                    break;
                default:
                    // Any hosting value other than the two handled ones throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
