/*
 * Loads the task description list as a singleton persistable, rebuilds its container from JSON and
 * hands it to the task editor. Awake picks the instance, builds the local file path under the
 * persistent data folder and registers itself with the content version controller for download.
 * Start then calls Load. SetJson and ResetVersion write the current container back into the stored
 * JSON.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class DescriptionController : Persistable
{
    [SerializeField]
    private TextAsset _textAsset;

    public const string PATH_WIN = "\\task-descriptions.json";
    public const string PATH_LIN = "/task-descriptions.json";
    /// <summary>
    /// Built once in Awake from Application.persistentDataPath and PATH_LIN, and returned by Path.
    /// </summary>
    private string _externalPath;

    public static DescriptionController Instance
    {
        get;
        private set;
    }

    public DescriptionContainer Container
    {
        get;
        private set;
    }

    public List<DescriptionData> Descriptions
    {
        get
        {
            // Stays null until a parse has produced a container, so callers must handle a null
            // list.
            return Container?.items;
        }
    }

    public override string Path
    {
        get
        {
            return _externalPath;
        }
    }

    public override TextAsset TextAsset
    {
        get
        {
            return _textAsset;
        }
    }

    public override void Parse(string json)
    {
        // The base parse runs first, then the container is rebuilt from the same JSON and handed to
        // the task editor's type list.
        base.Parse(json);
        Container = JsonUtility.FromJson<DescriptionContainer>(json);
        // The task editor may not exist yet, in which case the list is only kept here.
        if (TaskEditor.Instance != null)
        {
            TaskEditor.Instance.SetDescriptions(Descriptions);
        }
    }

    public override void SetJson()
    {
        // Serializes the live container, so edits made through Descriptions end up in the stored
        // JSON.
        _json = JsonUtility.ToJson(Container);
    }

    public override MongoDbData PersistentData
    {
        get
        {
            return Container;
        }
    }

    public override string Url
    {
        get 
        { 
            return URL; 
        }
    }

    public const string URL = "/game/course/desc";

    public override void ResetVersion()
    {
        SetJson();
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A later instance takes over only when PreloaderContent.outOfAccount is set.
            // Otherwise its GameObject is destroyed and it never registers for download or loads.
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }
        }

        _externalPath = Application.persistentDataPath + PATH_LIN;

        ContentVersionController.Instance.AddLinkingPersistablesForDownload(this);
    }

    private void Start()
    {
        Load();
    }
}
