/*
 * Syncs measurement archives with the server. Once authorized, it fetches the map of remote keys
 * to values, downloads the Saved-bucket archives that have no local database file into the
 * databases folder, then unzips and deletes them. For reports, it downloads the requested
 * Reported-bucket entries under the saved reports path. Uploads zip a measurement file on the
 * thread pool, send it to a bucket through StudyMediaManager and then delete the local archive.
 * Every remote key and every zip entry is checked to resolve inside its base folder before
 * anything is written there.
 */
using System;
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.CL.Database;
using Assets.Scripts.CL.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL {
    public class MeasurementsController : MonoBehaviour {
        private const string GET_MY_MEASUREMENTS_URL = "/game/studies/measurements/my";
        public const string ZIP_EXTENSION = ".zip";
        /// <summary>
        /// Remote keys begin with a bucket name and a slash, for example "Saved/..." or
        /// "Reported/...".
        /// </summary>
        private const string SAVED_BUCKET = "Saved";
        private const string REPORTED_BUCKET = "Reported";
        
        private string getMeasurementsUrl => GET_MY_MEASUREMENTS_URL;

        public static MeasurementsController Instance { get; private set; }
        
        /// <summary>
        /// The first instance is kept. A later one replaces it when PreloaderContent.outOfAccount
        /// is true; otherwise the later one destroys its own object.
        /// </summary>
        private void Awake() {
            if (Instance == null) {
                Instance = this;
            } else {
                if (PreloaderContent.outOfAccount) {
                    Instance = this;
                }
                else {
                    Destroy(gameObject);
                }
            }
        }

        private void Start() {
            // Fetches now if already authorized; otherwise it waits for the authorization event.
            if (Authorization.AuthorizationController.Instance.IsAuthorized) {
                GetAllMissingMeasurements();
            }
            else {
                Authorization.AuthorizationController.Instance.AuthorizeCompleted += GetAllMissingMeasurements;
            }
        }

        /// <summary>
        /// Builds the key from the saved reports path, the student ID and the measurement ID; for
        /// example, student 7 and "m1" give "{PATH_TO_SAVED_REPORTS}7/m1". A path is returned only
        /// if that file exists.
        /// </summary>
        public (bool, string) CheckMeasurement(string id, long studentID) {
            var dbKey = $"{Reporter.PATH_TO_SAVED_REPORTS}{studentID}/{id}";
            var path = DataRepository.Instance.GetMeasurementFilenameWithExtension(dbKey);
            return File.Exists(path) ? (true, path) : (false, "");
        }

        public void GetMissingMeasurementsForReport(List<string> measurementsToDownload, Action callbackOnFullDownload, string dirName) {
            Debug.Log("Getting remote measurement list");
            // The raw body is deserialized into a key-to-value dictionary and wrapped as an ok
            // response, so the callback reads the map from resp.data.
            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<BaseResponse<Dictionary<string, string>>>(
                    getMeasurementsUrl,
                    Statistics.HttpMethod.GET,
                    (BaseResponse<Dictionary<string, string>> resp) => {
                            // Any exception is logged and not rethrown, so callbackOnFullDownload
                            // is never reached in that case.
                            try {
                                var parsedPairs = resp.data;
                                var objectsToDownload = GetMissingPairToDownloadForReport(measurementsToDownload, parsedPairs, dirName);
                                PictureRepository.Instance.DownloadResources(objectsToDownload, 3, callbackOnFullDownload);
                            } catch (Exception e) {
                                Debug.LogError(e);
                            }
                        }
                ),
                resp => {
                    var body = JsonConvert.DeserializeObject<Dictionary<string, string>>(resp);
                    return BaseResponse<Dictionary<string, string>>.WrapOk(body);
                }
            );
        }

        private List<Pair> GetMissingPairToDownloadForReport(List<string> measurementsToDownload, Dictionary<string, string> parsedPairs, string dirName) {
            var measurementsToDownloadList = new List<Pair>();
            // Only keys in the Reported bucket are considered.
            var correctPairs = parsedPairs
                .Where(pair => pair.Key.StartsWith(REPORTED_BUCKET))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            foreach (var measurement in measurementsToDownload) {
                // Matched by substring; dirName "7" and measurement "m1" pick the first key that
                // contains "7/m1", such as "Reported/7/m1.zip".
                var measurementIdByStudent = dirName + "/" + measurement;
                var key = correctPairs.Keys.FirstOrDefault(candidateKey => candidateKey.Contains(measurementIdByStudent));
                // A missing match stops the whole loop, so the measurements before it are still
                // returned and the ones after it are dropped.
                if (string.IsNullOrEmpty(key)) {
                    Debug.LogError("something definitely went wrong");
                    break;
                }

                // The student's folder is created before the path check below.
                var filePath = Reporter.PATH_TO_SAVED_REPORTS + dirName;
                if (!Directory.Exists(filePath)) {
                    Directory.CreateDirectory(filePath);
                }
                
                // For example, "Reported/7/m1.zip" becomes PATH_TO_SAVED_REPORTS + "7/m1.zip".
                var path = Reporter.PATH_TO_SAVED_REPORTS + RemoveBucketName(key, REPORTED_BUCKET);
                if (!IsInsideDirectory(Reporter.PATH_TO_SAVED_REPORTS, path)) {
                    Debug.LogError("Skipping measurement with invalid path: " + key);
                    continue;
                }
                // The value is looked up with the original key, which still holds the bucket
                // prefix.
                measurementsToDownloadList.Add(new Pair(path, parsedPairs[key]));
            }

            return measurementsToDownloadList;
        }
        
        private void GetAllMissingMeasurements() {
            Debug.Log("Getting remote measurement list");
            Statistics.statistics.SendInThreadPoolWithCustomParsing(
                new Statistics.ApiCall<BaseResponse<Dictionary<string, string>>>(
                    getMeasurementsUrl,
                    Statistics.HttpMethod.GET,
                    (BaseResponse<Dictionary<string, string>> resp) => {
                        try {
                            var parsedPairs = resp.data;

                            var objectsToDownload = new List<Pair>();
                            var pendingMeasurementsDirectory = DataRepository.Instance.GetDatabasesFolder();
                            // Lists every local file with the database extension, subfolders
                            // included, to decide which archives are missing.
                            var dbPaths = Directory.GetFiles(pendingMeasurementsDirectory, "*" + DataRepository.Instance.GetFileExtension(), SearchOption.AllDirectories);
                            var extension = DataRepository.Instance.GetFileExtension();
                            foreach (KeyValuePair<string, string> pair in parsedPairs) {
                                if (pair.Key.StartsWith(SAVED_BUCKET)) {
                                    var key = RemoveBucketName(pair.Key, SAVED_BUCKET);
                                    // For key "12/abc_3.zip", the measurement name is "12/abc_3"
                                    // and the general database name is "12/abc" plus the
                                    // extension; a local path that contains either one counts as
                                    // present.
                                    var measurementDbName = key.Split('.')[0];
                                    var generalDbName = key.Split('_')[0] + extension;
                                    // Forward slashes in the names become backslashes before the
                                    // substring test against local paths.
                                    var isPathsContainsMeasurement = dbPaths.Any(path => path.Contains(measurementDbName.Replace('/', '\\')) || path.Contains(generalDbName.Replace('/', '\\')));
                                    if (!isPathsContainsMeasurement) {
                                        var filePath = pendingMeasurementsDirectory + "/" + key;
                                        if (!IsInsideDirectory(pendingMeasurementsDirectory, filePath)) {
                                            Debug.LogError("Skipping measurement with invalid path: " + pair.Key);
                                            continue;
                                        }
                                        // The first segment names the pupil's folder, which must
                                        // exist before the download writes into it.
                                        if (key.Contains('/')) {
                                            var pupilDatabaseID = key.Split('/')[0];
                                            var measurementDirectoryPath = pendingMeasurementsDirectory + "/" + pupilDatabaseID;
                                            if (!Directory.Exists(measurementDirectoryPath)) {
                                                Directory.CreateDirectory(measurementDirectoryPath);
                                            }
                                        }
                                        objectsToDownload.Add(new Pair(filePath, pair.Value));
                                    }
                                }
                            }

                            // With nothing missing, neither the download nor the unzip runs.
                            if (objectsToDownload.Count == 0) {
                                return;
                            }

                            // The archive paths are captured now so the unzip step runs only after
                            // every download has finished.
                            var pathsToDownload = objectsToDownload.Select(pair => RemoveBucketName(pair.Key, SAVED_BUCKET)).ToList();
                            PictureRepository.Instance.DownloadResources(objectsToDownload, 3, () => {
                                    UnzipAndRemoveZippedMeasurements(pathsToDownload);
                                }
                            );
                        } catch (Exception e) {
                            Debug.LogError(e);
                        }
                    }
                ),
                resp => {
                    var body = JsonConvert.DeserializeObject<Dictionary<string, string>>(resp);
                    return BaseResponse<Dictionary<string, string>>.WrapOk(body);
                }
            );
        }

        /// <summary>
        /// Replace removes every occurrence of the bucket name and slash, not just the leading one.
        /// </summary>
        private string RemoveBucketName(string source, string bucketName) {
            return source.Replace(bucketName + "/", string.Empty);
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets a trailing separator so that "/a/bc"
        /// does not count as inside "/a/b". The comparison ignores case, an empty path means the
        /// current folder, and the base folder itself does not count as inside.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path) {
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        private void UnzipAndRemoveZippedMeasurements(List<string> paths) {
            Debug.Log("Unzipping measurements");
            foreach (var path in paths) {
                using (var zip = ZipFile.Read(path)) {
                    // Entries are extracted next to the archive, and any entry that would resolve
                    // outside that folder is skipped.
                    var outputDirectory = Path.GetDirectoryName(path);
                    var extractDirectory = string.IsNullOrEmpty(outputDirectory) ? "." : outputDirectory;
                    foreach (var entry in zip.Entries) {
                        if (!IsInsideDirectory(extractDirectory, Path.Combine(extractDirectory, entry.FileName))) {
                            Debug.LogError("Skipping archive entry with invalid path: " + entry.FileName);
                            continue;
                        }
                        entry.Extract(outputDirectory);
                    }
                }
                // The archive is deleted after extraction, whether or not entries were skipped.
                File.Delete(path);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or catch its errors. Zipping runs on the thread
        /// pool and sets filePath through the out parameter before the upload starts.
        /// </summary>
        public async void UploadMeasurementAsSaved(string sessionID, string measurementID, long studentID, Action successCallback) {
            string filePath = "";
            await Task.Run(() => {
                    CreateZippedMeasurementFile(sessionID, measurementID, out filePath);
                }
            );
            
            await StudyMediaManager.Instance.UploadMeasurement(filePath, studentID, SAVED_BUCKET, successCallback);
            // Runs once the upload task has completed.
            File.Delete(filePath);
        }

        public async void UploadMeasurementForReport(string path, long studentID, Action callback) {
            string filePath = "";
            await Task.Run(() => {
                    // Passing true deletes the original file once it is zipped.
                    CreateZippedMeasurementFile(path, true, out filePath);
            });
            
            await StudyMediaManager.Instance.UploadMeasurement(filePath, studentID, REPORTED_BUCKET, () => {
                Debug.LogError("uploaded measurement successfully");
                callback?.Invoke();
            });
            File.Delete(filePath);
        }

        private void CreateZippedMeasurementFile(string sessionID, string measurementID, out string archivePath) {
            var (originalPath, dbFullEntityName, isDraft) = DataRepository.Instance.CreateMeasurementFile(sessionID, measurementID);
            
            var measurementDirectory = Path.GetDirectoryName(originalPath);
            // Archive path is folder, then entity name with the extension appended.
            archivePath = measurementDirectory + "/" + dbFullEntityName + ZIP_EXTENSION;

            // The original is deleted only when the measurement is not a draft.
            CreateZippedMeasurementFile(originalPath, archivePath, !isDraft);
        }

        /// <summary>
        /// For example, "/d/abc.v2.db" gives "/d/abc.zip".
        /// </summary>
        private void CreateZippedMeasurementFile(string originalPath, bool deleteOriginal, out string archivePath) {
            // Cuts the file name at its first '.'; dots in folder names are kept.
            archivePath = Path.Combine(Path.GetDirectoryName(originalPath) ?? "", Path.GetFileName(originalPath).Split('.')[0] + ZIP_EXTENSION);
            CreateZippedMeasurementFile(originalPath, archivePath, deleteOriginal);
        }

        private void CreateZippedMeasurementFile(string originalPath, string archivePath, bool deleteOriginal) {
            using (ZipFile zip = new ZipFile(archivePath)) {
                // The file is stored at the archive's root, without its folders.
                zip.AddFile(originalPath, "");
                zip.Save();
            }

            if (deleteOriginal) {
                File.Delete(originalPath);
            }
        }
    }
}
