/*
 * Stores studies by ID in a dictionary and makes that dictionary serializable by mirroring it into
 * a list of StudyResponseData. The list is refilled from the dictionary just before Newtonsoft
 * serializes, and the dictionary is rebuilt from the list right after Newtonsoft deserializes. The
 * add and update methods either merge a study into an existing entry or store a new one.
 * CurrentIdOfLocalStudy starts at -1 and drops by one whenever a study with a negative ID is
 * stored as new.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyContainer
    {
        [JsonProperty]
        protected List<StudyResponseData> studies; // for json only

        [JsonIgnore] public Dictionary<long, StudyResponseData> Studies;

        [JsonProperty] public int CurrentIdOfLocalStudy { get; private set; } = -1;

        public StudyContainer()
        {
            studies = new List<StudyResponseData>();
            Studies = new Dictionary<long, StudyResponseData>();
        }

        public StudyResponseData StudyById(long id)
        {
            if (!ContainsStudy(id)) 
                return null;
            return Studies[id];
        }

        /// <summary>
        /// Newtonsoft invokes methods marked with these attributes, so callers never have to sync
        /// the list mirror themselves.
        /// </summary>
        [OnSerializing]
        public void OnBeforeSerialization(System.Runtime.Serialization.StreamingContext context) => OnBeforeSerialize();

        [OnDeserialized]
        public void OnAfterDeserialization(System.Runtime.Serialization.StreamingContext context) => OnAfterDeserialize();

        public void OnBeforeSerialize()
        {
            if (Studies != null)
                studies = Studies.Values.Select(RemoveCriticalData).ToList();
        }

        protected StudyResponseData RemoveCriticalData(StudyResponseData responseData)
        {
            return responseData;
        } 

        /// <summary>
        /// Rebuilds the dictionary from scratch; a repeated ID in the list makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        public void OnAfterDeserialize()
        {
            Debug.LogError("OnAfterDeserialize");
            Studies = new Dictionary<long, StudyResponseData>();
            foreach (var responseData in studies)
            {
                Studies.Add(responseData.id, responseData);
            }
        }

        public bool ContainsStudy(long id)
        {
            return Studies.ContainsKey(id);
        }

        /// <summary>
        /// Keeps the lower of the loaded and current counters: with current -1, loaded -5 gives -5,
        /// while loaded 0 leaves -1.
        /// </summary>
        public void ParseAndSetIdOfCurrentLocalStudy(JObject objData)
        {
            if (objData != null)
            {
                var loadedId = objData.Value<int>("CurrentIdOfLocalStudy");
                if (loadedId < CurrentIdOfLocalStudy) CurrentIdOfLocalStudy = loadedId;
            }
        }

        public void AddOrUpdateFullStudy(StudyResponseData response)
        {
            response.FillInnerStudyIDs();
            Studies[response.id] = response;
        }

        public void AddOrUpdateStudy(StudyResponseData response, bool isDraft)
        {
            // Responses for which BothStudiesEmpty is true are logged and not stored.
            if (response.BothStudiesEmpty())
            {
                Debug.LogError($"Empty study (nulled)! ID: {response.id}, Author: {response.author}, updated: {response.updated}");
                return;
            }
            
            var study = response.GetStudyWithWarning(isDraft);
            
            // An existing entry is updated in place through SetStudyWithID with the selected
            // study; a new ID stores the whole response after FillInnerStudyIDs.
            if (Studies.ContainsKey(response.id))
            {
                Studies[response.id].SetStudyWithID(isDraft, study, response.id);
            }
            else
            {
                response.FillInnerStudyIDs();
                Studies[response.id] = response;
            }
        }
        
        public void AddOrUpdateStudyDraft(StudyResponseData response)
        {
            var study = response.GetStudyWithDraftPriority(true);
            
            if (Studies.ContainsKey(response.id))
            {
                Studies[response.id].SetDraftWithID(study, response.id);
            }
            else
            {
                response.FillInnerStudyIDs();
                Studies[response.id] = response;
            }
        }

        /// <summary>
        /// When the ID is new, wraps a bare Study in a new StudyResponseData, putting it in the
        /// first slot when personal and in the second otherwise. For an existing entry, the dlc is
        /// overwritten only when a non-empty one is given.
        /// </summary>
        public void AddOrUpdateStudy(Study study, bool personal, string dlc)
        {
            if (Studies.ContainsKey(study.ID))
            {
                Studies[study.ID].SetStudy(personal, study);
                if (!string.IsNullOrEmpty(dlc))
                    Studies[study.ID].SetDLC(dlc);
            }
            else
            {
                StudyResponseData response;
                if (personal)
                    response = new StudyResponseData(study, null, dlc);
                else
                    response = new StudyResponseData(null, study, dlc);
                response.id = study.ID;
                Studies[study.ID] = response;
                // Each new negative-ID study lowers the counter by one, for example from -1 to -2.
                if (study.ID < 0) CurrentIdOfLocalStudy--;
            }
        }

        public bool TryDeleteStudy(long id)
        {
            if (Studies.ContainsKey(id))
            {
                Studies.Remove(id);
                return true;
            }
            else
            {
                Debug.Log("study not found on hdd: " + id);
                return false;
            }
        }

        /// <summary>
        /// Clears the dictionary and the serialization list together, so neither keeps stale
        /// studies.
        /// </summary>
        public void ClearStudies()
        {
            Studies.Clear();
            studies.Clear();
        }
    }
}
