/*
 * Generic base for repositories that keep studies in a StudyContainer of type T and persist them
 * as JSON. Reads and edits are passed on to the container. SetJson serializes the whole container,
 * and OnDestroy saves it. Parsing accepts either an object with a "studies" array plus the current
 * local study ID, or a bare array of studies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

namespace Assets.Scripts.CL
{
    public abstract class StudyRepository<T> : EncodedNamedPersistable where T : StudyContainer, new()
    {
        [SerializeField]
        protected TextAsset _textAsset = null;

        public override TextAsset TextAsset => _textAsset;
        protected T Container { get; set; }
        public override MongoDbData PersistentData { get; }


        //--------------------------------GETTERS-------------------------------
        public List<StudyResponseData> GetStudyList()
        {
            // Returns the values of Container.Studies as a new list, so adding to or removing from
            // that list does not change the repository.
            return Container.Studies.Select(item => item.Value).ToList();
        }

        public bool ContainsStudy(long id)
        {
            return Container.ContainsStudy(id);
        }

        public StudyResponseData StudyById(long id)
        {
            return Container.StudyById(id);
        }

        public void AddOrUpdateStudy(StudyResponseData study, bool personal)
        {
            Container.AddOrUpdateStudy(study, personal);
        }

        public void AddOrUpdateStudy(Study study, bool personal, string dlc)
        {
            Container.AddOrUpdateStudy(study, personal, dlc);
        }

        public bool TryDeleteStudy(long id)
        {
            return Container.TryDeleteStudy(id);
        }

        //--------------------------------SAVE AND LOAD----------------------------
        void OnDestroy()
        {
            SaveObject();
        }

        public override void SetJson()
        {
            _json = JsonConvert.SerializeObject(Container);
        }

        public override void Load()
        {
            base.Load();
        }

        /// <summary>
        /// Resets the container to a new T first, so empty text leaves no studies. ParseByJObject
        /// then reads the Json property, so it must run after base.Parse.
        /// </summary>
        public override void Parse(string json)
        {
            Container = new T();
            if (string.IsNullOrEmpty(json)) return;
            base.Parse(json);
            ParseByJObject();
        }

        /// <summary>
        /// Sets Json directly instead of calling base.Parse, then reads the text as an array of
        /// studies.
        /// </summary>
        protected void ParsePlainJson(string json)
        {
            Container = new T();
            if (string.IsNullOrEmpty(json)) return;
            Json = json;
            ParseJsonAsArray();
        }
        /// <summary>
        /// Each study is parsed on its own. A failure is logged and skipped, so one bad entry does
        /// not stop the rest from loading.
        /// </summary>
        private void ParseJsonAsArray()
        {
            var jsonArray = (JArray)JsonConvert.DeserializeObject(Json);
            if (jsonArray == null)
            {
                Debug.LogError("Deserialized study array is null");       //in case of empty repo file
                return;
            }

            foreach (var jToken in jsonArray)
            {
                try
                {
                    var data = new StudyResponseData(jToken);
                    Container.AddOrUpdateFullStudy(data);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Failed to deserialize study: {ex}");
                }
            }
        }

        private void ParseByJObject()
        {
            try
            {
                // A file whose top level is an array makes this cast throw InvalidCastException,
                // and parsing then falls back to ParseJsonAsArray. Other exceptions are not caught
                // here.
                var jObject = (JObject)JsonConvert.DeserializeObject(Json);
                if (jObject != null)
                {
                    var jArray = jObject.Value<JArray>("studies");
                    foreach (var jToken in jArray)
                    {
                        var data = new StudyResponseData((JObject)jToken);
                        Container.AddOrUpdateFullStudy(data);
                    }
                    Container.ParseAndSetIdOfCurrentLocalStudy(jObject);
                }
            }
            catch (InvalidCastException)           //To prevent further mistakes, and support both of versions here
            {
                Debug.LogError("Failed to deserialize study as jObject. Probably, saved it wrong previously. Trying to parse it as json array");
                ParseJsonAsArray();
            }
        }
    }
}
