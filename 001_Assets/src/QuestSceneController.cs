/*
 * Loads, checks and serves one quest scene as a persistable JSON resource. Parse reads the main
 * scene, and DownLoadEditorScene fetches a separate editor variant from the same base URL with an
 * editor suffix. SetActualSceneData points the sceneData delegate at one of the two according to
 * the editor setting, and SceneData and SetQuestState read through it. Awake builds the local file
 * path that Path returns, so it must run before Path is used. Test throws on empty or repeated ids
 * and on unresolvable quest types in a JSON scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Quests;
using Newtonsoft.Json;
using static Statistics;
using UnityEngine;

public class QuestSceneController : NamedPersistable
{
    [SerializeField]
    private TextAsset _textAsset;

    [SerializeField]
    private string id;

    public bool daily;
    
    public const string QuesteSceneSubDirWin = @"\quest_scenes\";
    public const string QuesteSceneSubDirLin = @"/quest_scenes/";
    public const string BASE_URL = "/game/quests/scenes/";
    private const string EDITOR_SUFFIX = "_editor";

    private string _externalPath;
    /// <summary>
    /// Assigned only by SetActualSceneData; reading SceneData before that calls a null delegate.
    /// </summary>
    protected Func<QuestSceneData> sceneData;

    private QuestSceneData mainSceneData;
    private QuestSceneData editorSceneData;
    
    public QuestSceneData SceneData => sceneData();

    public QuestSceneState State { get; private set; }

    /// <summary>
    /// Derives the state from whichever scene the delegate selects plus the saved game data, so it
    /// must follow SetActualSceneData.
    /// </summary>
    public void SetQuestState()
    {
        State = SceneData.GetState(SaveController.Instance.GetGameDataFromSave);
    }

    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;
    public override string Id => id;

    public override void Parse(string json)
    {
        base.Parse(json);
        // Only the main scene comes from this JSON; the editor scene arrives separately through
        // LoadEditorScene.
        mainSceneData = JsonUtility.FromJson<QuestSceneData>(json);

        SetActualSceneData();
    }

    public override void SetJson()
    {
        // Only the main scene is serialized, so the editor scene is never written through this
        // path.
        _json = JsonUtility.ToJson(mainSceneData);
    }

    public override MongoDbData PersistentData => mainSceneData;

    public override string Url => BASE_URL + id;
    
    /// <summary>
    /// For example, id "forest" gives "/game/quests/scenes/forest_editor".
    /// </summary>
    private string editorUrl => BASE_URL + id + EDITOR_SUFFIX;

    private string GeneralPath
    {
        // Folder under the persistent data path built with the backslash-separated subdirectory
        // constant.
        get { return Application.persistentDataPath + QuesteSceneSubDirWin; }
    }

    public void Awake()
    {
        if (!Directory.Exists(GeneralPath))
        {
            Directory.CreateDirectory(GeneralPath);
        }
            
        // The file name is the id followed by JSON_EXTENSION inside the folder created above.
        _externalPath = Application.persistentDataPath + QuesteSceneSubDirWin + id + JSON_EXTENSION;
    }


    public override void Test(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            throw new EmptyJsonException();
        }

        var scene = JsonUtility.FromJson<QuestSceneData>(json);

        // Item ids and NPC ids share this one set, so an NPC may not reuse an item id or another
        // NPC's id.
        var allIds = new HashSet<string>();
        foreach (var item in scene.items)
        {
            if (string.IsNullOrEmpty(item._id))
            {
                throw new EmptyIdException(scene._id);
            }

            if (allIds.Contains(item._id))
            {
                throw new DuplicatedIdException(item._id);
            }

            allIds.Add(item._id);
        }

        foreach (var npcData in scene.npcs)
        {
            if (string.IsNullOrEmpty(npcData._id))
            {
                throw new EmptyIdException(scene._id);
            }

            if (allIds.Contains(npcData._id))
            {
                throw new DuplicatedIdException(npcData._id);
            }

            allIds.Add(npcData._id);
            
            // Quest ids are checked only within each NPC, so two NPCs may hold quests with the
            // same id.
            var uniqueIds = new HashSet<string>();

            foreach (var quest in npcData.quests)
            {
                // The type name is resolved against the assembly that defines the quest object's
                // class; a missing or non-class result fails with the type name plus "Quest".
                var questType = Quest.GetQuestType(quest.GetType().Assembly, quest.type);
                
                if (string.IsNullOrEmpty(quest._id))
                {
                    throw new EmptyIdException(npcData._id);
                }

                if (questType == null || !questType.IsClass)
                {
                    throw new BadQuestTypeException(quest.type + "Quest");
                }

                if (uniqueIds.Contains(quest._id))
                {
                    throw new DuplicatedIdException(quest._id);
                }

                uniqueIds.Add(quest._id);
            }
        }
    }

    public void DownLoadEditorScene()
    {  
        // The parser wraps the response as OK only when CheckData accepts it, otherwise as not OK
        // with null data; LoadEditorScene is the callback.
        statistics.SendInThreadPoolWithCustomParsing<BaseResponse<QuestSceneData>>(
            new ApiCall<BaseResponse<QuestSceneData>>(editorUrl, HttpMethod.GET, LoadEditorScene),
            (resp) => CheckData(resp) ? BaseResponse<QuestSceneData>.WrapOk(JsonUtility.FromJson<QuestSceneData>(resp)) : BaseResponse<QuestSceneData>.WrapNoOk(null)
        );
    }

    public void SetActualSceneData()
    {
        // The lambdas read the fields when called, so with the editor setting on, SceneData
        // returns null until an editor scene has loaded.
        if (SettingsController.Instance.WorkingWithEditorScene)
        {
            sceneData = () => editorSceneData;
        }
        else
        {
            sceneData = () => mainSceneData;
        }
    }

    private void LoadEditorScene(BaseResponse<QuestSceneData> json)
    {
        editorSceneData = json.data;
        // Re-selects so the delegate follows the current editor setting once the editor data is
        // present.
        SetActualSceneData();
    }
}
