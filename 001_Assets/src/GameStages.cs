/*
 * Persistable that holds the game stage definitions for one stage-set id. They come from a
 * built-in asset, a saved file under game_stages, or the server at BASE_URL plus the id. Parse
 * fills Container, and StartStage turns the open quests of a stage into fresh progress entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;


public class GameStages : NamedPersistable
{
    public static readonly string BASE_URL = "/game/quests/stages/";

    [SerializeField]
    private TextAsset _textAsset;
    
    [SerializeField]
    private string id;

    public GameStageContainer Container { get; private set; }
    public override string Id => id;

    private readonly string STAGE_PATH_WIN = "\\game_stages\\";
    private readonly string STAGE_PATH_LIN = "/game_stages/";
    private string _externalPath;

    private string GeneralPath
    {
        get { return Application.persistentDataPath + STAGE_PATH_LIN; }
    }

    private void Awake()
    {
        if (!Directory.Exists(GeneralPath))
        {
            Directory.CreateDirectory(GeneralPath);
        }
        // Example: id "a" gives persistentDataPath + "/game_stages/a" + JSON_EXTENSION.
        _externalPath = Application.persistentDataPath + STAGE_PATH_LIN + id + JSON_EXTENSION;;
    }

    /// <summary>
    /// Returns an empty list when the save already has any quests. Otherwise it returns one new
    /// progress entry per open quest id. Throws when the stage number is not in the dictionary.
    /// </summary>
    public List<QuestProgressData> StartStage(int stage)
    {
        GameStageData data = Container.GameStages[stage];
        return SaveController.Instance.GetGameDataFromSave.quests.Count > 0
            ? new List<QuestProgressData>()
            : data.openQuests.Select(questId => new QuestProgressData(questId)).ToList();
    }
    
    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;

    public override void Parse(string json)
    {
        base.Parse(json);
        Container = JsonUtility.FromJson<GameStageContainer>(json);
    }

    public override void SetJson()
    {
        _json = JsonUtility.ToJson(Container);
    }

    public override MongoDbData PersistentData => Container;
    public override string Url => BASE_URL + id;
}
