/*
 * Keeps a table of file paths, stored as JSON in the persistent data folder, and on load deletes
 * every listed path from disk and from the table. Awake chooses the singleton, sets the JSON path
 * and loads. Callers add or remove paths under a shared lock, Save writes the table on a
 * background task, and OnDestroy calls Save.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UniRx.Async;
using UnityEngine;

public class ValidationBrokenFiles : MonoBehaviour
{
    /// <summary>
    /// A later instance replaces this only when PreloaderContent.outOfAccount is true; otherwise
    /// the later one destroys its own GameObject.
    /// </summary>
    public static ValidationBrokenFiles Instance { get; protected set; }

    protected const string JSON_NAME = "/downloadable_files.json";
    /// <summary>
    /// Static, so every instance shares it; it guards the dictionary and the JSON write.
    /// </summary>
    private static readonly object locker = new object();

    private DownloadableFiles downloadableFiles;
    protected string jsonPath;

    private void Awake()
    {
        if (Instance == null || Instance == this)
        {
            Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                // Returning here skips setting the path and loading, so the duplicate never
                // touches the table.
                return;
            }
        }
        jsonPath = Application.persistentDataPath + JSON_NAME;
        Load();
    }
    public void ManualAwake()
    {
        // Reruns all of Awake: instance selection, load, and deletion of every listed file.
        Awake();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
    }

    // Сохраните при уничтожении объекта
    private void OnDestroy()
    {
        Save();
    }

    protected void Load()
    {
        if (File.Exists(jsonPath))
        {
            try
            {
                downloadableFiles = JsonConvert.DeserializeObject<DownloadableFiles>(File.ReadAllText(jsonPath));
                // Unreadable JSON and a missing files field both fall back to an empty table, and
                // the file on disk keeps its old content until the next Save.
                if (downloadableFiles?.files == null)
                    downloadableFiles = DownloadableFiles.GetEmpty();
            }
            catch (Exception)
            {
                downloadableFiles = DownloadableFiles.GetEmpty();
            }
        }
        else
        {
            downloadableFiles = DownloadableFiles.GetEmpty();
            // Writes the empty table right away so later loads find a file.
            File.WriteAllText(jsonPath, JsonConvert.SerializeObject(downloadableFiles));
        }

        // Runs after every load path, so any entry left from an earlier run is deleted.
        DeleteAllFailedDownloadingFiles();
    }

    // Сохраняем таблицу
    public void Save()
    {
        // Serializes on a thread-pool task while holding the lock, so additions or removals from
        // other threads cannot change the dictionary during the write.
        UniTask.Run(() =>
        {
            lock (locker)
            {
                File.WriteAllText(jsonPath, JsonConvert.SerializeObject(downloadableFiles));
                Debug.Log("Save validation files data");
            }
        });
    }

    /// <summary>
    /// Both add methods store length 0, and a repeated path stays a single entry.
    /// </summary>
    public void AddDownloadableSound(string filePath) { lock (locker) downloadableFiles.AddFile(filePath, 0); }
    public void AddDownloadableFile(string filePath) { lock (locker) downloadableFiles.AddFile(filePath, 0); }
    public void RemoveDownloadableFile(string filePath) { lock (locker) downloadableFiles.RemoveFile(filePath); }
    public bool ExistDownloadableFile(string filePath) { lock (locker) return downloadableFiles.files.ContainsKey(filePath); }

    public bool TryDeleteDownloadableFile(string filePath)
    {
        // The check and the deletion are separate steps, so true means the deletion was scheduled,
        // not that it has finished.
        if (ExistDownloadableFile(filePath))
        {
            DeleteDownloadableFile(filePath);
            return true;
        }
        return false;
    }

    public void DeleteDownloadableFile(string filePath)
    {
        // The disk work runs on a background task, so this returns before the file is gone.
        UniTask.Run(() =>
        {
            DeleteDownloadableFileInMainThread(filePath);
        });
    }

    public void DeleteDownloadableFileInMainThread(string filePath)
    {
        // Runs on the caller's thread. The path leaves the table only after the disk delete
        // succeeds, so after an IOException it stays listed and is tried again on the next load.
        try
        {
            if (File.Exists(filePath)) File.Delete(filePath);
            RemoveDownloadableFile(filePath);
        }
        catch (IOException)
        {
            Debug.LogError("Couldn't delete the broken file. File is busy with another process: " + filePath);
        }
    }

    private void DeleteAllFailedDownloadingFiles()
    {
        // The keys are copied first because removals from the dictionary may happen while the loop
        // is still running.
        foreach (var filePath in new List<string>(downloadableFiles.files.Keys))
        {
            DeleteDownloadableFile(filePath);
        }
    }
}
