/*
 * Picture repository that works from a given data folder and downloads synchronously. Init stores
 * the folder in a static field and calls Load. Load parses pictures.json, loads it through
 * JSONRepository.Instance and keeps only the pictures present on disk. DownLoad fetches URL pairs
 * and passes PrepareForDownload's selection to DownloadPictures. DownloadPictures fetches the
 * pictures one after another, recording each new version and removing it from WaitingForUpdate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Home_edition.StatisticsServer;
using Assets.Scripts.Obolochka.GameStage.Controllers;
using Newtonsoft.Json;
using UnityEngine;

namespace Tests
{
    public class PictureRepositoryForTest : PictureRepository
    {
        /// <summary>
        /// Static, so every instance shares it. Load reads it, so Init must set it before calling
        /// Load.
        /// </summary>
        private static string _dataPath;

        public void Init(string dataPath)
        {
            Instance = this;
            _dataPath = dataPath;
            Load();
        }

        public override void Load()
        {
            _resourcePath = _dataPath + FACTS_PATH_WIN;

            // The same pictures.json is read twice: once directly as the base list, then through
            // JSONRepository with Parse as the callback.
            ParseBasePicturesList(File.ReadAllText(_dataPath + "\\image\\pictures.json"));

            JSONRepository.Instance.Load(_dataPath + "\\image\\pictures.json", null, Parse);

            CheckActualAvailabilityPictures();
        }

        protected override void CheckActualAvailabilityPictures()
        {
            // Keys go through ChangeExtensionToPNG both for the disk check and as the new keys.
            // Entries without a file are dropped from both lists, and the reduced set is saved.
            var picturesActualOnHdd = PictureList.Dictionary
                .Where(picture => PictureExistHdd(ChangeExtensionToPNG(picture.Key)))
                .ToDictionary(picture => ChangeExtensionToPNG(picture.Key), picture => picture.Value);

            PictureList.CreatePicturesDictionary(picturesActualOnHdd);
            FromResourcesPictureList.CreatePicturesDictionary(picturesActualOnHdd);
            SaveObject();
        }

        protected override void TryAddToWaiting(MongoDbData data)
        {
            var updateResourceKey = UpdateResourceKey.PictureKey(ChangeExtensionToPNG(data._id)).id;

            // An equal or newer waiting version wins. For example, with version 5 waiting, an
            // incoming 4 or 5 is ignored and an incoming 6 replaces it.
            if (WaitingForUpdate.ContainsKey(updateResourceKey)
                && WaitingForUpdate[updateResourceKey].version >= data.version)
                return;

            WaitingForUpdate[updateResourceKey] = data;
        }

        public override void DownLoad()
        {
            var urlPairsJson = StatisticsForTest.statisticsForTest.SendGet(StatisticsForTest.statisticsForTest.BASE_URL + IMAGE_LINK_URL_DEVICE);

            urlPairs = JsonConvert.DeserializeObject<UrlItems>(urlPairsJson);
            // A null result is logged and stops the download. An empty item list stops it without
            // a log.
            if (urlPairs == null)
            {
                Debug.LogError("urlPairs = null. wtf?");
                return;
            }
            if (urlPairs.items.Count == 0)
            {
                return;
            }

            var picturesForDownload = PrepareForDownload();
            Debug.Log($"to '{PicturesPath}' loaded: {picturesForDownload.Count}");
            DownloadPictures(picturesForDownload);
        }

        protected override List<Pair> GetPicturesForDownload()
        {
            // A pair is chosen only when all of these hold: key and URL are non-empty, the key is
            // waiting, the resources copy is missing or older, and the disk copy is missing,
            // unlisted or older. For example, with version 3 waiting and resources already at 3,
            // the pair is skipped.
            return urlPairs.items
                .Where(pair => !string.IsNullOrEmpty(pair.Value) && !string.IsNullOrEmpty(pair.Key) &&
                    WaitingForUpdate.ContainsKey(UpdateResourceKey.PictureKey(pair.Key).id) &&
                    (
                        !FromResourcesPictureList.Dictionary.ContainsKey(pair.Key) ||
                        FromResourcesPictureList.Dictionary[pair.Key] < WaitingForUpdate[UpdateResourceKey.PictureKey(pair.Key).id].version
                        ) &&
                        (
                        !PictureExistHdd(pair.Key) ||
                        !PictureList.Dictionary.ContainsKey(pair.Key) ||
                        PictureList.Dictionary[pair.Key] < WaitingForUpdate[UpdateResourceKey.PictureKey(pair.Key).id].version
                        )

                )
                .ToList();
        }

        public override void DownloadPictures(List<Pair> pictures, int attempts = 0)
        {
            if (WaitingForUpdate == null)
            {
                Debug.Log("Pictures waitingForUpdate null. Impossible download pictures");
                return;
            }
            // The list is processed head first by recursion, so the call depth grows with the
            // number of pictures.
            if (pictures.Count == 0)
                return;
            var pair = pictures[0];

            if (!WaitingForUpdate.ContainsKey(UpdateResourceKey.PictureKey(pair.Key).id))
            {
                Debug.Log("Not found key in waitingForUpdate: " + pair.Key);
                pictures.Remove(pair);
                DownloadPictures(pictures, 0);
                return;
            }

            try
            {
                var path = PicturesPath + pair.Key;
                // Keys that resolve outside PicturesPath are skipped without a download.
                if (!IsInsidePicturesFolder(path))
                {
                    Debug.Log("Picture key points outside pictures folder: " + pair.Key);
                    pictures.Remove(pair);
                    DownloadPictures(pictures, 0);
                    return;
                }
                if (StatisticsForTest.statisticsForTest.GetResource(pair.Value, path))
                {
                    // The version is read from WaitingForUpdate before that entry is removed, so
                    // these steps must stay in this order.
                    UpdatePictureInEntities(pair.Key, WaitingForUpdate[UpdateResourceKey.PictureKey(pair.Key).id].version);

                    WaitingForUpdate.Remove(UpdateResourceKey.PictureKey(pair.Key).id);
                    pictures.Remove(pair);
                    DownloadPictures(pictures);
                }
                else
                {
                    // A failed fetch ends the run. The pair stays in both lists, and the pictures
                    // after it are not tried.
                    Debug.Log($"Not get resource {pair.Key}");
                }
            }
            catch (IOException exc)
            {
                Debug.LogError("Trying open or create picture: " + PicturesPath + pair.Key + " failed. Access to this file is probably blocked now. Error: "+exc);
            }
        }

        private bool IsInsidePicturesFolder(string path)
        {
            try
            {
                var basePath = string.IsNullOrEmpty(PicturesPath) ? "." + System.IO.Path.DirectorySeparatorChar : PicturesPath;
                var fullBase = System.IO.Path.GetFullPath(basePath);
                var fullPath = System.IO.Path.GetFullPath(path);
                // An empty PicturesPath counts as the current directory. The path must be strictly
                // longer than the base and have it as an ordinal prefix, so the folder itself is
                // rejected. Any path error returns false.
                return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, System.StringComparison.Ordinal);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
