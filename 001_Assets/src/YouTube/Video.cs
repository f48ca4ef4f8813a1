using System;

namespace YouTube
{
    /// <summary>
    /// One video of a playlist: title, description, the page that plays it and its thumbnail.
    /// </summary>
    [Serializable]
    public class Video
    {
        public string Title;
        public string Description;
        public string URL;
        public string IconURL;
    }
}
