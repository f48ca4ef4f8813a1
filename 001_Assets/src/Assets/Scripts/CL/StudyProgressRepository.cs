/*
 * Persists progress snapshots to one JSON file in the app's persistent data folder and returns
 * them per study. Awake keeps a single instance and loads the file. Each add or delete changes the
 * container and saves right away, and SetJson serializes the whole container as the text to write.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyProgressRepository : EncodedNamedPersistable
    {
        const string PROGRESS_PATH_WIN = "\\study_progress.json";

        public override string Id => "StudyProgress";
        public override string Path => Application.persistentDataPath + PROGRESS_PATH_WIN;

        protected StudyProgressContainer Container { get; set; }

        public static StudyProgressRepository Instance { get; private set; }

        /// <summary>
        /// A second instance is destroyed before it loads anything, unless
        /// PreloaderContent.outOfAccount is set; in that case it replaces the first instance and
        /// loads.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                if (!PreloaderContent.outOfAccount)
                {
                    Destroy(gameObject);
                    return;
                }
                else
                {
                    Instance = this;
                }
            }

            Load();
        }

        public void AddProgress(StudyProgress progress)
        {
            Container.AddProgress(progress);
            SaveObject();
        }

        public void DeleteProgress(StudyProgress progress)
        {
            Container.RemoveProgress(progress);
            SaveObject();
        }

        public List<StudyProgress> GetProgressesForStudy(long studyID)
        {
            return Container.StudyProgressesForStudy(studyID);
        }

        public bool HasProgressesForStudy(long studyID)
        {
            return GetProgressesForStudy(studyID).Count > 0;
        }

        //--------------------------------SAVE AND LOAD----------------------------
        public override void SetJson()
        {
            _json = JsonConvert.SerializeObject(Container);
        }

        /// <summary>
        /// With outOfAccount set, no file is read and an empty container is used. A missing file is
        /// created empty, so the next load finds it and parses it as empty text.
        /// </summary>
        public override void Load()
        {
            if (PreloaderContent.outOfAccount)
            {
                Parse("");
                return;
            }
            if (File.Exists(Path))
            {
                JSONRepository.LoadFromPath(Path, Parse);
            }
            else
            {
                File.WriteAllBytes(Path, new byte[] { });
                Parse("");
            }
        }
        /// <summary>
        /// The container is reset on every parse, so empty or null text leaves zero snapshots
        /// instead of stale ones. ParseByJObject reads the Json property rather than the argument,
        /// so it has to run after base.Parse.
        /// </summary>
        public override void Parse(string json)
        {
            Container = StudyProgressContainer.GetNewContainer();
            if (string.IsNullOrEmpty(json)) return;
            base.Parse(json);
            ParseByJObject();
        }

        /// <summary>
        /// Rebuilds each snapshot through the JObject constructor and adds it to the container
        /// without saving. The "progresses" key matches the container's serialized field.
        /// </summary>
        protected void ParseByJObject()
        {
            var jObject = (JObject)JsonConvert.DeserializeObject(Json);
            if (jObject != null)
            {
                var jArray = jObject.Value<JArray>("progresses");
                foreach (var jToken in jArray)
                {
                    var progress = new StudyProgress((JObject)jToken);
                    Container.AddProgress(progress);
                }
            }
        }
    }
}
