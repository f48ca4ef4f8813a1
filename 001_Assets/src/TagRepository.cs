using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The content tags of every product, kept in tags.json and refreshed from the server: tag lists
/// by id, the decks of the build's products, the speech naming each deck and the tree of themes.
/// </summary>
public class TagRepository : Persistable
{
    public const string URL = "/game/course/tags";
    private const string PATH = "/tags.json";

    [SerializeField] private TextAsset _textAsset;

    private TagsObject _tags = new TagsObject();
    private Dictionary<string, TagData> tagsById = new Dictionary<string, TagData>();
    private ThemesTree themesTree;
    private string _externalPath;

    public static TagRepository Instance { get; private set; }

    /// <summary>
    /// Deck id to the speech id of its name, for every deck whose record names one.
    /// </summary>
    public Dictionary<string, string> DeckSounds { get; private set; } = new Dictionary<string, string>();

    /// <summary>
    /// DeckSounds limited to the decks the product filter lets through; all decks until it is set.
    /// </summary>
    public Dictionary<string, string> FilteredDeckSounds { get; private set; } = new Dictionary<string, string>();

    /// <summary>
    /// Built on first use after each parse, since it reads the tags.
    /// </summary>
    public ThemesTree ThemesTree => themesTree ??= new ThemesTree();

    public override string Path => _externalPath;
    public override string Url => URL;
    public override TextAsset TextAsset => _textAsset;
    public override MongoDbData PersistentData => _tags;

    private void Awake()
    {
        if (Instance == null || PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        _externalPath = Application.persistentDataPath + PATH;
    }

    private void Start()
    {
        Load();
    }

    public override void Parse(string json)
    {
        base.Parse(json);
        _tags = (string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<TagsObject>(json)) ?? new TagsObject();
        tagsById = new Dictionary<string, TagData>();
        foreach (var tag in _tags.items.Where(tag => tag != null && !string.IsNullOrEmpty(tag._id)))
        {
            tag.tags ??= new List<string>();
            tagsById[tag._id] = tag;
        }
        DeckSounds = tagsById.Values.Where(tag => !string.IsNullOrEmpty(tag.sound)).ToDictionary(tag => tag._id, tag => tag.sound);
        FilteredDeckSounds = new Dictionary<string, string>(DeckSounds);
        themesTree = null;
    }

    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(_tags);
    }

    /// <summary>
    /// An unknown id gives an empty record (empty _id, no tags), never null.
    /// </summary>
    public TagData TagById(string id)
    {
        return id != null && tagsById.TryGetValue(id, out var tag) ? tag : TagData.Empty();
    }

    /// <summary>
    /// The records of the known ids, in the order given; unknown ids are left out.
    /// </summary>
    public IEnumerable<TagData> TagsByIds(IEnumerable<string> ids)
    {
        return ids.Where(id => id != null && tagsById.ContainsKey(id)).Select(id => tagsById[id]);
    }

    /// <summary>
    /// The id of the build's own record (its tooltips and texts): the product name.
    /// </summary>
    public string TagByProject()
    {
        return VersionController.Instance.ProductString;
    }

    /// <summary>
    /// The decks (themes of fact cards) of the products of this build, each once.
    /// </summary>
    public List<string> GetDecks()
    {
        return TagsByIds(VersionController.Instance.StatisticsProduct.Select(product => VersionController.Instance.GetFactsTag(product)))
            .SelectMany(tag => tag.tags)
            .Where(deck => !string.IsNullOrEmpty(deck))
            .Distinct()
            .ToList();
    }

    public void SetFilteredDeckSounds(IEnumerable<string> decks)
    {
        var allowed = new HashSet<string>(decks);
        FilteredDeckSounds = DeckSounds.Where(pair => allowed.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
    }
}
