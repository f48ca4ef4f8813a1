/*
 * Singleton that reads and writes JSON text files for persistables. Save writes on a background
 * task under one static lock, so only one write runs at a time. The load methods read the file
 * synchronously as UTF-8 and pass the text straight to the callback.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;
using System.Security.Policy;

public class JSONRepository : MonoBehaviour
{
    public static JSONRepository Instance { get; protected set; }
    private static readonly object locker = new object();
    
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        } 
        else if (PreloaderContent.outOfAccount)
        {
            Instance = this;
        } 
        else
        {
            Destroy(gameObject);
        }
    }

    public void ManualAwake()
    {
        Awake();
    }

    public void Save(string json, string _path, TextAsset asset)
    {
        var path = _path;
        SafeTaskRunner.Run(() =>
        {
            lock (locker)
            {
                // The shared lock serialises writes across all instances.
                File.WriteAllText(path, json);
            }
        });
    }

    public void Load(string _path, TextAsset asset, Action<string> callback)
    {
        var path = _path;
        
        // Exceptions from reading the file propagate to the caller, and the callback runs on the
        // calling thread.
        callback(File.ReadAllText(path, Encoding.UTF8));
    }

    /// <summary>
    /// Static variant that needs no instance.
    /// </summary>
    public static void LoadFromPath(string _path, Action<string> callback)
    {
        callback(File.ReadAllText(_path, Encoding.UTF8));
    }
}
