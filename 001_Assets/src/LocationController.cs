/*
 * A persistable location component: Awake makes sure the locations folder under
 * Application.persistentDataPath exists and builds this location's file path from _id. Start then
 * calls the inherited Load. Parse lets the base class handle the JSON first and then fills
 * LocationData from it through Unity's JsonUtility.
 */
using UnityEngine;
using System.IO;

using Newtonsoft.Json;

public class LocationController : NamedPersistable
{
    [SerializeField] private string _id;
    [SerializeField] private TextAsset _resourceText;

    private const string BASE_URL = "/game/course/location/";
    private const string LOCATIONS_PATH_WIN = @"\naurasha_labs\";
    private const string LOCATIONS_PATH_LIN = @"/naurasha_labs/";


    private DataContainer _locationData;

    /// <summary>
    /// Null until Awake runs, so Path is only meaningful from Start on.
    /// </summary>
    private string _externalPath;

    public override string Path
    {
        get
        {
            return _externalPath;
        }
    }
    public override string Id
    {
        get
        {
            return _id;
        }
    }
    public override string Url
    {
        get
        {
            return BASE_URL + _id;
        }
    }

    private string GeneralPath
    {
        get
        {
            return Application.persistentDataPath + LOCATIONS_PATH_LIN;
        }
    }
    public override TextAsset TextAsset
    {
        get
        {
            return _resourceText;
        }
    }
    public DataContainer LocationData
    {
        get
        {
            return _locationData;
        }
    }

    private void Awake()
    {
        if (!Directory.Exists(GeneralPath))
        {
            Directory.CreateDirectory(GeneralPath);
        }
        _externalPath = Application.persistentDataPath + LOCATIONS_PATH_LIN + _id + JSON_EXTENSION;
    }

    private void Start()
    {
        Load();
    }

    public override void Parse(string json)
    {
        // base.Parse runs first; LocationData is rebuilt from the same JSON on every call.
        base.Parse(json);
        _locationData = JsonUtility.FromJson<DataContainer>(json);
    }
}
