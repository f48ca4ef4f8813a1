/*
 * Saves and loads GameData as JSON by id, using the EncodedPersistable base for encoding and
 * JSONRepository for file access. Each call first stores the id and data in fields, because Path,
 * SetJson and Parse read those fields rather than parameters. Saves report true or false to the
 * callback, and loads report the parsed data or null. Awake sets the shared Instance and creates
 * the external saves folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;

public class SaveManager : EncodedPersistable
{
    private string _externalPath;
    private GameData _gameData;
    private string _id;
    
    private const string RESOURCE_PATH = "/Resources/saves/";
    private const string BASE_PATH_WIN = "\\saves\\";
    private const string BASE_PATH_LIN = "/saves/";
    private const string SUB_PATH = "saves/";
    private const string EXTENSSION = ".json";

    public static SaveManager Instance { get; protected set; }
    
    public void Save(string id, GameData gameData, System.Action<bool> callback)
    {
        _id = id;
        _gameData = gameData;
        // SetJson turns _gameData into _json before Save runs; any exception is reported as
        // callback(false).
        SetJson();
        
        try
        {
            Save();
            callback(true);
        }
        catch (Exception e)
        {
            callback(false);
        }
    }
    
    public void SaveExternal(string id, GameData gameData, System.Action<bool> callback)
    {
        _id = id;
        _gameData = gameData;
        SetJson();
        
        try
        {
            JSONRepository.Instance.Save(EncodedJson, _externalPath + _id + EXTENSSION, TextAsset);
            callback(true);
        }
        catch (Exception e)
        {
            callback(false);
        }
    }

    public void Load(string id, System.Action<GameData> callback)
    {
        _id = id;
        
        try
        {
            Load();
            // Parse catches its own errors and sets _gameData to null, so bad JSON yields null
            // rather than an exception.
            callback(_gameData);
        }
        catch (Exception e)
        {
            callback(null);
        }
    }

    public void LoadExternal(string id, System.Action<GameData> callback)
    {
        _id = id;
        try
        {
            Load(_externalPath + _id + EXTENSSION);
            callback(_gameData);
        }
        catch (Exception e)
        {
            callback(null);
        }
    }
    
    public void LoadInternal(string id, System.Action<GameData> callback)
    {
        _id = id;
        
        try
        {
            // Resources paths leave out the extension, so id comes without .json. A missing asset
            // leaves textAsset null, and the resulting exception is reported as callback(null).
            TextAsset textAsset = Resources.Load(SUB_PATH + id) as TextAsset;
            Parse(textAsset.text);
            callback(_gameData);
        }
        catch (Exception e)
        {
            callback(null);
        }
    }
    
    public void Load(string path)
    {
        JSONRepository.Instance.Load(path, null, Parse);
    }

    /// <summary>
    /// Path is built from _id, so Load(id, callback) sets _id before calling this.
    /// </summary>
    public override void Load() => Load(Path);

    private List<string> GetSaveFiles(string path)
    {
        try
        {
            var filesInfo = new DirectoryInfo(path).GetFiles();

            // The result keeps only names ending in .json, with the extension included; a missing
            // or unreadable folder gives an empty list.
            return filesInfo.Select(f => f.Name).Where(f => f.EndsWith(EXTENSSION)).ToList();
        }
        catch (Exception e)
        {
            return new List<string>();
        }
    }

    public List<string> InternalSaves => GetSaveFiles(InternalDir);
    public List<string> ExternalSaves => GetSaveFiles(_externalPath);
    
    /// <summary>
    /// With _id set to slot1, the path is the persistent data path plus /saves/slot1.json.
    /// </summary>
    public override string Path => _externalPath + _id + EXTENSSION;
    public string InternalDir => Application.dataPath + RESOURCE_PATH;

    public override TextAsset TextAsset => null;
    
    public override void SetJson()
    {
        _json = JsonUtility.ToJson(_gameData);
    }
    
    public override MongoDbData PersistentData { get; }
    public override string Url => null;

    public override void Parse(string json)
    {
        try
        {
            base.Parse(json);
            _gameData = JsonUtility.FromJson<GameData>(Json);
        }
        catch (Exception e)
        {
            Debug.Log(e);
            _gameData = null;
        }
    }

    private void Awake()
    {
        // Instance stays null for anything that reads it before this Awake runs.
        Instance = this;
        _externalPath = Application.persistentDataPath + BASE_PATH_LIN;
        Directory.CreateDirectory(_externalPath);
    }
}
