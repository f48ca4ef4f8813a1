/*
 * An asset created from the editor menu that lists fixed educational videos, each with a title, a
 * multi-line description, a link and a preview sprite, all set in the inspector.
 */
using UnityEngine;

namespace CardsApp.EducationalVideos
{
    [CreateAssetMenu(fileName = "VideoConfig", menuName = "EducationVideo/Configs/VideoConfig")]
    public class HardCodeVideosConfiguration : ScriptableObject
    {
        /// <summary>
        /// Code can only read this; it is filled through serialization.
        /// </summary>
        [field: SerializeField] public VideoContainer[] VideoData { get; private set; }

        [System.Serializable]
        public struct VideoContainer
        {
            public string Title;
            [TextArea]
            public string Description;
            public string URL;
            public Sprite Preview;
        }
    }
}
