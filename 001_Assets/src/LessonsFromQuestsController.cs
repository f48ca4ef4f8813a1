/*
 * Singleton persistable store of the lessons that quests require. Start parses the bundled
 * TextAsset into a fresh container. DownLoad scans the NPC quests of active scene controllers for
 * PassLesson conditions, fetches each lesson through CardsAppLessonsController, stores it and
 * saves. StartLesson opens a stored lesson in the lesson player and logs a LessonLoaded event.
 * SetJson serialises the container for persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LessonsFromQuestsController : EncodedPersistable
{
    public CardsAppLessonsContainer LessonsContainer { get; private set; }

    [SerializeField] protected TextAsset textAsset;
    private string _path;
    private MongoDbData _persistentData;
    private string _url;
    private string _externalPath;

    public override string Path => _externalPath;
    public override string Json => _json;
    public override string Url => _url;
    public override MongoDbData PersistentData => _persistentData;
    public override TextAsset TextAsset => textAsset;

    public override void SetJson() =>
        _json = JsonConvert.SerializeObject(LessonsContainer);

    public override void Load() => 
        Parse(TextAsset.text);

    public override void Parse(string json)
    {
        // The container is replaced before the empty check, so empty input yields an empty
        // container instead of keeping old lessons.
        LessonsContainer = CardsAppLessonsContainer.GetNewLessonContainer();

        if (string.IsNullOrEmpty(json))
            return;

        base.Parse(json);
        // ParseByJObject reads the Json property (the _json field), not the json argument.
        ParseByJObject();
    }

    private void ParseByJObject()
    {
        var jData = (JObject) JsonConvert.DeserializeObject(Json);

        if (jData == null)
            return;

        foreach (var jLesson in jData.Value<JArray>("lessons"))
        {
            var lesson = new CardsAppLessonData((JObject) jLesson);
            // Each entry of the "lessons" array is added, or replaces an existing lesson with the
            // same id.
            LessonsContainer.AddOrUpdateLesson(LessonResponseData.FromHddData(lesson.Id, lesson));
        }
    }

    public static LessonsFromQuestsController Instance { get; protected set; }

    private void Awake()
    {
        // The first instance keeps the slot. Any later one destroys its whole GameObject, not just
        // this component.
        if (Instance == null)
        {
            Instance = this;
            return;
        }

        Destroy(gameObject);
    }

    private void Start() => Load();


    public override async void DownLoad()
    {
        // Keeps NPCs that have any PassLesson condition, then collects the item of every
        // PassLesson condition across all their quests as a lesson id string. The same id can
        // occur more than once, and AddOrUpdateLesson absorbs the repeats.
        IEnumerable<string> lessonIds = SceneControllersContainer.Instance.controllers.Values
            //data of controller can be null in some scenes
            .Where(controller => controller.gameObject.activeSelf && controller.SceneData != null)
            .SelectMany(controller => controller.SceneData.npcs)
            .Where(npc => npc.quests.Any(quest => quest.conditions
                .Any(condition => condition.type == "PassLesson")))
            .SelectMany(quest => quest.quests.SelectMany(qst => qst.conditions)
                .Where(condition => condition.type == "PassLesson")
                .Select(cond => cond.item));

        foreach (string lessonId in lessonIds)
        {
            // Convert.ToInt64 throws FormatException on a non-numeric item, which ends the loop.
            CardsAppLessonsController.GetLesson(Convert.ToInt64(lessonId),
                (lesson) =>
                {
                    LessonsContainer.AddOrUpdateLesson(lesson);
                    // Saves after every fetched lesson, not once at the end.
                    SaveObject();
                });

            // Waits 300 ms between requests. Because the method is async void, callers cannot tell
            // when it ends.
            await UniTask.Delay(300);
        }
    }

    public bool IsQuestLesson(long id) =>
        LessonsContainer.ContainsLesson(id);

    public void StartLesson(long id)
    {
        // The indexer throws KeyNotFoundException for an unknown id, so check IsQuestLesson first.
        LessonResponseData thisLesson = LessonsContainer.Lessons[id];

        ContentController.Instance.SetActiveDecksAndThemeWindow(false);
        SearchLessonById.Instance.CreateAlienLesson(thisLesson);
        LessonPlayerController.Instance.StartLesson(thisLesson.content, null, -1);
        EventProcessor.Instance.AddEvent(UserEventType.EventType.LessonLoaded, thisLesson.id.ToString());
    }
}
