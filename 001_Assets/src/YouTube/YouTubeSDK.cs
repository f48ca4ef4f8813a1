using System;
using System.Linq;
using Newtonsoft.Json;
using YouTube.Responses.PlayList;

namespace YouTube
{
    /// <summary>
    /// The calls of the YouTube Data API the app makes: the items of a playlist. The request is
    /// sent by the caller; this class builds its address and reads the answer.
    /// </summary>
    public class YouTubeSDK
    {
        /// <summary>
        /// Address of the Data API; a setting of the host may point it at another server.
        /// </summary>
        public static string ApiUrl = "https://www.googleapis.com/youtube/v3/";

        private const string PLAYLIST_ITEMS = "playlistItems";
        private const string WATCH_URL = "https://www.youtube.com/watch?v=";

        private readonly string apiKey;

        public YouTubeSDK(string apiKey)
        {
            this.apiKey = apiKey;
        }

        public string CreateVideoPlaylistRequest(string playlistId, int maxResults)
        {
            return $"{ApiUrl}{PLAYLIST_ITEMS}?part=snippet,contentDetails&playlistId={Uri.EscapeDataString(playlistId ?? "")}&maxResults={maxResults}&key={Uri.EscapeDataString(apiKey ?? "")}";
        }

        /// <summary>
        /// The playlist's videos in playlist order, with the thumbnail of the size asked for.
        /// </summary>
        public Video[] GetVideoPlaylistResponse(string json, ThumbnailsTypes thumbnailsType)
        {
            var response = JsonConvert.DeserializeObject<PlaylistItemsResponse>(json);
            return (response.items ?? new PlayListItem[0])
                .OrderBy(item => item.snippet.position)
                .Select(item => new Video
                {
                    Title = item.snippet.title,
                    Description = item.snippet.description,
                    URL = WATCH_URL + (item.contentDetails.videoId ?? item.id),
                    IconURL = GetIcon(item.snippet.thumbnails, thumbnailsType).url
                })
                .ToArray();
        }

        private static Icon GetIcon(Thumbnails thumbnails, ThumbnailsTypes type)
        {
            switch (type)
            {
                case ThumbnailsTypes.Medium: return thumbnails.medium;
                case ThumbnailsTypes.High: return thumbnails.high;
                case ThumbnailsTypes.Standard: return thumbnails.standard;
                case ThumbnailsTypes.Maxres: return thumbnails.maxres;
                default: return thumbnails.@default;
            }
        }
    }
}
