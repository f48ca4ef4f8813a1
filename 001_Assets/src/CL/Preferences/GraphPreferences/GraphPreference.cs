/*
 * Holds one fullscreen flag for a graph; Newtonsoft.Json serializes it, and the copy constructor
 * takes the flag from another instance.
 */
using Newtonsoft.Json;

namespace CL.Preferences.GraphPreferences
{
    public class GraphPreference
    {
        [JsonProperty]
        public bool IsFullscreen { get; set; }
        
        public GraphPreference() { }

        public GraphPreference(bool isFullscreen)
        {
            IsFullscreen = isFullscreen;
        }

        public GraphPreference(GraphPreference preference)
        {
            IsFullscreen = preference.IsFullscreen;
        }
    }
    
 
}
