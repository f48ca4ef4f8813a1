/*
 * Holds a media study record: metadata, draft and published MediaStudy versions, and a dlc string.
 * It can be built in three ways: locally for a new study, by Newtonsoft through the marked
 * constructor, or by parsing a reply token. GetStudyResponseData then turns it into the general
 * StudyResponseData, passing the same field values and the same study objects.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class MediaStudyResponseData : BaseLessonResponseData
    {
        public MediaStudy draft;
        public MediaStudy content;
        public string dlc;

        /// <summary>
        /// For a study made on the client, this sets id to -1, blank strings, zero counts and the
        /// custom time from TimeChecker; draft is left null.
        /// </summary>
        public MediaStudyResponseData(MediaStudy content, string dlc)
        {
            this.id = -1;
            this.author = "";
            this.school = "";
            this.updated = "";
            this.personal = false;
            this.origin = "";
            this.forks = 0;
            this.views = 0;
            this.checkedTime = TimeChecker.customDateTime;
            this.content = content;
            this.dlc = dlc;
        }

        /// <summary>
        /// Newtonsoft calls this when deserializing, matching each parameter to the JSON property
        /// of the same name.
        /// </summary>
        [JsonConstructor]
        public MediaStudyResponseData(long id, string author, string school, string updated, bool personal, string origin, int forks, int views, System.DateTime checkedTime, MediaStudy draft, MediaStudy content, string dlc)
        {
            this.id = id;
            this.author = author;
            this.school = school;
            this.updated = updated;
            this.personal = personal;
            this.origin = origin;
            this.forks = forks;
            this.views = views;
            this.checkedTime = checkedTime;
            this.draft = draft;
            this.content = content;
            this.dlc = dlc;
        }

        public MediaStudyResponseData(JToken jResponseObj) : base(jResponseObj)
        {
            // Each part is set only when the token has it, so a missing content, draft or dlc
            // stays null; the shared metadata is read by the base constructor.
            if (jResponseObj.Value<JObject>("content") != null)
            {
                content = new MediaStudy(jResponseObj.Value<JObject>("content"));
            }
            if (jResponseObj.Value<JObject>("draft") != null)
            {
                draft = new MediaStudy(jResponseObj.Value<JObject>("draft"));
            }
            if (jResponseObj.Value<string>("dlc") != null)
            {
                dlc = jResponseObj.Value<string>("dlc");
            }
        }

        public StudyResponseData GetStudyResponseData() => new StudyResponseData(
            this.id, 
            this.author, 
            this.school, 
            this.updated, 
            this.personal, 
            this.origin, 
            this.forks, 
            this.views, 
            this.checkedTime,
            this.draft, 
            this.content, 
            this.dlc);
    }
}
