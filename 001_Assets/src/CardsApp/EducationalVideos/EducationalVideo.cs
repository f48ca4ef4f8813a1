/*
 * A video entry for the educational videos list, holding the display text, the link, an icon link,
 * a preview sprite, a connection state and the click handler. Equality, hashing and both operators
 * use only URL, so two entries with the same link count as the same video whatever their other
 * fields hold.
 */
using System;
using UnityEngine;

namespace CardsApp.EducationalVideos
{
    public class EducationalVideo : IEquatable<EducationalVideo>
    {
        public string Title;
        public string Description;
        public string URL;
        public string IconURL;
        public VideoStates State;
        public Sprite PreviewSprite;
        public Action<EducationalVideo> OnClick;

        public EducationalVideo(string title, string description, string url, string iconURL, VideoStates state, Sprite previewSprite, Action<EducationalVideo> onClick)
        {
            Title = title;
            Description = description;
            URL = url;
            IconURL = iconURL;
            State = state;
            PreviewSprite = previewSprite;
            OnClick = onClick;
        }

        public override bool Equals(object obj)
        {
            return obj is EducationalVideo video && Equals(video);
        }

        /// <summary>
        /// Null never equals a video; otherwise only the URL strings are compared.
        /// </summary>
        public bool Equals(EducationalVideo other)
        {
            return !ReferenceEquals(other, null) && URL == other.URL;
        }

        public override int GetHashCode()
        {
            return URL.GetHashCode();
        }

        /// <summary>
        /// Two null references compare equal, and a null left side against a non-null right side
        /// gives false without calling Equals.
        /// </summary>
        public static bool operator ==(EducationalVideo source, EducationalVideo second)
        {
            return ReferenceEquals(source, null) ? ReferenceEquals(second, null) : source.Equals(second);
        }

        public static bool operator !=(EducationalVideo source, EducationalVideo second)
        {
            return !(source == second);
        }
    }
}
