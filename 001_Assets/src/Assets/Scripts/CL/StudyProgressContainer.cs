/*
 * Holds saved study progress snapshots in memory and defines the shape they are serialized in. A
 * StudyProgress is one snapshot of a study, identified by study ID plus save time, and carries a
 * list of block positions with their string data. The container keeps all snapshots in one list
 * that callers filter by study, add to and remove from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Assets.Scripts.CL
{
    [System.Serializable]
    public class StudyProgress
    {
        public long StudyID;
        public DateTime SavedAt;
        public List<StudyBlockProgress> Blocks;

        public StudyProgress (long studyID, DateTime savedAt, List<StudyBlockProgress> blocks)
        {
            StudyID = studyID;
            SavedAt = savedAt;
            Blocks = blocks;
        }

        /// <summary>
        /// Builds a snapshot from parsed JSON. A missing "Blocks" array gives an empty list instead
        /// of null, so later code can iterate Blocks without a check.
        /// </summary>
        public StudyProgress (JObject jObject)
        {
            StudyID = jObject.Value<long>("StudyID");
            SavedAt = jObject.Value<DateTime>("SavedAt");
            Blocks = new List<StudyBlockProgress>(jObject.Value<JArray>("Blocks")?.ToObject<List<StudyBlockProgress>>() ?? new List<StudyBlockProgress>());
        }
    }

    [System.Serializable]
    public class StudyBlockProgress
    {
        public int X;
        public int Y;
        public int ID;
        public List<string> Data;

        public StudyBlockProgress (int id, int x, int y, List<string> data)
        {
            ID = id;
            X = x;
            Y = y;
            Data = data;
        }
    }

    public class StudyProgressContainer
    {
        /// <summary>
        /// Serialized under the name "progresses", which is the key the repository reads back when
        /// it parses the saved file.
        /// </summary>
        [JsonProperty]
        private List<StudyProgress> progresses;

        public static StudyProgressContainer GetNewContainer()
        {
            return new StudyProgressContainer
            {
                progresses = new List<StudyProgress>()
            };
        }

        public List<StudyProgress> StudyProgressesForStudy(long id)
        {
            return progresses.Where(p => p.StudyID == id).ToList();
        }

        public void AddProgress(StudyProgress progress)
        {
            progresses.Add(progress);
        }

        /// <summary>
        /// Matches on study ID and save time rather than on the reference, so a snapshot rebuilt
        /// from JSON still removes the stored one. Every entry that shares both values is removed.
        /// </summary>
        public void RemoveProgress(StudyProgress progress)
        {
            progresses.RemoveAll(p => p.StudyID == progress.StudyID && p.SavedAt == progress.SavedAt);
        }

        public void ClearProgresses()
        {
            progresses.Clear();
        }
    }
}
