/*
 * Keeps one DLC's study container in step between the bundled TextAsset, a JSON copy in the app
 * data folder and the server, and mirrors each study's media files on disk. Awake builds the
 * folder layout and the JSON path that Load reads, and Load picks the build or app data copy.
 * DownLoad snapshots the current container into cachedContainer, fetches the server list, saves it
 * and calls AfterDownload. AfterDownload compares the new list with that snapshot, deletes folders
 * of removed studies, downloads missing media chosen with the shared StudyContentChecker, and
 * drops files no block references. SetUpdated runs once every study's download callback has
 * returned, or at once if there are no studies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class DlcStudyRepository : StudyRepository<StudyContainerDLC>
    {
        public const string DLC_PATH_WIN = @"\naura-purchase-content\";
        private const string DLC_PATH_LIN = "/drasavo-purchase-content/";
        /// <summary>
        /// Identifies this DLC in the server URL and names its folder under the app data DLC root.
        /// </summary>
        [SerializeField] private string id;
        [SerializeField] private StudyContentChecker studyContentChecker;
        private string _externalPath;

        /// <summary>
        /// The container as it was before the last server fetch; AfterDownload compares against it,
        /// so DownLoad must set it first.
        /// </summary>
        private StudyContainerDLC cachedContainer;

        /// <summary>
        /// Used as a set of ids for studies whose download has started but whose completion
        /// callback has not run yet.
        /// </summary>
        private ConcurrentDictionary<long, bool> updatingStudies = new ConcurrentDictionary<long, bool>();

        public override string Id => id;
        public override string Path => _externalPath;
        public StudyContentChecker StudyContentChecker => studyContentChecker;
        public override string Url => MainStudyRepository.GetPaidStudiesForDlcURL(id);

        private string pathToAllDLCs
        {
            get { return Application.persistentDataPath + DLC_PATH_WIN; }
        }

        private string pathToThisDLC
        {
            get { return pathToAllDLCs + id + "\\"; }
        }

        /// <summary>
        /// For id "abc", study 7 and resource "a.png", pathToResource gives persistentDataPath +
        /// \naura-purchase-content\abc\7\a.png; every folder path ends with a backslash so a name
        /// can be appended directly.
        /// </summary>
        private string pathToStudyFolder(long studyID)
        {
            return pathToThisDLC + $"{studyID}\\";
        }

        private string pathToResource(long studyID, string resourceID)
        {
            return pathToStudyFolder(studyID) + resourceID;
        }

        /// <summary>
        /// Must run before Load, because Path is only set here. The JSON file sits inside this
        /// DLC's own folder, so DeleteAppDataAsset removes it together with the media.
        /// </summary>
        private void Awake()
        {
            if (!Directory.Exists(pathToAllDLCs))
            {
                Directory.CreateDirectory(pathToAllDLCs);
            }

            if (!Directory.Exists(pathToThisDLC))
            {
                Directory.CreateDirectory(pathToThisDLC);
            }

            _externalPath = pathToThisDLC + id + JSON_EXTENSION;
        }

        public override void Load()
        {
            // Editor builds use the base loader and skip the comparison between the build copy and
            // the app data copy.
            if (VersionController.Instance.EditorVersion)
            {
                base.Load();
                return;
            }

            if (!File.Exists(Path)) // First initialization at user's machine.
            {
                Parse(TextAsset.text);
            }
            else
            {
                ChooseAssetToLoad();
            }
        }

        /// <summary>
        /// Parses the build copy, then the app data copy, and takes Container after each parse. It
        /// goes back to the build copy only when the two disagree and the build copy is newer;
        /// otherwise the app data copy, which was parsed last, stays loaded.
        /// </summary>
        private void ChooseAssetToLoad()
        {
            Parse(TextAsset.text);
            StudyContainerDLC inBuild = Container;
            
            JSONRepository.Instance.Load(Path, TextAsset, Parse);
            StudyContainerDLC inAppData = Container;

            // If a study has checkedTime 5 in the build copy and 3 in app data, this gives (true,
            // false), so the build copy is parsed again and the app data folder is wiped.
            var (hasNewInAppData, isNewerInAppData) = CompareContainers(inBuild, inAppData);

            if (hasNewInAppData && !isNewerInAppData)
            {
                Debug.Log("Container in build is newer than in AppData. Reloading one from the build. Deleting appdata container.");
                Parse(TextAsset.text);
                DeleteAppDataAsset();
            }
        }

        /// <summary>
        /// Only studies present in both containers are compared, and the search stops at the first
        /// one found with a different checkedTime. If every shared study matches, the result is
        /// (false, false).
        /// </summary>
        private (bool hasNewInAppData, bool isNewerInAppData) 
            CompareContainers(StudyContainerDLC inBuild, StudyContainerDLC inAppData)
        {
            foreach (var study in inAppData.Studies)
            {
                if (inBuild.ContainsStudy(study.Key))
                {
                    StudyResponseData studyInBuild = inBuild.StudyById(study.Key);
                    if (studyInBuild.checkedTime != study.Value.checkedTime)
                    {
                        return (true, study.Value.checkedTime > studyInBuild.checkedTime);
                    }
                }
            }

            return (false, false);
        }

        /// <summary>
        /// Deletes the whole DLC folder, including downloaded media, not just the JSON file; it
        /// runs on the calling thread and recreates the empty folder afterwards.
        /// </summary>
        private void DeleteAppDataAsset()
        {
            Directory.Delete(pathToThisDLC, true);
            Directory.CreateDirectory(pathToThisDLC);
        }

        /// <summary>
        /// Accepts only a bare file name: not empty, not "." or "..", no invalid file name
        /// characters and no slash of either kind, so the path built from it is a direct child of
        /// the study folder.
        /// </summary>
        private static bool IsPlainFileName(string fileName)
        {
            return !string.IsNullOrEmpty(fileName)
                && fileName != "." && fileName != ".."
                && fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                && fileName.IndexOf('\\') < 0
                && fileName.IndexOf('/') < 0;
        }

        /// <summary>
        /// Turns server pairs, whose keys have the form "studyID/fileName", into (local path,
        /// value) pairs for files that are not on disk yet and that the study's blocks reference.
        /// Empty input gives an empty list. The study folder is created only when a file will be
        /// queued for it.
        /// </summary>
        private List<Pair> PrepareDownloadList(List<Pair> resourceList, long idOfStudy)
        {
            List<Pair> DLList = new List<Pair>();
            if (resourceList.Count == 0)
                return DLList;

            // A video is stored under its name with the extension replaced by .bytes, so either
            // form on disk counts as already downloaded.
            bool FileExistsBytes(string filePath)
            {
                return File.Exists(PictureRepository.RemoveExtension(filePath) + ".bytes");
            }

            string logFile = $"Creating DL list for Study {idOfStudy} in DLC {id}\n\n";

            foreach (var resource in resourceList)
            {
                // The study id from the key chooses the target folder, while the usage check below
                // is made against idOfStudy.
                string[] keySplit = resource.Key.Split('/');
                long.TryParse(keySplit[0], out long studyID);
                string fileName = keySplit[1];
                if (!IsPlainFileName(fileName))
                {
                    logFile += $"Won't load {fileName} from #{studyID}. Not a plain file name.\n";
                    continue;
                }
                
                string filePath = pathToResource(studyID, fileName);

                if (File.Exists(filePath)
                    || FileExistsBytes(filePath))
                {
                    continue;
                }

                bool isNeeded = studyContentChecker.IsFileNeededForStudy(fileName, idOfStudy);
                if (!isNeeded)
                {
                    logFile += $"Won't load {fileName} from #{studyID}. Can't find it's usage in DLC.\n";
                    continue;
                }

                string studyFolderPath = pathToStudyFolder(studyID);
                if (!Directory.Exists(studyFolderPath))
                {
                    Directory.CreateDirectory(studyFolderPath);
                }

                // Videos are queued under the .bytes path, the same name FileExistsBytes looks for
                // on later runs.
                if (FileExplorerManager.IsVideoFile(filePath))
                {
                    DLList.Add(new Pair(PictureRepository.RemoveExtension(filePath) + ".bytes", resource.Value));
                }
                else
                {
                    DLList.Add(new Pair(filePath, resource.Value));
                }
            }

            logFile += "End of log\n";

            return DLList;
        }

        public override void DownLoad()
        {
            // The snapshot must come first, because AfterDownload compares the fresh server
            // container with cachedContainer.
            cachedContainer = Container;

            PreventLongDownLoad();
            Statistics.statistics.SendInThreadPoolWithCustomParsing<BaseResponse<string>>(new Statistics.ApiCall<BaseResponse<string>>(
                    Url,
                    Statistics.HttpMethod.GET,
                    resp =>
                    {
                        ParsePlainJson(resp.data);
                        if (VersionController.Instance.EditorVersion)
                        {
                            ResetVersion();
                        }
                        Save();
                        AfterDownload();
                    },
                    (resp, status) =>
                    {
                        // SetUpdated is called before the throw, since nothing after the throw in
                        // this handler would run.
                        SetUpdated();
                        throw new PersistableInitException("Not valid tag repository response!!!");
                    }),
                resp => CheckData(resp) ? BaseResponse<string>.WrapOk(resp) : BaseResponse<string>.WrapNoOk(resp));
        }

        protected override void AfterDownload()
        {
            // Folders of deleted studies are removed first. With no studies left, no download
            // callback would ever call OnStudyUpdated, so SetUpdated is called here directly.
            TryRemoveDeletedStudies();
            if (Container.Studies.Count <= 0)
            {
                SetUpdated();
                return;
            }
            UpdateStudiesContent();
        }

        /// <summary>
        /// Studies that are in the snapshot but missing from the fresh container lose their whole
        /// folder; all recursive deletes run inside a single SafeTaskRunner.Run call.
        /// </summary>
        private void TryRemoveDeletedStudies()
        {
            List<long> studiesToDelete = new List<long>();
            foreach (var study in cachedContainer.Studies)
            {
                bool studyDeleted = !Container.ContainsStudy(study.Key);
                if (!studyDeleted)
                {
                    continue;
                }

                Debug.Log($"Study #{study.Key} will be removed from disk");
                studiesToDelete.Add(study.Key);
            }

            if (studiesToDelete.Count > 0)
            {
                SafeTaskRunner.Run(() =>
                {
                    studiesToDelete.ForEach(studyID =>
                    {
                        Directory.Delete(pathToStudyFolder(studyID), true);
                    });
                });
            }
        }

        /// <summary>
        /// A study's media list must be built in the checker before its download list, since
        /// PrepareDownloadList and the obsolete-file sweep ask the checker which files the study
        /// uses. Each id goes into updatingStudies before its download starts, so its callback has
        /// an entry to remove.
        /// </summary>
        private void UpdateStudiesContent()
        {
            foreach (var study in Container.Studies)
            {
                studyContentChecker.CreateMediaListByParsingStudyFromDLCs(study.Value);

                updatingStudies.TryAdd(study.Key, true);

                if (!cachedContainer.ContainsStudy(study.Key))
                {
                    DownloadContentForNewStudy(study.Key);
                }
                else
                {
                    TryUpdateStudyContent(study.Key, study.Value);
                }
            }
        }

        private void DownloadContentForNewStudy(long studyID)
        {
            Debug.Log($"Loading content for new study {studyID}");
            DownloadContentForStudy(studyID);
        }

        /// <summary>
        /// Studies that already existed get the same download as new ones, followed by a sweep for
        /// files no block references any more.
        /// </summary>
        private void TryUpdateStudyContent(long studyID, StudyResponseData studyFromServer)
        {
            if (!cachedContainer.ContainsStudy(studyID))
            {
                Debug.LogError($"Study {studyID} was not found in cached container");
            }

            DownloadContentForStudy(studyID);

            TryRemoveObsoleteContentFromStudy(studyID);
        }

        /// <summary>
        /// Files are matched on their name without extension. If a block references "clip.mp4", a
        /// stored "clip.bytes" is kept. Files ending in .meta are always skipped, and each deletion
        /// runs in its own SafeTaskRunner.Run call.
        /// </summary>
        private void TryRemoveObsoleteContentFromStudy(long studyID)
        {
            if (!Directory.Exists(pathToStudyFolder(studyID)))
                return;

            var files = Directory.GetFiles(pathToStudyFolder(studyID));
            foreach (var file in files)
            {
                if (file.EndsWith(".meta"))
                    continue;

                string fileName = System.IO.Path.GetFileName(file);
                if (studyContentChecker.IsFileNeededForStudy(fileName, studyID))
                    continue;

                Debug.Log($"Deleting obsolete file {file} from study folder #{studyID}");
                SafeTaskRunner.Run(() =>
                {
                    File.Delete(file);
                });
            }
        }

        /// <summary>
        /// The callback given to DownloadResources is the only route by which this study reaches
        /// OnStudyUpdated.
        /// </summary>
        private void DownloadContentForStudy(long studyID)
        {
            List<Pair> pairs = studyContentChecker.GetResourcePairsForStudy(studyID);
            var downloadList = PrepareDownloadList(pairs, studyID);
            PictureRepository.Instance.DownloadResources(downloadList, 10, () =>
            {
                OnStudyUpdated(studyID);
            });
        }

        private void OnStudyUpdated(long studyID)
        {
            // Once removing this id leaves the set empty, this was the last outstanding study, so
            // the whole DLC is marked updated.
            updatingStudies.TryRemove(studyID, out bool _);

            if (updatingStudies.IsEmpty)
            {
                SetUpdated();
            }
        }

        public bool IsStudyContentCheckerEqualsTo(StudyContentChecker other)
        {
            // Calls Equals on other, so other must not be null.
            return other.Equals(studyContentChecker);
        }
    }
}
