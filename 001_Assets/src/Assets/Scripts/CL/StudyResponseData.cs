/*
 * Wraps one study's metadata together with two versions of its study, a draft and a content
 * version, plus a dlc string. Callers choose which version to read through priority getters, which
 * fall back to the other version when the preferred one is null. Setters replace either version
 * and can also force its ID to a given value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyResponseData : BaseLessonResponseData
    {
        /// <summary>
        /// May be null, which is why every getter checks it before using it.
        /// </summary>
        [JsonProperty]
        Study draft;

        [JsonProperty]
        Study content;

        public string dlc;

        /// <summary>
        /// Both versions start as empty studies and dlc as "", so none of them is null after this
        /// constructor runs.
        /// </summary>
        public StudyResponseData()
        { 
            content = new Study();
            draft = new Study();
            dlc = "";
        }

        /// <summary>
        /// Metadata is filled with placeholders: id -1, empty strings and zero counts, with
        /// checkedTime taken from TimeChecker.customDateTime.
        /// </summary>
        public StudyResponseData(Study draft, Study content, string dlc)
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
            this.draft = draft;
            this.content = content;
            this.dlc = dlc;
        }

        /// <summary>
        /// Json.NET uses this constructor when deserializing and matches its parameters to JSON
        /// properties by name.
        /// </summary>
        [JsonConstructor]
        public StudyResponseData(long id, string author, string school, string updated, bool personal,
        string origin, int forks, int views, DateTime checkedTime,
        Study draft, Study content, string dlc)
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

        /// <summary>
        /// Metadata comes from the base constructor. Draft, content and dlc are set only when they
        /// are present in the token; absent ones stay null, because this constructor gives them no
        /// default.
        /// </summary>
        public StudyResponseData(JToken jResponseObj) : base(jResponseObj)
        {
            if (jResponseObj.Value<JObject>("draft") != null)
            {
                draft = new Study(jResponseObj.Value<JObject>("draft"));
            }
            if (jResponseObj.Value<JObject>("content") != null)
            {
                content = new Study(jResponseObj.Value<JObject>("content"));
            }
            if(jResponseObj.Value<string>("dlc")!=null) dlc = jResponseObj.Value<string>("dlc");
        }

        public static StudyResponseData GetInstanceFromStudy(long id, Study study, bool personal)
        {
            // The same Study object is passed as both draft and content, so a change to one is a
            // change to the other until either is replaced.
            return new StudyResponseData(id, "", "", "", personal, "", 0, 0, TimeChecker.customDateTime, study, study, "");
        }

        /// <summary>
        /// Returns the draft with gotDraft true when it exists. Otherwise it returns content, which
        /// may itself be null, with gotDraft false.
        /// </summary>
        public Study GetStudyWithDraftPriority(bool printWarning, out bool gotDraft)
        {
            if (draft != null)
            {
                gotDraft = true;
                return draft;
            }
            else
            {
                if (printWarning) Debug.LogWarning($"Tried to get draft of study {id} - failed. Using it's content instead.");
                gotDraft = false;
                return content;
            }
        }

        public Study GetStudyWithDraftPriority(bool printWarning)
        {
            if (draft != null) return draft;
            else
            {
                if (printWarning) Debug.LogWarning($"Tried to get draft of study {id} - failed. Using it's content instead.");

                return content;
            }
        }

        /// <summary>
        /// Mirrors the draft-priority getter: content first, with the draft as the fallback.
        /// </summary>
        public Study GetStudyWithContentPriority(bool printWarning)
        {
            if (content != null) return content;
            else
            {
                if (printWarning) Debug.LogWarning($"Tried to get content of study {id} - failed. Using it's draft instead.");
                return draft;
            }
        }

        public Study GetStudyWithContentPriority(bool printWarning, out bool gotDraft)
        {
            if (content != null)
            {
                gotDraft = false;
                return content;
            }
            else
            {
                if (printWarning) Debug.LogWarning($"Tried to get content of study {id} - failed. Using it's draft instead.");
                gotDraft = true;
                return draft;
            }
        }

        /// <summary>
        /// Personal studies read the draft first and others read the content first; both log a
        /// warning when they fall back.
        /// </summary>
        public Study GetStudyWithWarning(bool personal)
        {
            if (personal) return GetStudyWithDraftPriority(true);
            else return GetStudyWithContentPriority(true);
        }

        /// <summary>
        /// The out parameter has the same name as the field, so the field is reached through this.
        /// </summary>
        public bool TryGetDraft(out Study draft)
        {
            if (this.draft != null)
            {
                draft = this.draft;
                return true;
            }
            draft = null;
            return false;
        }

        public bool TryGetContent(out Study content)
        {
            if (this.content != null)
            {
                content = this.content;
                return true;
            }
            content = null;
            return false;
        }

        public string GetContentLabel()
        {
            return content.Label;
        }

        public bool BothStudiesEmpty()
        {
            // True only when neither version is set; the getters then return null.
            return content == null && draft == null;

        }

        //---------------------------------SETTERS---------------------------------

        public void SetDraftWithID(Study study, long id)
        {
            // Replaces the draft and stamps the passed Study itself with the given ID.
            draft = study;
            draft.SetID(id);
        }

        public void SetContentWithID(Study study, long id)
        {
            content = study;
            content.SetID(id);
        }

        public void SetStudyWithID(bool draft, Study study, long id)
        {
            // True selects the draft and false selects the content.
            if (draft) SetDraftWithID(study, id);
            else SetContentWithID(study, id);
        }

        public void SetStudy(bool isDraft, Study study)
        {
            // Unlike SetStudyWithID, this leaves the study's own ID unchanged.
            if (isDraft) draft = study;
            else content = study;
        }

        public void SetDLC(string newDLC)
        {
            dlc = newDLC;
        }

        public void FillInnerStudyIDs()
        {
            // Copies the outer id into each existing version whose ID differs, and skips null
            // versions. For id 42 and a draft with ID -1, the draft becomes 42.
            if (draft != null && id != draft.ID)
            {
                draft.SetID(id);
            }
            if (content != null && id != content.ID)
            {
                content.SetID(id);
            }
        }

    }
}
