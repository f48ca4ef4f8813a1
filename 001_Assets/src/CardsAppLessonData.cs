using System;
using System.Collections.Generic;
using System.Linq;
using Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// One lesson of the Cards app: its label, description, logo, themes, tags, products, options and
/// the moderator's review, and the ordered list of its elements (facts, tests, own fact and test
/// requests, pupil slides). An element may appear more than once. The player type and the custom
/// repetitions of facts are kept among the options: the player type as its name
/// ("StrictPlayer"), a repetition count as CustomRepetitions JSON.
/// </summary>
public class CardsAppLessonData
{
    public const string FACT = "Fact";
    public const string TEST = "Test";
    public const string FACT_REQUEST = "FactRequest";
    public const string TEST_REQUEST = "TestRequest";
    public const string PUPIL_SLIDE = "PupilSlide";

    private const string PLAYER_SUFFIX = "Player";
    private const string DEFAULT_PLAYER = "DefaultPlayer";

    private const string DEFAULT_TYPE_LABEL = "interface_label_391";
    private const string STRICT_TYPE_LABEL = "interface_label_390";
    private const string QUEST_TYPE_LABEL = "interface_label_735";
    private const string PRACTICE_TYPE_LABEL = "interface_label_736";

    [JsonProperty] protected long id;
    [JsonProperty] protected string label;
    [JsonProperty] protected string description;
    [JsonProperty] protected string logo;
    [JsonProperty] protected List<SerializablePicturesData> objectsInLesson;
    [JsonProperty] protected HashSet<string> themes;
    [JsonProperty] protected HashSet<string> tags;
    [JsonProperty] protected HashSet<string> products;
    [JsonProperty] protected HashSet<string> options;
    [JsonProperty] protected RejectReason review;

    [JsonIgnore] public long Id => id;
    [JsonIgnore] public string Label => label;
    [JsonIgnore] public string Description => description;
    [JsonIgnore] public string Logo => logo;
    [JsonIgnore] public List<SerializablePicturesData> ObjectsInLesson => objectsInLesson;
    [JsonIgnore] public HashSet<string> Themes => themes;
    [JsonIgnore] public HashSet<string> Tags => tags;
    [JsonIgnore] public HashSet<string> Products => products;
    [JsonIgnore] public HashSet<string> Options => options;
    [JsonIgnore] public RejectReason Review => review;

    public static CardsAppLessonData CreateNewLesson()
    {
        return new CardsAppLessonData();
    }

    /// <summary>
    /// A new lesson has the id -1 until the server gives it one.
    /// </summary>
    protected CardsAppLessonData()
    {
        id = -1;
        label = "";
        description = "";
        logo = "";
        objectsInLesson = new List<SerializablePicturesData>();
        themes = new HashSet<string>();
        tags = new HashSet<string>();
        products = new HashSet<string>();
        options = new HashSet<string>();
        review = RejectReason.Empty();
    }

    /// <summary>
    /// Copy under the given id; the elements are copied too, so editing the copy leaves the origin
    /// as it is.
    /// </summary>
    public CardsAppLessonData(CardsAppLessonData origin, long id)
    {
        this.id = id;
        label = origin.label;
        description = origin.description;
        logo = origin.logo;
        objectsInLesson = origin.objectsInLesson.Select(CopyHiddenDataAndInstantiate).ToList();
        themes = new HashSet<string>(origin.themes);
        tags = new HashSet<string>(origin.tags);
        products = new HashSet<string>(origin.products);
        options = new HashSet<string>(origin.options);
        review = new RejectReason(origin.review);
    }

    /// <summary>
    /// Reads a lesson as the server and the lesson files store it. Missing arrays become empty,
    /// a missing review is RejectReason.Empty(), a missing id is -1.
    /// </summary>
    public CardsAppLessonData(JObject jLessonObject) : this()
    {
        id = jLessonObject.Value<long?>("id") ?? -1;
        label = jLessonObject.Value<string>("label") ?? "";
        description = jLessonObject.Value<string>("description") ?? "";
        logo = jLessonObject.Value<string>("logo") ?? "";
        themes = ReadSet(jLessonObject, "themes");
        tags = ReadSet(jLessonObject, "tags");
        products = ReadSet(jLessonObject, "products");
        options = ReadSet(jLessonObject, "options");
        review = jLessonObject.Value<JObject>("review") != null ? new RejectReason(jLessonObject.Value<JObject>("review")) : RejectReason.Empty();
        var elements = jLessonObject.Value<JArray>("objectsInLesson");
        if (elements != null)
            objectsInLesson = elements.OfType<JObject>().Select(ParseElement).ToList();
    }

    private static HashSet<string> ReadSet(JObject jObject, string key)
    {
        return jObject.Value<JArray>(key)?.ToObject<HashSet<string>>() ?? new HashSet<string>();
    }

    /// <summary>
    /// Own tests and pupil slides carry their settings in "entity"; every other element is a plain
    /// SerializablePicturesData.
    /// </summary>
    private static SerializablePicturesData ParseElement(JObject jElement)
    {
        var data = new SerializablePicturesData(
            jElement.Value<string>("_id"),
            jElement.Value<string>("type"),
            jElement.Value<string>("label"),
            jElement.Value<JArray>("images")?.ToObject<List<string>>(),
            jElement.Value<JArray>("customImages")?.ToObject<List<string>>(),
            jElement.Value<JArray>("sounds")?.ToObject<List<string>>());
        var entity = jElement.Value<JObject>("entity");
        if (entity == null)
            return data;
        switch (data.type)
        {
            case TEST_REQUEST:
                return new SerializablePicturesData<TestRequestData>(data, new TestRequestData(entity));
            case PUPIL_SLIDE:
                return new SerializablePicturesData<PupilSlideData>(data, entity.ToObject<PupilSlideData>());
            default:
                return data;
        }
    }

    /// <summary>
    /// A copy of the same kind as the element, with its test or slide settings.
    /// </summary>
    public static SerializablePicturesData CopyHiddenDataAndInstantiate(SerializablePicturesData data)
    {
        switch (data)
        {
            case SerializablePicturesData<TestRequestData> testRequest:
                return new SerializablePicturesData<TestRequestData>(testRequest);
            case SerializablePicturesData<PupilSlideData> pupilSlide:
                return new SerializablePicturesData<PupilSlideData>(pupilSlide);
            default:
                return new SerializablePicturesData(data);
        }
    }

    #region Player type

    public static string GetPlayerType(LessonPlayerController.LessonPlayerType type)
    {
        return type + PLAYER_SUFFIX;
    }

    public static string TranslatePlayerType(LessonPlayerController.LessonPlayerType type)
    {
        // None is the "any type" choice of the search filter: it has no name of its own.
        return type == LessonPlayerController.LessonPlayerType.None ? "" : TranslatePlayerType(GetPlayerType(type));
    }

    /// <summary>
    /// An unknown type reads as the default player, as the player itself treats it.
    /// </summary>
    public static string TranslatePlayerType(string type)
    {
        string key;
        switch (type)
        {
            case "StrictPlayer": key = STRICT_TYPE_LABEL; break;
            case "QuestPlayer": key = QUEST_TYPE_LABEL; break;
            case "PracticePlayer": key = PRACTICE_TYPE_LABEL; break;
            default: key = DEFAULT_TYPE_LABEL; break;
        }
        return LanguageControl.languagecontrol.GetbyIndex(key);
    }

    private static bool IsPlayerTypeOption(string option)
    {
        return Enum.GetValues(typeof(LessonPlayerController.LessonPlayerType)).Cast<LessonPlayerController.LessonPlayerType>()
            .Where(type => type != LessonPlayerController.LessonPlayerType.None)
            .Any(type => GetPlayerType(type) == option);
    }

    [JsonIgnore]
    public string PlayerType => options.FirstOrDefault(IsPlayerTypeOption) ?? DEFAULT_PLAYER;

    public void AddOrChangePlayerType(string type)
    {
        options.RemoveWhere(IsPlayerTypeOption);
        if (!string.IsNullOrEmpty(type))
            options.Add(type);
    }

    /// <summary>
    /// The quest and practice players go through the tests and slides only; the facts are shown
    /// beside them.
    /// </summary>
    [JsonIgnore]
    public bool QuestPracticeType => PlayerType == GetPlayerType(LessonPlayerController.LessonPlayerType.Quest)
                                     || PlayerType == GetPlayerType(LessonPlayerController.LessonPlayerType.Practice);

    public List<int> QuestPracticeElementsIndexes()
    {
        return Enumerable.Range(0, objectsInLesson.Count).Where(index => !IsFactElement(objectsInLesson[index])).ToList();
    }

    [JsonIgnore]
    public int QuestPracticeElementsCount => objectsInLesson.Count(element => !IsFactElement(element));

    private static bool IsFactElement(SerializablePicturesData element)
    {
        return element.type == FACT || element.type == FACT_REQUEST;
    }

    #endregion

    #region Options

    public string FindOptionBy(Predicate<string> predicate)
    {
        return options.FirstOrDefault(option => predicate(option));
    }

    public void RemoveOption(Predicate<string> predicate)
    {
        options.RemoveWhere(predicate);
    }

    public void AddCustomRepetitionsOption(CustomRepetitions customRepetitions)
    {
        options.Add(JsonConvert.SerializeObject(customRepetitions));
    }

    #endregion

    #region Setters

    public void SetId(long newId)
    {
        id = newId;
    }

    public void SetLabel(string newLabel)
    {
        label = newLabel;
    }

    public void SetDescription(string newDescription)
    {
        description = newDescription;
    }

    public void SetLogo(string newLogo)
    {
        logo = newLogo;
    }

    public void SetThemes(IEnumerable<string> newThemes)
    {
        themes = new HashSet<string>(newThemes);
    }

    public void AddTheme(string theme)
    {
        themes.Add(theme);
    }

    public void RemoveTheme(string theme)
    {
        themes.Remove(theme);
    }

    public void SetTags(IEnumerable<string> newTags)
    {
        tags = new HashSet<string>(newTags);
    }

    /// <summary>
    /// False for an empty tag or one the lesson already has, whatever its case.
    /// </summary>
    public bool AddTag(string tag)
    {
        if (string.IsNullOrWhiteSpace(tag) || tags.Any(existing => string.Equals(existing, tag, StringComparison.OrdinalIgnoreCase)))
            return false;
        return tags.Add(tag);
    }

    public bool RemoveTag(string tag)
    {
        return tags.RemoveWhere(existing => string.Equals(existing, tag, StringComparison.OrdinalIgnoreCase)) > 0;
    }

    /// <summary>
    /// The products whose content the lesson shows: those of the packs its facts and tests come
    /// from; content outside any pack belongs to the school library (cards_app_school). A lesson
    /// of own elements only belongs to the product of the build.
    /// </summary>
    public void SetProducts()
    {
        var newProducts = new HashSet<string>();
        foreach (var element in objectsInLesson)
        {
            string[] elementProducts;
            if (element.type == FACT)
                elementProducts = FactsController.Instance.GetFactProduct(element._id);
            else if (element.type == TEST)
                elementProducts = TestsRepository.Instance.GetTestProduct(element._id);
            else
                continue;
            newProducts.UnionWith(elementProducts.Select(product => string.IsNullOrEmpty(product) ? StatisticsProduct.cards_app_school.ToStringEnum() : product));
        }
        if (newProducts.Count == 0)
            newProducts.Add(VersionController.Instance.MainProduct.ToStringEnum());
        products = newProducts;
    }

    public bool ContainsLanlevanProduct() => products.Contains(StatisticsProduct.cards_app_school.ToStringEnum());

    public bool ContainsLogopediaProduct() => products.Contains(StatisticsProduct.logopedia.ToStringEnum());

    /// <summary>
    /// The lesson's products that the user holds no licence for.
    /// </summary>
    public (bool containsMissingProducts, List<string> missingProducts) ContainsMissingProducts()
    {
        var missing = products.Where(product => !string.IsNullOrEmpty(product) && !AuthorizationController.Instance.LicenseAvailable(product)).ToList();
        return (missing.Count > 0, missing);
    }

    #endregion

    #region Elements

    [JsonIgnore]
    public bool HaveAnyElement => objectsInLesson.Count > 0;

    /// <summary>
    /// A lesson can be played when it has elements, each with an id, and, for the quest and
    /// practice players, at least one test or slide to go through.
    /// </summary>
    [JsonIgnore]
    public bool IsWellFormedLesson => HaveAnyElement
                                      && objectsInLesson.All(element => element != null && !string.IsNullOrEmpty(element._id))
                                      && (!QuestPracticeType || QuestPracticeElementsCount > 0);

    /// <summary>
    /// Own elements (fact and test requests, pupil slides) make a lesson personal.
    /// </summary>
    [JsonIgnore]
    public bool ContainsPersonalElements => objectsInLesson.Any(IsPersonalElement);

    private static bool IsPersonalElement(SerializablePicturesData element)
    {
        return element.type == FACT_REQUEST || element.type == TEST_REQUEST || element.type == PUPIL_SLIDE;
    }

    /// <summary>
    /// With insertAtPosition the element takes the given index; otherwise it goes right after the
    /// element picked at that index. A negative or too large index appends it.
    /// </summary>
    public void AddElementToLesson(SerializablePicturesData data, int position, bool insertAtPosition)
    {
        int index = insertAtPosition || position < 0 ? position : position + 1;
        if (index < 0 || index > objectsInLesson.Count)
            objectsInLesson.Add(data);
        else
            objectsInLesson.Insert(index, data);
    }

    public void EditElement(int position, SerializablePicturesData updateData)
    {
        objectsInLesson[position] = updateData;
    }

    public bool ContainsLessonElement(SerializablePicturesData data)
    {
        return data != null && objectsInLesson.Contains(data);
    }

    public int LessonElementLastIndexById(SerializablePicturesData data)
    {
        return data == null ? -1 : objectsInLesson.FindLastIndex(element => element._id == data._id && element.type == data.type);
    }

    public void RemoveLastElement(SerializablePicturesData data)
    {
        int index = objectsInLesson.LastIndexOf(data);
        if (index < 0)
            index = LessonElementLastIndexById(data);
        if (index >= 0)
            objectsInLesson.RemoveAt(index);
    }

    public void RemovePositionInLesson(int position)
    {
        if (position >= 0 && position < objectsInLesson.Count)
            objectsInLesson.RemoveAt(position);
    }

    public bool ContainsNextElement(SerializablePicturesData data)
    {
        int index = objectsInLesson.LastIndexOf(data);
        return index >= 0 && index < objectsInLesson.Count - 1;
    }

    public bool ContainsPrevElement(SerializablePicturesData data)
    {
        return objectsInLesson.LastIndexOf(data) > 0;
    }

    /// <summary>
    /// One step toward the end: the element changes places with the next one.
    /// </summary>
    public void MoveToEnd(SerializablePicturesData data)
    {
        if (ContainsNextElement(data))
            MoveLessonElement(objectsInLesson.LastIndexOf(data), false);
    }

    /// <summary>
    /// One step toward the top: the element changes places with the previous one.
    /// </summary>
    public void MoveToTop(SerializablePicturesData data)
    {
        if (ContainsPrevElement(data))
            MoveLessonElement(objectsInLesson.LastIndexOf(data), true);
    }

    public void MoveLessonElement(int index, bool moveToTop)
    {
        int neighbour = moveToTop ? index - 1 : index + 1;
        if (index < 0 || index >= objectsInLesson.Count || neighbour < 0 || neighbour >= objectsInLesson.Count)
            return;
        MoveLessonElement(index, neighbour, true);
    }

    /// <summary>
    /// With swap the two elements change places (an element dropped on another); otherwise the
    /// element is taken out and put at the new index.
    /// </summary>
    public void MoveLessonElement(int index, int newIndex, bool swap)
    {
        if (index < 0 || index >= objectsInLesson.Count || newIndex < 0 || newIndex >= objectsInLesson.Count || index == newIndex)
            return;
        var element = objectsInLesson[index];
        if (swap)
        {
            objectsInLesson[index] = objectsInLesson[newIndex];
            objectsInLesson[newIndex] = element;
            return;
        }
        objectsInLesson.RemoveAt(index);
        objectsInLesson.Insert(newIndex, element);
    }

    /// <summary>
    /// Moves the element into the slot before the element at slotIndex; slotIndex equal to the
    /// count is the slot after the last element.
    /// </summary>
    public void MoveIntoPositionLessonElement(int index, int slotIndex)
    {
        if (index < 0 || index >= objectsInLesson.Count || slotIndex < 0 || slotIndex > objectsInLesson.Count)
            return;
        var element = objectsInLesson[index];
        objectsInLesson.RemoveAt(index);
        objectsInLesson.Insert(slotIndex > index ? slotIndex - 1 : slotIndex, element);
    }

    public bool ContainsFactInLesson(Fact fact)
    {
        return fact != null && objectsInLesson.Any(element => element.type == FACT && element._id == fact._id);
    }

    public bool ContainsTestInLesson(TestData testData)
    {
        return testData != null && objectsInLesson.Any(element => element.type == TEST && element._id == testData._id);
    }

    public bool ContainsCustomTestInLesson(TestData testData)
    {
        return testData != null && objectsInLesson.Any(element => element.type == TEST_REQUEST && element._id == testData._id);
    }

    /// <summary>
    /// The library facts of the lesson, in lesson order; facts not loaded on this device are left
    /// out.
    /// </summary>
    public List<FactCard> FactsInLesson()
    {
        return objectsInLesson.Where(element => element.type == FACT)
            .Select(element => FactsController.Instance.GetFactCardById(element._id))
            .Where(fact => fact != null)
            .ToList();
    }

    /// <summary>
    /// Ids of the library facts of the lesson that this device does not know yet.
    /// </summary>
    public string[] GetUnknownFactsInLesson()
    {
        return objectsInLesson.Where(element => element.type == FACT && FactsController.Instance.GetFactCardById(element._id) == null)
            .Select(element => element._id).Distinct().ToArray();
    }

    /// <summary>
    /// Ids of the library tests of the lesson that this device does not know yet.
    /// </summary>
    public string[] GetUnknownTestsInLesson()
    {
        return objectsInLesson.Where(element => element.type == TEST && TestsRepository.Instance.GetTestById(element._id) == null)
            .Select(element => element._id).Distinct().ToArray();
    }

    /// <summary>
    /// The themes of the library facts and tests of the lesson (their labels), each once.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<string> AllUniqueThemesInLesson => objectsInLesson
        .Where(element => (element.type == FACT || element.type == TEST) && !string.IsNullOrEmpty(element.label))
        .Select(element => element.label)
        .Distinct();

    /// <summary>
    /// The theme most of the library elements belong to; the first one on a tie, "" when the
    /// lesson has none.
    /// </summary>
    [JsonIgnore]
    public string MostPopularTheme => objectsInLesson
        .Where(element => (element.type == FACT || element.type == TEST) && !string.IsNullOrEmpty(element.label))
        .GroupBy(element => element.label)
        .OrderByDescending(group => group.Count())
        .Select(group => group.Key)
        .FirstOrDefault() ?? "";

    public List<string> AllImagesInLesson()
    {
        return objectsInLesson.Where(element => element.images != null).SelectMany(element => element.images)
            .Where(image => !string.IsNullOrEmpty(image)).Distinct().ToList();
    }

    public List<string> AllCustomImagesInLesson()
    {
        return objectsInLesson.Where(element => element.customImages != null).SelectMany(element => element.customImages)
            .Where(image => !string.IsNullOrEmpty(image)).Distinct().ToList();
    }

    /// <summary>
    /// The voices of the own elements: recorded or synthesised for this lesson, not from the
    /// library.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<string> CustomSoundsInLesson => objectsInLesson
        .Where(element => IsPersonalElement(element) && element.sounds != null)
        .SelectMany(element => element.sounds)
        .Where(sound => !string.IsNullOrEmpty(sound))
        .Distinct();

    public List<string> GetCustomSoundNotFoundOnHDD()
    {
        var language = LanguageControl.languagecontrol.Language;
        return CustomSoundsInLesson.Where(sound => !SoundResourceLoader.Instance.CustomSpeechExistsOnHDD(sound, language)).ToList();
    }

    [JsonIgnore]
    public IEnumerable<string> GetCustomSoundsNotFoundInCustomFolder =>
        CustomSoundsInLesson.Where(sound => !SoundResourceLoader.Instance.HasCustomResourceOnHdd(sound));

    public List<string> GetCustomImagesNotFoundInCustomFolder()
    {
        return AllCustomImagesInLesson().Where(image => !PictureRepository.Instance.CustomPictureExistHdd(image)).ToList();
    }

    /// <summary>
    /// True while some own picture or voice of the lesson is not yet on this device.
    /// </summary>
    public bool IsNotLoadedDataCustomAll()
    {
        return GetCustomImagesNotFoundInCustomFolder().Count > 0 || GetCustomSoundNotFoundOnHDD().Count > 0;
    }

    /// <summary>
    /// The own elements of the parent lesson that this lesson no longer has as they were: they
    /// were removed or changed, so their moderated version would be lost.
    /// </summary>
    public bool FoundNotEqualsRequests(CardsAppLessonData parentLesson, out List<SerializablePicturesData> notEqualsRequests)
    {
        notEqualsRequests = parentLesson == null
            ? new List<SerializablePicturesData>()
            : parentLesson.objectsInLesson.Where(element => IsPersonalElement(element) && !objectsInLesson.Contains(element)).ToList();
        return notEqualsRequests.Count > 0;
    }

    #endregion

    /// <summary>
    /// Same id, label, description, logo, elements in the same order, themes, tags and options.
    /// Products and review are set by the server and the save, so they are left out.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is CardsAppLessonData other))
            return false;
        return id == other.id
               && label == other.label
               && description == other.description
               && logo == other.logo
               && objectsInLesson.SequenceEqual(other.objectsInLesson)
               && themes.SetEquals(other.themes)
               && tags.SetEquals(other.tags)
               && options.SetEquals(other.options);
    }

    public override int GetHashCode()
    {
        return id.GetHashCode() ^ (label ?? "").GetHashCode() ^ objectsInLesson.Count;
    }
}
