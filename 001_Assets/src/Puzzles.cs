/*
 * Keeps course records, per-item markup and generic list views for a Unity app. Courses live in a
 * dictionary keyed by id, are saved as JSON in a file under the persistent data path, and are
 * posted to a server whose reply supplies a course's new id. A chosen course is copied into
 * CurrentCourse, and its lesson ids are bound into a list view whose slots each look up a lesson
 * and show its logo and label. Markup entries (a tag and a favourites flag) come from the game
 * settings, and their setters drop an existing entry that ends up with neither. The generic views
 * map a data list onto a fixed, growing or paged set of GUI slots and pass the lists to an
 * optional scroll helper.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Singleton course controller for the cards app: the first instance claims Instance and the game
/// objects of later ones are destroyed. The static Instance hides the base class's Instance rather
/// than sharing it.
/// </summary>
public class CardsAppCoursesController : CoursesController
{
    [SerializeField]
    private CardsAppSchoolCourseView currentCourseView;

    public new static CardsAppCoursesController Instance { get; private set; }

    protected override void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Only the instance that is kept runs the base Awake, which sets the course file path.
            base.Awake();
        }
        else
          Destroy(gameObject);
    }

    public override void CreateCurrentCourse(CourseData course = null)
    {
        base.CreateCurrentCourse(course);
    }
    /// <summary>
    /// Reads CurrentCourse.Lessons, so CreateCurrentCourse has to have run first or this throws on
    /// a null course.
    /// </summary>
    public void ShowCurrentCourseView()
    {
        CardsAppSchoolController.Instance.RegisterOpeningWindow(CardsAppSchoolController.Windows.CurrentCourseWindow, false);
        currentCourseView.ShowView(true);
        // Each lesson id is boxed to object, which is the form CourseElementGUI reads back as a
        // nullable long. Assigning the list runs the view's DataElements setter, which also
        // toggles the not-found object.
        currentCourseView.DataElements = CurrentCourse.Lessons.Cast<object>().ToList();
    }

    public void HideCurrentCourseView()
    {
        currentCourseView.ShowView(false);
    }
}

/// <summary>
/// Course lesson list with two extra objects: the window to show or hide, and an indicator shown
/// when the list is empty.
/// </summary>
public class CardsAppSchoolCourseView: SectionListView
{
    [SerializeField]
    private GameObject viewWindow;
    [SerializeField]
    private GameObject notFoundLessons;

    /// <summary>
    /// The getter and the empty check both read _dataElements, so the check sees whatever the base
    /// setter left in that field.
    /// </summary>
    public override List<object> DataElements { get => _dataElements; set 
        { base.DataElements = value;
            // Passes true when there are no lessons, so the "not found" object is shown exactly when
            // the list is empty.
            ShowNotFoundObj(_dataElements.Count == 0);
        } }

    public void ShowView(bool show)
    {
        viewWindow.SetActive(show);
    }
    public void ShowNotFoundObj(bool show)
    {
        notFoundLessons.SetActive(show);
    }
}
/// <summary>
/// Course record serialized through its private JsonProperty fields. The public read-only
/// properties are JsonIgnore'd so they are not written a second time. Equality and hash use only
/// the id, so two copies with different lessons or tags count as the same course in sets and
/// dictionary lookups.
/// </summary>
public class CourseData
{
    [JsonProperty]
    private long id;
    [JsonProperty]
    private string label;
    [JsonProperty]
    private string subject;
    [JsonProperty]
    private string logo;
    [JsonProperty]
    private short fromAge;
    [JsonProperty]
    private short toAge;
    [JsonProperty]
    private HashSet<string> tags;
    [JsonProperty]
    private List<long> lessons;

    [JsonIgnore]
    public long Id => id;
    [JsonIgnore]
    public string Label => label;
    [JsonIgnore]
    public string Logo => logo;
    [JsonIgnore]
    public string Subject => subject;
    [JsonIgnore]
    public short FromAge => fromAge;
    [JsonIgnore]
    public short ToAge => toAge;
    [JsonIgnore]
    public HashSet<string> Tags => tags;
    [JsonIgnore]
    public List<long> Lessons => lessons;
    /// <summary>
    /// A new course starts with id -1 and empty collections. UploadNewCourses later overwrites the
    /// id with the one from the server response.
    /// </summary>
    public static CourseData CreateNewCourse()
    {
        return new CourseData();
    }
    private CourseData()
    {
        id = -1;
        label = "";
        subject = "";
        logo = "";
        fromAge = 0;
        toAge = 0;
        tags = new HashSet<string>();
        lessons = new List<long>();
    }
    /// <summary>
    /// Scalars are read by key from the object. Absent tags or lessons arrays become empty
    /// collections, so AddTag and AddLesson never meet a null collection.
    /// </summary>
    [JsonConstructor]
    public CourseData(JObject jCourseObject)
    {
        id = jCourseObject.Value<long>("id");
        label = jCourseObject.Value<string>("label");
        logo = jCourseObject.Value<string>("logo");
        subject = jCourseObject.Value<string>("subject");
        fromAge = jCourseObject.Value<short>("fromAge");
        toAge = jCourseObject.Value<short>("toAge");
        tags = jCourseObject.Value<JArray>("tags")?.ToObject<HashSet<string>>() ?? new HashSet<string>();
        lessons = jCourseObject.Value<JArray>("lessons")?.ToObject<List<long>>() ?? new List<long>();
    }
    /// <summary>
    /// Makes new tag and lesson collections, so editing the copy leaves the source course's
    /// collections untouched. CreateCurrentCourse relies on this.
    /// </summary>
    public CourseData(CourseData course)
    {
        this.id = course.id;
        this.label = course.label;
        this.subject = course.subject;
        this.logo = course.logo;
        this.fromAge = course.fromAge;
        this.toAge = course.toAge;
        this.tags = new HashSet<string>(course.tags);
        this.lessons = new List<long>(course.lessons);
    }
    public void SetId(long newId)
    {
        id = newId;
    }
    public void SetLogo(string logoId)
    {
        logo = logoId;
    }
    public void SetLabel(string newLabel)
    {
        label = newLabel;
    }
    public void SetSubject(string newSubject)
    {
        subject = newSubject;
    }
    public void SetFromAge(short newFromAge)
    {
        fromAge = newFromAge;
    }
    public void SetToAge(short newToAge)
    {
        toAge = newToAge;
    }
    /// <summary>
    /// Lessons keep their order and may repeat, unlike tags. Removal goes by position, not by id.
    /// </summary>
    public void AddLesson(long lessonId)
    {
        lessons.Add(lessonId);
    }
    /// <summary>
    /// Adding "math" twice returns true and then false, with the second call logging the duplicate.
    /// </summary>
    public bool AddTag(string newTag)
    {
        if (!tags.Contains(newTag))
        {
            tags.Add(newTag);
            return true;
        }
        Debug.Log("Try add to course duplicate tag: " + newTag);
        return false;
    }
    /// <summary>
    /// Valid positions run from 0 to Count-1. With three lessons, position 3 or -1 is logged and
    /// returns false.
    /// </summary>
    public bool RemoveLesson(int lessonPos)
    {
        if (lessonPos > -1 && lessons.Count > lessonPos)
        {
            lessons.RemoveAt(lessonPos);
            return true;
        }
        Debug.Log("Not removed position. Not found position: "+lessonPos+" in courses: "+id);
        return false;
    }
    public bool RemoveTag(string tag)
    {
        return  tags.Remove(tag);   
    }
    /// <summary>
    /// Hashes the id alone so that it stays consistent with Equals below.
    /// </summary>
    public override int GetHashCode()
    {
        return id.GetHashCode();
    }
    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        if (obj is CourseData course)
            return id == course.id;
        return false;
    }
}

/// <summary>
/// List slot bound to one lesson id. It resolves the id through the lessons controller's container,
/// then fills the logo and the label.
/// </summary>
public class CourseElementGUI : DataBinded
{
    [SerializeField] 
    protected SVGImage logo;
    [SerializeField] 
    protected Text lessonLabel;
    public LessonResponseData lesson { get; private set; }
    protected long lessonId = -1;

    public override void SetData(object data)
    {
        base.SetData(data);
        // For null data, as DataView passes to slots past the end of its list, lessonId, lesson
        // and the shown logo and label keep their previous values.
        if (data == null)
            return;
        // A boxed long converts through the nullable cast. Any other type gives null, which
        // becomes -1, and InitLesson then returns early.
        this.lessonId = data as long? ?? -1;
        InitLesson();
    }

    protected void InitLesson()
    {
        if (lessonId < 0)
            return;
        // The lesson is looked up again each time an id is bound. SetLogo and SetLessonLabel read
        // its content immediately afterwards.
        lesson = CardsAppLessonsController.Instance.LessonsContainer.LessonById(lessonId);
        
        SetLogo();
        SetLessonLabel();
    }

    protected virtual void SetLogo()
    {
        // The logo key is passed both as the picture id and, through GetFactPicturePath, as its
        // path. The callback places the resulting sprite on the image.
        PictureRepository.Instance.TryGetAndPut(lesson.content.Logo, PictureRepository.GetFactPicturePath(lesson.content.Logo),
        cachedPic => {
            SetLogoSprite(cachedPic.sprite);
        }, logo);
    }
    protected void SetLogoSprite(Sprite sprite)
    {
        logo.sprite = sprite;
    }

    protected void SetLessonLabel()
    {
        lessonLabel.text = lesson.content.Label;
    }
}

/// <summary>
/// Courses keyed by id, persisted through the private dictionary field.
/// </summary>
public class CoursesContainer
{
    [JsonProperty]
    private Dictionary<long, CourseData> cources;

    public static CoursesContainer GetNewCoursesContainer()
    {
        // JSON deserialization fills the field directly. This factory is the path used when there
        // is nothing to read.
        return new CoursesContainer() {
            cources = new Dictionary<long, CourseData>()
        };
    }
    
    public bool ContainsCourse(long id)
    {
        return cources.ContainsKey(id);
    }
    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public CourseData GetCourse(long id)
    {
        if (ContainsCourse(id))
            return cources[id];
        return null;
    }
    /// <summary>
    /// The indexer inserts or overwrites by the course's current id. A course stored while its id
    /// was -1 stays under -1 after SetId until it is added again.
    /// </summary>
    public void AddOrUpdateCourse(CourseData course)
    {
        cources[course.Id] = course;
    }
    /// <summary>
    /// An unknown id is only logged, and nothing changes.
    /// </summary>
    public void DeleteCourse(long id)
    {
        if (ContainsCourse(id))
        {
            cources.Remove(id);
            return;
        }
        Debug.Log("Course not found: " + id);
    }
    public void ClearCourses()
    {
        cources.Clear();
    }
}
/// <summary>
/// Persists CoursesContainer as JSON in a file under the persistent data path. Awake sets the path
/// before Start calls Load. An existing file goes through the base Load, and a missing one is
/// created empty and parsed as empty. SetJson writes the container back into the JSON string.
/// </summary>
public class CoursesController : EncodedPersistable
{
    [SerializeField]
    private TextAsset textAsset;

    private const string COURSES_PATH_WIN = @"\cources.json";
    private const string COURSES_PATH_LIN = "/cources.json";
    private const string UPLOAD_COURSE = "/game/course";

    private string _path = null;
    /// <summary>
    /// Returns the path built in InitPaths, so the value is only set once Awake has run.
    /// </summary>
    public override string Path => _externalPath;
    private MongoDbData _persistentData;
    public override string Json => _json;

    private string _url;
    public override string Url => _url;
    public override MongoDbData PersistentData => _persistentData;

    public override TextAsset TextAsset => textAsset;
    private string _externalPath;
    public CoursesContainer CoursesContainer { get; protected set; }
    public CourseData CurrentCourse { get; protected set; }

    protected virtual void Awake()
    {
        InitPaths();
    }
    void Start()
    {
        Load();
    }
    protected void InitPaths()
    {
        _externalPath = Application.persistentDataPath + COURSES_PATH_LIN;
    }
    
    public override void SetJson()
    {
        _json = JsonConvert.SerializeObject(CoursesContainer);
    }

    public override void Load()
    {
        if (File.Exists(Path))
        {
            base.Load();
            return;
        }
        // Creating the empty file means the next launch takes the base Load path. Parse("") gives
        // an empty container now.
        File.WriteAllBytes(Path, new byte[] { });
        Parse("");
    }
    public override void Parse(string json)
    {
        // Whitespace-only text, such as the empty file written above, also yields a new empty
        // container.
        if (string.IsNullOrWhiteSpace(json))
        {
            CoursesContainer = global::CoursesContainer.GetNewCoursesContainer();
            return;
        }
        base.Parse(json);
        // Deserializes from the Json property after base.Parse, not from the json argument
        // directly.
        CoursesContainer = JsonConvert.DeserializeObject<CoursesContainer>(Json);
    }

    /// <summary>
    /// Turns on the loading flag and checks the connection. Without a connection it shows a message
    /// and clears the flag. Otherwise it POSTs the course to the course endpoint. Success clears
    /// the flag, stores the returned id on the course, calls successCallback and records a
    /// CourseSaved event with that id. An error clears the flag and logs the details.
    /// </summary>
    public void UploadNewCourses(CourseData course, bool personal, System.Action successCallback)
    {
        LoadingProgress.isOn = true;
        InternetChecker.CheckInternetWithCallback((bool internetConnect) =>
        {
            if (!internetConnect)
            {
                Debug.LogError("Course not saved. Not internet connection.");
                LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage("not internet connection"));
                // This exit turns the loading flag off.
                LoadingProgress.isOn = false;
                return;
            }
            LoadingProgress.isOn = true;
            // The request carries the subject, ages and lessons as top-level fields, and also the
            // whole course under content.
            var requestBody = JsonConvert.SerializeObject(new CoursesServerAPI.SaveCourseRequest(course, personal));

            Statistics.statistics.SendInThreadPool<CoursesServerAPI.SaveCourseResponse>(new Statistics.ApiCall<CoursesServerAPI.SaveCourseResponse>(UPLOAD_COURSE, Statistics.HttpMethod.POST, requestBody,
                   //onSuccess
                   (response) =>
                   {
                       LoadingProgress.isOn = false;
                       Debug.Log("Save course response: "+response);
                       // The id is set before successCallback, so the callback already sees the
                       // server-assigned id.
                       course.SetId(response.data.value);
                       successCallback();
                       EventProcessor.Instance.AddEvent(UserEventType.EventType.CourseSaved, response.data.value.ToString());
                   },
                   //onError
                   (responseObj, status) =>
                   {
                       LoadingProgress.isOn = false;
                       Debug.LogError("Not uploaded course! Details: "+LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));

                       // The red message is shown only for the ResponseCorrect status. Other
                       // statuses are only logged.
                       if (status == ResponseParser.BadResponseStatus.ResponseCorrect)
                           LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(responseObj.details));
                   }
           ));
        });
        
    }
    
    /// <summary>
    /// With null and no current course, a new empty course is created. With null and an existing
    /// course, the current one is kept. With a course, a copy is made, so edits to CurrentCourse
    /// don't reach the passed object's tags or lessons.
    /// </summary>
    public virtual void CreateCurrentCourse(CourseData course = null)
    {
        if (course == null)
        {
            if (CurrentCourse == null)
                CurrentCourse = CourseData.CreateNewCourse();
        }
        else
            CurrentCourse = new CourseData(course);
    }
}

public class CoursesServerAPI
{ 
    public class SaveCourseRequest
    {
        public string subject;
        public bool personal;
        public short fromAge;
        public short toAge;
        public List<long> lessons;
        public CourseData content;
        /// <summary>
        /// lessons refers to the same List instance as data.Lessons. content is serialized through
        /// CourseData's JsonProperty fields.
        /// </summary>
        public SaveCourseRequest(CourseData data, bool personal)
        {
            this.subject = data.Subject;
            this.personal = personal;
            this.fromAge = data.FromAge;
            this.toAge = data.ToAge;
            this.lessons = data.Lessons;
            content = data;
        }
    }
    /// <summary>
    /// data.value carries the id the server assigned to the saved course.
    /// </summary>
    public class SaveCourseResponse: BaseResponse
    {
        public CourseId data;

        public class CourseId
        {
            public long value;
        }
    }
}
/// <summary>
/// Singleton for per-item tag and favourite markup, loaded from the game settings in Start. Every
/// setter ends by calling SaveObject on the settings.
/// </summary>
public class CustomMarkup : MonoBehaviour
{
    public const int MAX_COUNT_CHARS_TAG_TOOLTIP = 16;
    public const string ADD_TAG = "interface_label_898";
    public const string CHANGE_TAG = "interface_label_899";
    public static CustomMarkup Instance { get; private set; }

    private MarkupObject markupObject;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // When PreloaderContent.outOfAccount is set, a later instance takes over Instance and
            // the earlier one is not destroyed. Otherwise the later one is destroyed.
            if (!PreloaderContent.outOfAccount)
                Destroy(this.gameObject);
            else
                Instance = this;
        }
    }
    void Start()
    {
        Init();
    }
    private void Init()
    {
        markupObject = SettingsController.GameSettings.GetCustomMarkup();
    }

    public (bool, MarkupData) TryGetData(string id) => markupObject.TryGetData(id);
    /// <summary>
    /// True only when an entry exists and its favourites flag is set.
    /// </summary>
    public bool GetFavourites(string id) => TryGetData(id) is var (find, data) && find && data.GetFavourites();
    /// <summary>
    /// Both lookups match tags by case-insensitive prefix. Pictures are the keys that are not audio
    /// files, and speeches are the keys that are.
    /// </summary>
    public HashSet<string> GetPicturesByTag(string tag) => markupObject.GetByTag(tag, (obj) => !SoundResourceLoader.IsAudioFile(obj.Key));
    public HashSet<string> GetSpeechesByTag(string tag) => markupObject.GetByTag(tag, (obj) => SoundResourceLoader.IsAudioFile(obj.Key));

    /// <summary>
    /// Sets the tag on an existing entry and removes the entry if the tag is now empty and it is
    /// not a favourite. A missing id gets a new entry only for a non-empty tag. For example,
    /// SetTag("a", "") on an unknown id adds nothing, but it still saves.
    /// </summary>
    public void SetTag(string id, string tag)
    {
        if (markupObject.TryGetData(id) is var (find, data) && find)
        {
            data.SetTag(tag);
            if (string.IsNullOrEmpty(tag) && !data.GetFavourites())
                markupObject.RemoveData(id);
        }
        else if(!string.IsNullOrEmpty(tag))
            markupObject.AddData(MarkupData.Create(id, tag, false));

        SettingsController.Instance.SaveObject();
    }
    /// <summary>
    /// An existing entry is removed once it is neither a favourite nor tagged. A missing id always
    /// gets a new entry with an empty tag and the given flag.
    /// </summary>
    public void SetFavourites(string id, bool favourites)
    {
        if (markupObject.TryGetData(id) is var (find, data) && find)
        {
            data.SetFavourites(favourites);
            if (!data.GetFavourites() && string.IsNullOrEmpty(data.GetTag()))
                markupObject.RemoveData(id);
        }
        else
            markupObject.AddData(MarkupData.Create(id, string.Empty, favourites));

        SettingsController.Instance.SaveObject();
    }
}

/// <summary>
/// Markup for one item id. The private constructor is marked for JSON, which matches its parameters
/// to the property names.
/// </summary>
public class MarkupData
{
    [JsonProperty]
    private readonly string id;
    [JsonProperty]
    private string tag;
    [JsonProperty]
    private bool favourites;

    [JsonConstructor]
    private MarkupData(string id, string tag, bool favourites)
    {
        this.id = id;
        this.tag = tag;
        this.favourites = favourites;
    }

    public static MarkupData Create(string id, string tag, bool favourites)
    {
        return new MarkupData(id, tag, favourites);
    }

    public string GetId() => id;
    public string GetTag() => tag;
    public bool GetFavourites() => favourites;

    public void SetTag(string tag) { this.tag = tag; }
    public void SetFavourites(bool favourites) { this.favourites = favourites; }
}

/// <summary>
/// Markup entries keyed by item id. AddData overwrites any entry with the same id.
/// </summary>
public class MarkupObject
{
    [JsonProperty]
    private Dictionary<string, MarkupData> MarkupDatas;

    public static MarkupObject GetDefault()
    {
        return new MarkupObject() { MarkupDatas = new Dictionary<string, MarkupData>() };
    }

    public void AddData(MarkupData markupData)
    {
        MarkupDatas[markupData.GetId()] = markupData;
    }

    public void RemoveData(string id)
    {
        MarkupDatas.Remove(id);
    }

    /// <summary>
    /// Returns the found flag together with the entry, which is null when the id is absent.
    /// </summary>
    public (bool, MarkupData) TryGetData(string id) => (MarkupDatas.TryGetValue(id, out var data), data);

    /// <summary>
    /// StartsWith with OrdinalIgnoreCase means the tag "an" matches "Animals" and "ANT". An empty
    /// tag matches every entry before the filter is applied. Only the keys are returned.
    /// </summary>
    public HashSet<string> GetByTag(string tag, System.Predicate<KeyValuePair<string, MarkupData>> filter) =>
        new HashSet<string>(MarkupDatas
            .Where(data => data.Value.GetTag().StartsWith(tag, System.StringComparison.OrdinalIgnoreCase) && filter(data))
            .Select((data) => data.Key));
}
/// <summary>
/// Appends one colored rich-text line per check to a StringBuilder. Only mismatches write isPassed,
/// and only ever to false, so a caller starts with true and any single failure keeps it false.
/// </summary>
public class CheckDataForTest
{
    /// <summary>
    /// The static object.Equals treats two nulls as equal and compares boxed values by value. The
    /// failure line prints expected in the first bracket and actual in the second.
    /// </summary>
    protected void Check<T>(string fieldName, T expected, T actual, StringBuilder sb, ref bool isPassed)
    {
        if (Equals(expected, actual))
        {
            sb.AppendLine($"<color=green>[OK]</color> {fieldName} совпадает: {actual}");
        }
        else
        {
            sb.AppendLine($"<color=red>[FAIL]</color> {fieldName}: сейчас = [{expected}], пресет = [{actual}]");
            isPassed = false;
        }
    }

    /// <summary>
    /// For checks that the caller has already evaluated into a bool.
    /// </summary>
    protected void Check(string fieldName, bool passed, StringBuilder sb, ref bool isPassed)
    {
        if (passed)
        {
            sb.AppendLine($"<color=green>[OK]</color> " + fieldName + " совпадает");
        }
        else
        {
            sb.AppendLine($"<color=red>[FAIL]</color> " + fieldName + " значение с пресетным не совподает");
            isPassed = false;
        }
    }
}
/// <summary>
/// Data holder that also handles a click.
/// </summary>
public abstract class ClickableDataHolderGUI<D> : DataHolderGUI<D> where D : class
{
    public abstract void OnClick();
}
/// <summary>
/// Holds one data item and toggles its model object. The state reflects only the last ShowModel
/// call, because SetData does not change it.
/// </summary>
public class DataHolderGUI<D> : MonoBehaviour where D : class
{
    [SerializeField] 
    protected GameObject model;
    protected D data;
    
    private bool stateOfGUI = false;
    
    public bool GetState()
    {
        return stateOfGUI;
    }
    public D GetData()
    {
        return data;
    }
    public virtual void SetData(D data)
    {
        this.data = data;
    }
    public void ShowModel(bool show)
    {
        model.SetActive(show);
        stateOfGUI = show;
    }
}
/// <summary>
/// Binds data item i to slot i over a fixed slot list and then passes both lists to an optional
/// scroll helper. Init resolves that helper and has to run before GoToBeginning or GoToEnd, which
/// call it without a null check.
/// </summary>
public class DataView<D, M> : MonoBehaviour where M : DataHolderGUI<D> where D : class
{
    [SerializeField]
    protected List<M> viewElements;
    [SerializeField, Interface(typeof(IScrollElementDataView))] UnityEngine.Object scroll;

    protected List<D> dataElements;
    protected IScrollElementDataView scrollElement;
    public List<M> ViewElements { get { return viewElements; } }
    public virtual List<D> DataElements
    {
        get { return dataElements; }
        set 
        {
            dataElements = value;
            SetUpView();
        }
    }
    public virtual void Init()
    {
        // The as cast leaves scrollElement null when the assigned object doesn't implement the
        // interface. SetUpView then skips the scroll step.
        scrollElement = scroll as IScrollElementDataView;
    }
    public M GetGUI(D data)
    {
        // Looks the slot up by its data, and slots holding null data are skipped.
        return ViewElements.Find(gui => gui.GetData() != null && gui.GetData().Equals(data));
    }
    public virtual void SetUpView()
    {        
        for (int i = 0; i < ViewElements.Count; i++)
        {
            DataHolderGUI<D> viewEl = ViewElements[i];
            // Slots past the end of the data get null. With three slots and two items, slot 2
            // receives null. Items beyond the slot count get no slot but are still passed to the
            // scroll helper.
            var newData = (dataElements.Count <= i) ? default(D) : dataElements[i];

            viewEl.SetData(newData);
        }
        scrollElement?.SetUp(dataElements, viewElements);
    }
    /// <summary>
    /// Clears the data only. Whether a slot is hidden depends on how its SetData handles null.
    /// </summary>
    public void TurnOffAllGUIs()
    {
        foreach (var view in ViewElements)
        {
            view.SetData(default(D));
        }
    }
    public void GoToBeginning()
    {
        scrollElement.GoToBeginning();
    }
    public void GoToEnd()
    {
        scrollElement.GoToEnd();
    }
}

/// <summary>
/// Grows the slot list so that every item has a slot, instantiating copies of the model under
/// parentTransform. Slots are never removed, so surplus slots later receive null.
/// </summary>
public class FlexibleSizeDataView<D, M> : DataView<D, M> where M : DataHolderGUI<D> where D : class
{
    [SerializeField]
    protected M model;
    [SerializeField]
    protected Transform parentTransform;

    public override List<D> DataElements
    {
        get { return dataElements; }
        // Growing before SetUpView gives each item a slot. With three slots and five items, two
        // slots are created first.
        set { dataElements = value;
            TryCreateNewViewElements();
            SetUpView();
        }
    }
    private void TryCreateNewViewElements()
    {
        if (dataElements.Count > ViewElements.Count)
        {
            for (int i = ViewElements.Count; i < dataElements.Count; i++)
            {
                var newModel = CreateNewViewElement();
                ViewElements.Add(newModel);
            }
        }
    }
    protected virtual M CreateNewViewElement()
    {
        return Instantiate(model, parentTransform);
    }
}
/// <summary>
/// Shows the data one page at a time, where the page size is the number of slots. Page is
/// zero-based, and next and previous wrap around.
/// </summary>
public abstract class PagedDataView<D, M> : MonoBehaviour where M : DataHolderGUI<D> where D : class
{
    [SerializeField] 
    protected List<M> viewElements;
    [SerializeField]
    [FormerlySerializedAs("frameBackground")]
    protected GameObject pageSwitchButtons;
    [SerializeField]
    protected PagesController pagesController;

    private int Page { get; set; } //current page number
    private int TotalPages { get; set; }
    private List<D> dataElements;
    public List<M> ViewElements => viewElements;

    public M GetGUI(D data)
    {
        return ViewElements.Find(gui => gui.GetData().Equals(data));
    }
    
    public List<D> DataElements
    {
        get => dataElements;
        set
        {
            // The current Page is redrawn after the total is recomputed. SetCurrentPage clamps it,
            // so shrinking the list can move the view back to the last page.
            dataElements = value;
            CalculateTotalPages();
            TryActivatePageSwitchButtons();
            SetUpView(Page);
        }
    }

    protected virtual void SetUpView(int page)
    {
        SetCurrentPage(page);
        // With four slots on page 2, dataIndex runs from 8 to 11. With ten items, slots 0 and 1
        // show items 8 and 9, and slots 2 and 3 are hidden.
        var dataIndex = Page * ViewElements.Count;

   
        for (int i = 0; i < ViewElements.Count; i++)
        {
            if (dataIndex < dataElements.Count)
            {
                ViewElements[i].SetData(dataElements[dataIndex]);
                ViewElements[i].ShowModel(true);
            }
            else
            {
                // Hidden slots keep their previous data. Only their model is turned off.
                ViewElements[i].ShowModel(false);
            }

            dataIndex++;
        }
    }

    public void OnClickNextPage()
    {
        // With three pages, next from page 2 goes to 0.
        GoToPage(Page + 1 < TotalPages ? Page + 1 : 0);
    }

    public void OnClickPrevPage()
    {
        // With three pages, previous from page 0 goes to 2.
        GoToPage(Page - 1 >= 0 ? Page - 1 : TotalPages - 1);
    }

    protected void SetCurrentPage(int index = 0)
    {
        // With no data there are zero pages, and the clamp pins Page to 0. The labels are
        // one-based. With three pages, page 0 gives "3 <<", "1" and "2", and page 2 gives "2", "3"
        // and ">> 1".
        int lastPage = Mathf.Max(0, TotalPages - 1);
        index = Mathf.Clamp(index, 0, lastPage);
        this.Page = index;
        
        string prevPage = Page > 0 ? index.ToString() : $"{TotalPages} <<";
        string currentPage = (index + 1).ToString();
        string nextPage = Page + 1 == TotalPages ? ">> 1" : (index + 2).ToString();

        pagesController.ChangePage(prevPage, currentPage, nextPage);
    }

    private void GoToPage(int page)
    {
        if (TotalPages.IsNotWithinRange(0, TotalPages))
            return;
        SetUpView(page);
    }

    private void CalculateTotalPages()
    {
        // Ten items over four slots gives 2.5, which rounds up to three pages.
        TotalPages = Mathf.CeilToInt(dataElements.Count / (float)viewElements.Count);
    }

    private void TryActivatePageSwitchButtons()
    {
        // The switch buttons appear only when there is more than one page.
        pageSwitchButtons.SetActive(TotalPages > 1);
    }
}
public class ScrollButtonsForDataView : MonoBehaviour, IScrollElementDataView
{
    [SerializeField]
    private GameObject scrollButtons;
    [SerializeField]
    protected Text currentPageText;

    protected int currentPage = 0, currentNumPages = 0;
    protected List<object> dataElements;
    protected List<Object> viewElements;

    /// <summary>
    /// Copies both lists into new lists, so later changes to the caller's lists are not seen here.
    /// </summary>
    public virtual void SetUp<D, M>(List<D> dataElements, List<M> viewElements) where M : DataHolderGUI<D> where D : class
    {
        this.dataElements = new List<object>(dataElements);
        this.viewElements = new List<Object>(viewElements);
    }
    public void GoToBeginning()
    {
    }
    public void GoToEnd()
    {
    }

    public void NextPage()
    {
    }

    public void PrevPage()
    {
    }

    protected void ShowScrollButtons(bool show)
    {
        scrollButtons.SetActive(show);
    }
}
/// <summary>
/// Scroll helper that shows its slider only when there are more items than countObjForSliderShow.
/// With the default of 1, that means two or more items.
/// </summary>
public class SliderForDataView : MonoBehaviour, IScrollElementDataView
{
    [SerializeField]
    private Slider slider;
    [SerializeField]
    protected int countObjForSliderShow = 1;
    public virtual void SetUp<D, M>(List<D> dataElements, List<M> viewElements) 
        where D : class 
        where M : DataHolderGUI<D>
    {
        ShowSlider((dataElements.Count > countObjForSliderShow));
    }

    public void GoToBeginning()
    {
        slider.value = 0f;
    }
    public void GoToEnd()
    {
        slider.value = slider.maxValue;
    }
    protected void ShowSlider(bool show)
    {
        slider.gameObject.SetActive(show);
    }
}
/// <summary>
/// Main control that supplies its own speech keys to the base class. It registers itself as the
/// static mainControl if none is set. instance is that object cast to this type, so it is null when
/// another type registered first. Start does not call base.Start.
/// </summary>
public class ExpeditionMainControl : ObolochkaMainControl
{
    private const string CLICK = "Click";

    private const string ABOUT_AUTHORS_SPEECH = "common_speech_16";
    private const string ABOUT_CATALOG_SPEECH = "interface_14";
    private const string SUBS_ON_SPEECH = "common_speech_3";
    private const string SUBS_OFF_SPEECH = "common_speech_2";

    public static ExpeditionMainControl instance => mainControl as ExpeditionMainControl;

    public List<string> LevelTasks { get; private set; }

    protected override string AuthorsShowSpeech => ABOUT_AUTHORS_SPEECH;

    protected override string CatalogShowSpeech => ABOUT_CATALOG_SPEECH;

    protected override string SubtitlesOnSpeech => SUBS_ON_SPEECH;

    protected override string SubtitlesOffSpeech => SUBS_OFF_SPEECH;

    protected override void Start()
    {
        if (mainControl == null)
            mainControl = this;

        InitSettings();
    }

    /// <summary>
    /// Declared virtual rather than override, so it hides the base method. A call made through an
    /// ObolochkaMainControl reference runs only the base version, without the lesson window step
    /// and the pause.
    /// </summary>
    public virtual void ShowOptionsMenu(bool state)
    {
        base.ShowOptionsMenu(state);
        // ChangeState is called on the select-lesson window only while it is showing.
        if (WindowSelectLessonControl.Showed)
            WindowSelectLessonControl.instance.ChangeState();

        if (state)
            PauseController.instance.Pause();
        else
            PauseController.instance.UnPause();
    }

    private MissionBox.Mission GetMission()
    {
        // The Magnet build uses Mission4, and every other build uses Mission1.
        if (VersionController.Instance.Build == Build.Magnet)
            return MissionBox.Mission.Mission4;

        return MissionBox.Mission.Mission1;
    }

    /// <summary>
    /// The tasks are stored before the scene load starts. The scene name is the enum name, for
    /// example "Mission1".
    /// </summary>
    public void SetLevelTasks(List<string> newLevelTasks)
    {
        LevelTasks = newLevelTasks;
        LoadScene(GetMission().ToString());
    }
}
