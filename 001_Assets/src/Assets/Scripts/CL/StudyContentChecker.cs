/*
 * Collects, per study, the media files the server lists and the media paths the study's blocks
 * reference, and answers whether a file is still needed. GetResourcePairsFromServer fills the
 * server lists and a queue of DLC ids from one request. CreateMediaListByParsingStudyFromDLCs
 * fills the referenced paths from a study's content. DlcStudyRepository reads both through
 * GetResourcePairsForStudy and IsFileNeededForStudy. GetPaidDLCs works through the DLC queue one
 * request at a time and collects the returned studies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.CL
{
    public class StudyContentChecker : MonoBehaviour
    {
        /// <summary>
        /// Starts as a no-op handler, so it can be invoked with no subscribers; SetCheckFinished
        /// puts the no-op back after firing, so each subscriber is called once.
        /// </summary>
        public event Action CheckFinished = () => { };

        /// <summary>
        /// Study id, taken from the part of the key before "/", mapped to the pairs the server
        /// listed for it.
        /// </summary>
        Dictionary<long, List<Pair>> resourcePairsFromServer = new Dictionary<long, List<Pair>>();
        /// <summary>
        /// Study id mapped to the media paths its audio, image and video blocks reference; a study
        /// only gets an entry once it has at least one such block.
        /// </summary>
        Dictionary<long, List<string>> pathsFromParsedStudiesFromDLCs = new Dictionary<long, List<string>>();
        /// <summary>
        /// DLC ids from the resource response, waiting for GetPaidDLCs.
        /// </summary>
        Queue<string> dlcs = new Queue<string>();
        List<StudyResponseData> studiesFromDLCs = new List<StudyResponseData>();

        private bool unusedContentFound = false;
        private const string UNUSED_CONTENT_LABEL = "newcl_label_1302";
        public bool IsCheckFinished { get; private set; }

        /// <summary>
        /// Keys have the form "studyID/fileName", so "42/pic.png" is filed under study 42, and
        /// duplicate pairs are skipped through List.Contains. If the deserialized text is null, the
        /// parser supplies an empty dictionary, so the callback still runs with nothing queued. Any
        /// exception while filing pairs is logged, and afterResourceListParsed is then not called.
        /// </summary>
        public void GetResourcePairsFromServer(Action afterResourceListParsed)
        {
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<Dictionary<string, List<Pair>>>>(new Statistics.ApiCall<BaseResponse<Dictionary<string, List<Pair>>>>(
                            ClDlcRepositoryContainer.Instance.GetResourcesURL,
                            Statistics.HttpMethod.GET,
                            resp =>
                            {
                                try
                                {
                                    foreach (var dlcPair in resp.data)
                                    {
                                        dlcs.Enqueue(dlcPair.Key);

                                        foreach (var pair in dlcPair.Value)
                                        {
                                            long studyID = long.Parse(pair.Key.Split('/')[0]);

                                            if (!resourcePairsFromServer.ContainsKey(studyID))
                                            {
                                                resourcePairsFromServer[studyID] = new List<Pair>();
                                            }
                                            AddPairToResourcesFromServer(studyID, pair);
                                        }
                                    }
                                    afterResourceListParsed();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError(e);
                                }
                            }
                        ),
                        resp =>
                        {
                            return BaseResponse<Dictionary<string, List<Pair>>>.WrapOk(((JObject)JsonConvert.DeserializeObject(resp))
                                ?.ToObject<Dictionary<string, List<Pair>>>() ?? new Dictionary<string, List<Pair>>());
                        }
                    );
        }

        /// <summary>
        /// Returns the stored list itself. An unknown id gives a new empty list, so
        /// PrepareDownloadList queues nothing for that study.
        /// </summary>
        public List<Pair> GetResourcePairsForStudy(long id)
        {
            if (resourcePairsFromServer.TryGetValue(id, out List<Pair> pairs))
            {
                return pairs;
            }

            return new List<Pair>();
        }

        /// <summary>
        /// A study whose content cannot be read adds no paths.
        /// </summary>
        public void CreateMediaListByParsingStudyFromDLCs(StudyResponseData study)
        {
            if (study.TryGetContent(out Study studyContent))
            {
                ParseMediaFromStudy(study.id, studyContent);
            }
            
        }

        /// <summary>
        /// Only the first Data element of an audio, image or video block is recorded as its media
        /// path; other block types are ignored.
        /// </summary>
        private void ParseMediaFromStudy(long id, Study study)
        {
            foreach (var content in study.BlocksData)
            {
                if (content.Type == "audio" 
                    || content.Type == "image"
                    || content.Type == "video")
                {
                    if (!pathsFromParsedStudiesFromDLCs.ContainsKey(id))
                    {
                        pathsFromParsedStudiesFromDLCs[id] = new List<string>();
                    }
                    AddPathToParsedDictionary(id, content.Data[0]);
                }
            }
        }

        /// <summary>
        /// The study must already have an entry in the map, or the indexer throws
        /// KeyNotFoundException. The comparison ignores extensions and is case-sensitive, so
        /// "clip.bytes" matches a reference to "media/clip.mp4".
        /// </summary>
        public bool IsFileNeededForStudy(string fileName, long studyID)
        {
            return pathsFromParsedStudiesFromDLCs[studyID].Any(path => 
                Path.GetFileNameWithoutExtension(path).Equals(Path.GetFileNameWithoutExtension(fileName)));
        }

        private void AddPairToResourcesFromServer(long studyID, Pair pair)
        {
            if (!resourcePairsFromServer[studyID].Contains(pair))
            {
                resourcePairsFromServer[studyID].Add(pair);
            }
        }

        private void AddPathToParsedDictionary(long studyID, string path)
        {
            if (!pathsFromParsedStudiesFromDLCs[studyID].Contains(path))
            {
                pathsFromParsedStudiesFromDLCs[studyID].Add(path);
            }
        }

        /// <summary>
        /// Takes one DLC per call and calls itself from the response callback, so DLCs are
        /// requested one after another until the queue is empty. A null array moves on to the next
        /// DLC. A token that fails to deserialize is logged and skipped, but an exception outside
        /// the token loop ends the chain.
        /// </summary>
        private void GetPaidDLCs()
        {
            if (!dlcs.TryDequeue(out string dlc))
            {
                return;
            }

            string url = MainStudyRepository.GetPaidStudiesForDlcURL(dlc);
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<JArray>>(new Statistics.ApiCall<BaseResponse<JArray>>(
                            url,
                            Statistics.HttpMethod.GET,
                            resp =>
                            {
                                try
                                {
                                    JArray arr = resp.data;
                                    if (arr == null)
                                    {
                                        GetPaidDLCs();
                                        return;
                                    }

                                    foreach (JToken token in arr)
                                    {
                                        try
                                        {
                                            var study = new StudyResponseData(token);
                                            studiesFromDLCs.Add(study);
                                        }
                                        catch (Exception e)
                                        {
                                            Debug.LogError($"Failed to deserialize study: {e}");
                                        }
                                    }

                                    GetPaidDLCs();
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError(e);
                                }
                            }
                        ),
                        resp =>
                        {
                            return BaseResponse<JArray>.WrapOk((JArray)JsonConvert.DeserializeObject(resp));
                        }
                    );
        }

        private void CheckFailed(string error = "")
        {
            // Clears the loading indicator flag and logs the failure.
            LoadingProgress.isOn = false;
            Debug.LogError("Resource check failed");
        }

        private void SetCheckFinished()
        {
            // The flag is set before the event fires, so handlers already see IsCheckFinished as
            // true.
            IsCheckFinished = true;
            CheckFinished();
            CheckFinished = () => { };
        }
    }
}
