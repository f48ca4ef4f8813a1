using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The balloon maps of one quest line (by id), each with its levels, cached under level_maps and
/// refreshed from the server like the stages of the line. Maps keeps the maps' order.
/// </summary>
public class LevelMapRepository : NamedPersistable
{
    public static readonly string BASE_URL = "/game/quests/maps/";

    [SerializeField]
    private TextAsset _textAsset;

    [SerializeField]
    private string id;

    private LevelMapContainer container = new LevelMapContainer(new List<LevelMapData>());

    private readonly string MAPS_PATH_WIN = "\\level_maps\\";
    private string _externalPath;

    public Dictionary<string, LevelMapData> LevelsData { get; private set; } = new Dictionary<string, LevelMapData>();

    public List<string> Maps { get; private set; } = new List<string>();

    public override string Id => id;
    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;
    public override MongoDbData PersistentData => container;
    public override string Url => BASE_URL + id;

    private void Awake()
    {
        Directory.CreateDirectory(Application.persistentDataPath + MAPS_PATH_WIN);
        _externalPath = Application.persistentDataPath + MAPS_PATH_WIN + id + JSON_EXTENSION;
    }

    public override void Parse(string json)
    {
        base.Parse(json);
        container = JsonUtility.FromJson<LevelMapContainer>(json) ?? new LevelMapContainer(new List<LevelMapData>());
        LevelsData = container.Levels;
        Maps = container.items.Select(map => map._id).ToList();
    }

    public override void SetJson()
    {
        _json = JsonUtility.ToJson(container);
    }
}
