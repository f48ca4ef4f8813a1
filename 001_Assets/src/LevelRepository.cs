using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The balloon levels (terrain and the objects placed on it), cached as levels.json under
/// persistentDataPath, refreshed from the server with the other content.
/// </summary>
public class LevelRepository : Persistable
{
    public static LevelRepository Instance { get; private set; }

    [SerializeField]
    private TextAsset _textAsset;

    private LevelContainer container = new LevelContainer(new List<LevelData>());

    private const string PATH = "levels.json";
    private const string BASE_URL = "/game/quests/levels/";

    public override string Path => System.IO.Path.Combine(Application.persistentDataPath, PATH);
    public override string Url => BASE_URL;
    public override TextAsset TextAsset => _textAsset;
    public override MongoDbData PersistentData => container;

    private void Awake()
    {
        if (Instance == null || PreloaderContent.outOfAccount)
        {
            Instance = this;
            Load();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public override void Parse(string json)
    {
        base.Parse(json);
        var parsed = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<LevelContainer>(json);
        container = parsed?.items != null ? parsed : new LevelContainer(new List<LevelData>());
    }

    public override void SetJson()
    {
        _json = JsonUtility.ToJson(container);
    }

    /// <summary>
    /// Null when no level has the id.
    /// </summary>
    public LevelData GetLevelData(string id)
    {
        return container.GetLevelData(id);
    }
}
