using UnityEngine;

namespace YouTube.Configs
{
    /// <summary>
    /// The channel of the educational videos: its link, the key of the YouTube Data API and the
    /// playlist shown.
    /// </summary>
    [CreateAssetMenu(menuName = "YouTube/Configs/SettingsConfig", fileName = "SettingsConfig")]
    public class SettingsConfig : ScriptableObject
    {
        [SerializeField] private string channelLink;
        [SerializeField] private string keyAPI;
        [SerializeField] private string playListID;

        public string ChannelLink => channelLink;
        public string KeyAPI => keyAPI;
        public string PlayListID => playListID;
    }
}
