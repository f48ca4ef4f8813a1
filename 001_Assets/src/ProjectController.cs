/*
 * Persistable for one project-list id. It keeps a ProjectsContainer parsed from the built-in
 * asset, a saved file under projects, or the server at BASE_URL plus the id, and answers which
 * project is current.
 */
using System.IO;
using UnityEngine;

public class ProjectController : NamedPersistable
{
    public static readonly string BASE_URL = "/game/quests/projects/";
    private readonly string PATH_WIN = "\\projects\\projects_";
    private readonly string PATH_LIN = "/projects/projects_";
    private readonly string FOLDER_WIN = "\\projects\\";
    private readonly string FOLDER_LIN = "/projects/";

    ProjectsContainer _persistentData;
    
    [SerializeField]
    TextAsset _textAsset;

    [SerializeField]
    string id;

    private string _externalPath;

    public override string Id => id;

    private void Start()
    {
        Load();
    }

    public override void Parse(string json)
    {
        base.Parse(json);
        _persistentData = JsonUtility.FromJson<ProjectsContainer>(json);
    }

    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;
    public override void SetJson() => Json = JsonUtility.ToJson(_persistentData);
    public override MongoDbData PersistentData => _persistentData;
    public override string Url => BASE_URL + id;

    private string GeneralPath
    {
        get { return Application.persistentDataPath + FOLDER_LIN; }
    }

    private void Awake()
    {
        if (!Directory.Exists(GeneralPath))
        {
            Directory.CreateDirectory(GeneralPath);
        }
        // Example: id "p" gives persistentDataPath + "/projects/projects_p" + JSON_EXTENSION.
        _externalPath = Application.persistentDataPath + PATH_LIN + id + JSON_EXTENSION;
    }

    /// <summary>
    /// Returns null until data has been parsed; otherwise passes the completed-project count and
    /// the stage to ProjectsContainer.
    /// </summary>
    public ProjectData GetCurrentProject(int completedProjects, int stage)
    {
        return _persistentData?.GetCurrentProject(completedProjects, stage);
    }
}
