/*
 * Snapshot of a study with its student ID and creation time. Newtonsoft writes the private fields
 * marked JsonProperty and skips the getters, and the JObject constructor reads back the same field
 * names. If the "study" object is absent, Study is left null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Scripts.CL
{
    public class FileReport
    {
        [JsonProperty]
        private Study study;
        [JsonProperty]
        private long studentID;
        [JsonProperty]
        private DateTime dateTime;

        [JsonIgnore]
        public Study Study => study;
        [JsonIgnore]
        public DateTime DateTime => dateTime;
        [JsonIgnore]
        public long StudentID => studentID;

        /// <summary>
        /// The timestamp is taken at construction, so it records when the report object was built,
        /// not when it was written.
        /// </summary>
        public FileReport(Study study, long studentID)
        {
            this.study = study;
            this.studentID = studentID;
            this.dateTime = DateTime.Now;
        }

        public FileReport(JObject jObj)
        {
            studentID = jObj.Value<long>("studentID");
            dateTime = jObj.Value<DateTime>("dateTime");
            JObject studyObj = jObj.Value<JObject>("study");

            if (studyObj != null)
            {
                study = new Study(studyObj);
            }
        }
    }
}
