/*
 * A study that can also carry media pairs, read from the lesson JSON's optional "media" object and
 * serialized along with the study's other fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.CL
{
    public class MediaStudy : Study
    {
        [JsonProperty]
        protected MediaPairs media;

        public MediaStudy(JObject jLessonObject) : base(jLessonObject)
        {
            if (jLessonObject.Value<JObject>("media") != null)
            {
                media = new MediaPairs(jLessonObject.Value<JObject>("media"));
            }
        }

        [JsonIgnore]
        public MediaPairs Media => media;
    }
}
