/*
 * Payload for a report upload: a study result, the sets of picture, audio and measurement IDs it
 * refers to, and the student and research IDs. Json.NET writes the private fields of CloudReport
 * because they carry JsonProperty. CloudReportContent can also be rebuilt from a parsed JObject,
 * and a missing array then becomes an empty set.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;

namespace Assets.Scripts.CL
{
    public class CloudReport
    {
        /// <summary>
        /// With no name given in the attribute, each field is serialized under its own name:
        /// result, content, student, research.
        /// </summary>
        [JsonProperty]
        private Study result;
        [JsonProperty]
        private CloudReportContent content;
        [JsonProperty]
        private long student;
        [JsonProperty]
        private long research;

        public CloudReport(Study study, HashSet<string> pictureIDs, HashSet<string> audioIDs, HashSet<string> measurementIDs, long student, long research)
        {
            this.result = study;
            // The three sets are stored as passed, not copied, so later changes by the caller show
            // up in the report.
            this.content = new CloudReportContent(pictureIDs, audioIDs, measurementIDs);
            this.student = student;
            this.research = research;
        }
    }

    [Serializable]
    public class CloudReportContent
    {
        public HashSet<string> pictureIDs;
        public HashSet<string> audioIDs;
        public HashSet<string> measurementIDs;

        public CloudReportContent(HashSet<string> pictureIDs, HashSet<string> audioIDs, HashSet<string> measurementIDs)
        {
            this.pictureIDs = pictureIDs;
            this.audioIDs = audioIDs;
            this.measurementIDs = measurementIDs;
        }

        public CloudReportContent(JObject jObject)
        {
            // A missing key gives null, which the ?? turns into an empty set; otherwise the array
            // is read into a set, and repeated IDs collapse into one.
            pictureIDs = new HashSet<string>(jObject.Value<JArray>("pictureIDs")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            audioIDs = new HashSet<string>(jObject.Value<JArray>("audioIDs")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
            measurementIDs = new HashSet<string>(jObject.Value<JArray>("measurementIDs")?.ToObject<HashSet<string>>() ?? new HashSet<string>());
        }
    }
}
