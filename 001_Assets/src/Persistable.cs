using System.Collections;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A repository kept as one JSON file under persistentDataPath and refreshed from the game
/// server. Load reads the file (the bundled TextAsset while there is none), DownLoad fetches Url,
/// Save writes Json. IsUpdated turns true once a download has been handled.
/// </summary>
public abstract class Persistable : MonoBehaviour
{
    public const string JSON_EXTENSION = ".json";

    /// <summary>
    /// A download not handled within this time no longer holds the loading gate.
    /// </summary>
    private const float LONG_DOWNLOAD_SECONDS = 60f;

    protected string _json;

    public virtual string Json
    {
        get => _json;
        set => _json = value;
    }

    public abstract string Path { get; }
    public abstract string Url { get; }
    public abstract TextAsset TextAsset { get; }
    /// <summary>
    /// The repository's data as a versioned record, when it keeps one.
    /// </summary>
    public virtual MongoDbData PersistentData => null;

    public virtual bool IsUpdated { get; protected set; }

    /// <summary>
    /// Rebuilds Json from the repository's data; a repository that keeps its data as Json leaves it.
    /// </summary>
    public virtual void SetJson()
    {
    }

    public virtual void Parse(string json)
    {
        _json = json;
    }

    public virtual void Load()
    {
        if (!string.IsNullOrEmpty(Path) && File.Exists(Path))
        {
            Parse(File.ReadAllText(Path, Encoding.UTF8));
        }
        else
        {
            Parse(TextAsset != null ? TextAsset.text : "");
        }
    }

    /// <summary>
    /// Fetches Url; a valid answer replaces the data and is saved. A failed request keeps the local
    /// data. Either way the repository counts as updated.
    /// </summary>
    public virtual void DownLoad()
    {
        PreventLongDownLoad();
        Statistics.statistics.SendInThreadPoolWithCustomParsing(
            new Statistics.ApiCall<BaseResponse<string>>(Url, Statistics.HttpMethod.GET, response =>
            {
                Parse(response.data);
                SaveObject();
                SetUpdated();
                AfterDownload();
            }, (response, status) =>
            {
                Debug.LogError(GetType().Name + " not downloaded, local data kept. Status: " + status);
                SetUpdated();
            }),
            resp => CheckData(resp) ? BaseResponse<string>.WrapOk(resp) : BaseResponse<string>.WrapNoOk(resp));
    }

    protected virtual void AfterDownload()
    {
    }

    public virtual void Save()
    {
        JSONRepository.Instance.Save(Json, Path, TextAsset);
    }

    public void SaveObject()
    {
        SetJson();
        Save();
    }

    /// <summary>
    /// Sets the stored content version to 0, so the next content update downloads it again.
    /// </summary>
    public virtual void ResetVersion()
    {
        if (PersistentData != null)
        {
            PersistentData.version = 0;
        }
        SetJson();
    }

    protected void SetUpdated()
    {
        IsUpdated = true;
        if (ContentVersionController.Instance != null)
        {
            ContentVersionController.Instance.HasAllContentUpdated();
        }
    }

    protected void PreventLongDownLoad()
    {
        if (isActiveAndEnabled)
        {
            StartCoroutine(WaitLongDownLoad());
        }
    }

    private IEnumerator WaitLongDownLoad()
    {
        yield return new WaitForSecondsRealtime(LONG_DOWNLOAD_SECONDS);
        if (!IsUpdated)
        {
            Debug.LogError(GetType().Name + " download takes too long, local data kept");
            SetUpdated();
        }
    }

    /// <summary>
    /// True for a JSON body that is not an error envelope (a "value" other than "ok").
    /// </summary>
    protected bool CheckData(string json)
    {
        if (ResponseParser.ResponseNullOrEmpty(json))
        {
            return false;
        }

        try
        {
            var token = JToken.Parse(json);
            return !(token is JObject jObject && jObject.TryGetValue("value", out var value)
                                               && value.Type == JTokenType.String
                                               && (string)value != ResponseParser.SERVER_RETURN_OK);
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
