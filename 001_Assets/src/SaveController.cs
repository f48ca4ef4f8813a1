/*
 * Holds the player's save as a GameDataContainer with one GameData per product and exposes the
 * current product's progress: energy, level items, cards, projects, daily quests and app version.
 * Awake claims the singleton, points the save path at persistentDataPath, loads the file and
 * subscribes to the authorization event. Parse deserializes the JSON into the container and falls
 * back to a default container on any error; SetJson serializes it back. Some mutators call
 * SaveObject at once, others change only the in-memory data.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO;
using UnityEngine;
using Authorization;
using System.Globalization;

/// <summary>
/// Save data for user
/// </summary>
public class SaveController : EncodedPersistable
{   
    [SerializeField]
    private TextAsset _textAsset;
	/// <summary>
	/// Product keys used by GetStart to build the default container.
	/// </summary>
	[SerializeField]
	private List<string> productNames;
    [SerializeField]
    private Window saveInfo;

	private MongoDbData _persistentData;
	private string _url;
    private string _externalPath;

    public static SaveController Instance { get; private set; }
    public GameDataContainer GameDataContainer { get; private set; }

    public const string PATH_TO_SAVE_FILE = "/Data/save.json";
    public const string MainSavePathWin = "\\save.json";
    public const string MainSavePathLin = "/save.json";

    public const int MAX_ENERGY = 10000;
    private const int ANKI_COEFFICIENT_CARDS = 4;
    private const int ANKI_COEFFICIENT_TESTS = 15;
    private const int ANKI_COEFFICIENT_TESTS_GIVE_UP = 15;

    public const int MAX_QUANTITY_FOR_ANKI_CARDS = 5;
    public const int MAX_QUANTITY_FOR_ANKI_TESTS = 9;

    public const int QUANTITY_FOR_SAVE_GIVE_UP_ON_FIRST_TRY = -5000;

    public enum AnkiForgottenType
    {
        Cards,
        Tests,
        TestsGiveUp
    }

    /// <summary>
    /// Maps each forgetting type to its coefficient; Tests and TestsGiveUp share 15.
    /// </summary>
    private static int ANKI_COEFFICIENT(AnkiForgottenType type) 
    {
        switch (type)
        {
            case AnkiForgottenType.Tests: 
                return ANKI_COEFFICIENT_TESTS;
            case AnkiForgottenType.TestsGiveUp:
                return ANKI_COEFFICIENT_TESTS_GIVE_UP;
            case AnkiForgottenType.Cards: 
                return ANKI_COEFFICIENT_CARDS;
            default: return ANKI_COEFFICIENT_CARDS;
        }
    }

    /// <summary>
    /// Equals c * (2^(n+1) - 1) for coefficient c: with Cards (4), n = 0, 1, 2 give 4, 12, 28; with
    /// Tests (15), n = 2 gives 105. Pow is computed in float and the product in int, so a large n
    /// does not fit.
    /// </summary>
    public static int AnkiMemberOfSequence(int n, AnkiForgottenType type)
    {
        return (Convert.ToInt32(Mathf.Pow(2f, n) - 1f) * 2 * ANKI_COEFFICIENT(type)) + ANKI_COEFFICIENT(type);
    }

    private IComparerGameData comparerGameData;


    /// <summary>
    /// Product key for the current build, used when no quest location exists; builds not listed
    /// fall back to school.
    /// </summary>
    private string StartProduct
    {
        get
        {
            switch (VersionController.Instance.Build)
            {
                case Build.Cards:
                    return "cards";
                case Build.Obolochka:
                    return "vnr";
                case Build.Taldania:
                    return "school";
                case Build.Robot:
                    return "robot";
                case Build.Magnet:
                    return "expedition_magnet";
                case Build.CL:
                    return "cl";
                default:
                    return "school";
            }
        }
    }


    public override MongoDbData PersistentData => _persistentData;
    public override string Url => _url;
    public override string Path => _externalPath;
    public override TextAsset TextAsset => _textAsset;
    public override string Json => _json;

	public string CurrentProduct
	{
		get {
            return QuestLocation.Instance == null ?
                StartProduct :
                QuestLocation.Instance.ProductName;
        }
	} 

	/// <summary>
	/// Null only when there is no container; the members below dereference it directly and rely on
	/// Parse having added data for the current product.
	/// </summary>
	public GameData GetGameDataFromSave => GameDataContainer?.GetGameData(CurrentProduct);

	public int Energy
	{
		get => GetGameDataFromSave.energy;
        private set => GetGameDataFromSave.energy = value;
	}

    /// <summary>
    /// Kept only on this object: SetJson serializes GameDataContainer alone, so these tags are not
    /// written to the save.
    /// </summary>
    public HashSet<string> CompleteTags { 
        get; 
        private set; 
    } = new HashSet<string>();

    public Project CurrentProject => GetGameDataFromSave.project;

    /// <summary>
    /// Reads the entry for the loaded level and creates it through LevelProgress if it is absent.
    /// </summary>
    public List<ItemsAtLevel> ItemsAtLevel => LevelProgress(LevelController.Instance.Level._id).itemsAtLevel;

    /// <summary>
    /// Get-or-create by level id; a new entry has version 0 and no items.
    /// </summary>
    public SerializableItemCollectData LevelProgress(string id)
    {
        if (!GetGameDataFromSave.levelsProgress.Exists(delegate (SerializableItemCollectData lvl) { return lvl._id == id; }))
        {
            GetGameDataFromSave.levelsProgress.Add(new SerializableItemCollectData() { _id = id, version = 0, type = "", itemsAtLevel = new List<ItemsAtLevel>()});
        }
        return GetGameDataFromSave.levelsProgress.Find(delegate (SerializableItemCollectData lvl) { return lvl._id == id; });
    }

    /// <summary>
    /// An item's version serves as its collected count. Without a total, a new item starts at 1 and
    /// an existing one gains 1. With a total, the count is raised to that total but never lowered:
    /// version 3 with total 5 becomes 5, and with total 2 it stays 3.
    /// </summary>
    public void CollectItemOnLevel(string id, int totalForCollectQuest = -1)
    {
        ItemsAtLevel item = ItemsAtLevel.Find(i => i._id == id);
        if (item == null) 
        {
            ItemsAtLevel.Add(new ItemsAtLevel(id, totalForCollectQuest > -1 ? totalForCollectQuest : 1));
        }
        else
        {
            if (totalForCollectQuest > -1)
            {
                if (item.version < totalForCollectQuest)
                    item.version = totalForCollectQuest;
            }
            else item.version++;
        }
    }

    /// <summary>
    /// Never goes below zero: an unknown item is logged and stored with count 0, and a count
    /// already under 1 is logged and set to 0.
    /// </summary>
    public void DecreaseItemCountOnLevel(string id)
    {
        ItemsAtLevel item = ItemsAtLevel.Find(i => i._id == id);
        if (item == null) 
        { 
            Debug.LogError("Trying to decrease count of unsaved item!");
            ItemsAtLevel.Add(new ItemsAtLevel(id, 0));
            return;
        }
        if(item.version < 1)
        {
            Debug.LogError("Trying to decrease count of unsaved item, already < 1!");
            item.version = 0;
            return;
        }
        item.version--;
    }

    /// <summary>
    /// Counts matching cards in the container's card list, not in the level entry.
    /// </summary>
    public int QuantityCollectFactOnLevel(List<string> idS)
    {
        return GameDataContainer.Cards.Count(card => idS.Contains(card._id));
    }

    public void SetCurrentMap(string map)
    {
        GetGameDataFromSave.currentMap = map;
    }

    public void SetCurrentLevel(string level)
    {
        GetGameDataFromSave.currentLevel = level;

    }

    public List<CardsData> AllUnListenCard()
    {
        // Relies on enum order: keeps states strictly between Closed and Listened.
        return GameDataContainer.Cards.FindAll(delegate (CardsData card) { return card.state < CardsState.Listened && card.state > CardsState.Closed; });
    }

    public int CardsByThemeCount(string theme)
    {
        return GameDataContainer.Cards.Count(card => card.tags.Contains(theme));
    }

    private void Awake()
    {
        // A second instance is destroyed unless PreloaderContent.outOfAccount is set; in that case
        // it takes over the singleton.
        if (Instance == null)
        {
            Instance = this;
        }
        else if(PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        // The path must be set before Load, which reads or creates the file through Path.
        _externalPath = Application.persistentDataPath + MainSavePathLin;
        Load();
        Authorization.AuthorizationController.Instance.AuthModuleInitialized += OnAuth;
        SetComparerData(new ComparerGameData());

    }

    public override void Load()
    {
        // A default container exists before the file is read.
        GetStart();
        if (File.Exists(Path))
            base.Load();
        else
        {
            // A missing save is created as an empty file and parsed from an empty string.
            File.WriteAllBytes(Path, new byte[0]);
            Parse("");
        }
    }

	public override void Parse(string json)
	{
        try
		{
			base.Parse(json);

            // Deserializes Json, which returns the _json field, rather than the json argument.
            GameDataContainer = new GameDataContainer((JObject)JsonConvert.DeserializeObject(Json));
            // Makes sure the current product has data by adding start data when it is missing.
            if (GameDataContainer.GetGameData(CurrentProduct) == null)
            {
                Debug.Log($"Gamedata for {CurrentProduct} did not exist. Creating new one");
                GameDataContainer.GameDatas.Add(GameData.GetStart(CurrentProduct));
            }

        }
		catch (Exception)
		{
			// Any failure replaces the whole container with defaults and logs the raw text.
			Debug.Log($"Failed to parse GameDataContainer, creating default one\n{json}");
			GetStart();
		}
    }

    public void GetStart()
	{
		GameDataContainer = GameDataContainer.GetStart(productNames);
	}

    private void OnAuth()
    {
        CheckCurrentAppVersion();
    }

    /// <summary>
    /// Acts only when the saved version is lower. It logs an Update event with the old version as
    /// its details, then stores the new version in both the game data and the settings, without
    /// calling SaveObject.
    /// </summary>
    public void CheckCurrentAppVersion()
    {
        Versions.Version newVersion = Statistics.statistics.AppVersion;
        if (GetGameDataFromSave.appVersion >= newVersion) return;
        EventProcessor.Instance.AddEvent(UserEventType.EventType.Update, newVersion.ToString(), new EventDetails(GetGameDataFromSave.appVersion?.ToString()));
        GetGameDataFromSave.appVersion = newVersion;
        SettingsController.GameSettings.appVersion = newVersion;
    }

	public override void SetJson()
	{
		_json = JsonConvert.SerializeObject(GameDataContainer);
	}

    public bool CheckDailyQuest(string id)
    {
        return GetGameDataFromSave.CheckDailyQuest(id);
    }

    /// <summary>
    /// Saves at once, while RemoveDailyQuest below changes memory only.
    /// </summary>
    public void SaveDailyQuest(DailyQuestProgressData dailyQuestProgressData)
    {
        GetGameDataFromSave.AddDailyQuest(dailyQuestProgressData);
        SaveObject();
    }

    public bool RemoveDailyQuest(string id)
    {
        return GetGameDataFromSave.RemoveDailyQuest(id);
    }

    public void ProjectProgress()
    {
        // The current step's things are removed before the project completes or advances; nothing
        // is saved here.
        GetGameDataFromSave.RemoveThings(GetGameDataFromSave.GetStepThings());
        if (GetGameDataFromSave.IsProjectLastStep)
            GetGameDataFromSave.CompleteProject(QuestController.Instance.ContinueProject);
        else
            GetGameDataFromSave.project.NextStep();

    }
    /// <summary> Sets the projects to its default value and resets the things to its default stage. </summary>
    public void ResetProjects()
    {
        GetGameDataFromSave.ResetProjectData();
        GetGameDataFromSave.ResetThings(QuestController.Instance.SetupThings);
        SaveObject();
    }

    /// <summary> 
    /// Initializes the stage ids of the current project as a collection. 
    /// </summary>
    public string[] projectCollection { get; private set; }
    public void InitCurrentProjectCollection()
    {
        projectCollection = GetGameDataFromSave.GetCurrentProjectCollection();
    }

    /// <summary>
    /// An unstarted project (negative step index) is set to step 0, saved and reported as true.
    /// Otherwise false means the project could not complete, and nothing is saved. On success, a
    /// new project is set up when none is active, and the data is saved.
    /// </summary>
    public bool CheckProjectForward()
    {
        if (GetGameDataFromSave.GetProjectStepIndex() < 0)
        {
            GetGameDataFromSave.SetProjectStepIndex(0);
            SaveObject();
            return true;
        }

        if (GetGameDataFromSave.project.TryCompleteProject() == false)
            return false;

        if (GetGameDataFromSave.HasActiveProject == false)
            GetGameDataFromSave.SetupProjectData();

        SaveObject();
        return true;
    }

    public bool CheckPartProjectInSave(string id)
    {
        return GetGameDataFromSave.GetThing(id) != null;
    }

    public bool CheckThingInSave(string gift)
    {
        return GetGameDataFromSave.HasThing(gift);
    }

    public void ShowInfo()
    {
        StartCoroutine(saveInfo.ShowOnTime(1f));
    }

    public void AddEnergy(int amount)
    {
        // Both branches cap Energy at MAX_ENERGY and play the same sound, and a negative amount
        // cannot take it below 0. Example: 9990 plus 20 gives 10000.
        if(Energy + amount >= MAX_ENERGY + 1)
        {
            Energy = MAX_ENERGY;
            AudioManager.instance.Play("Energy received");
        }
        else
        {
            Energy = Mathf.Clamp(Energy + amount, 0, MAX_ENERGY);
            AudioManager.instance.Play("Energy received");
        }
        SaveObject();
    }

    public bool ConsumeEnergy(int amount)
    {
        // Zero succeeds without saving; an amount larger than Energy fails and leaves Energy
        // unchanged.
        if (amount == 0) return true;

        int result = Energy - amount;
        if (result < 0)
            return false;
        else
        {
            Energy = result;
            SaveObject();
            return true;
        }
    }

    /// <summary>
    /// When TimeChecker reports the current time as correct, the server time is returned. Otherwise
    /// a failed test moves each other test answered inside the (customDateTime,
    /// customDateTimeForControl) window back to customDateTime and returns customDateTime, and a
    /// passed test gets customDateTimeForPassedTest. Stored times must match MM/dd/yyyy hh:mm:ss
    /// tt, or ParseExact throws.
    /// </summary>
    public System.DateTime GetCurrentServerTimeForTest(string id, TestResult.Status result)
    {
        if(TimeChecker.CurrentTimeCorrect) return TimeChecker.LastTimeFromServerWithTicks;
        else
        {
            if (result == TestResult.Status.Failed)
            {
                if (GetGameDataFromSave.testCompleations.Any(test => DateTime.ParseExact(test.answeringDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < TimeChecker.customDateTimeForControl && DateTime.ParseExact(test.answeringDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) > TimeChecker.customDateTime))
                {
                    foreach (TestCompletionData testCompletionData in GetGameDataFromSave.testCompleations.Where(test => test.itemId != id).ToList().FindAll(test => DateTime.ParseExact(test.answeringDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) < TimeChecker.customDateTimeForControl && DateTime.ParseExact(test.answeringDateTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture) > TimeChecker.customDateTime))
                    {
                        testCompletionData.answeringDateTime = TimeChecker.customDateTime.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
                    }
                }
                return TimeChecker.customDateTime;
            }
            return TimeChecker.customDateTimeForPassedTest;
        }
    }

    /// <summary>
    /// A running daily quest takes priority. Otherwise, once the time is past
    /// customDateTimeForControl, the first quest whose receivedQuestTime plus coolDown minutes has
    /// come is offered if its NPC exists; received 10:00 AM with coolDown 90 is due at 11:30 AM.
    /// Only that first due quest is checked.
    /// </summary>
    public bool CheckStartDailyQuest(DateTime currentDataTime, out DailyQuestProgressData quest)
    {
        if (CheckRunningDailyQuest(out quest))
            return true;

        if (currentDataTime > TimeChecker.customDateTimeForControl && GetGameDataFromSave.dailyQuests.Count > 0)
        {
            var checkDailyQuests = new List<DailyQuestProgressData>(GetGameDataFromSave.dailyQuests);
            int index = checkDailyQuests.Select(qst => DateTime.ParseExact(qst.receivedQuestTime, "MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture).Add(new TimeSpan(0, 0, qst.coolDown, 0, 0))).ToList().FindIndex(time => time <= currentDataTime);
            if (index > -1)
            {
                DailyQuestProgressData dueQuest = checkDailyQuests.ToList()[index];
                if (QuestController.ContainsNPC(dueQuest.npcId))
                {
                    quest = dueQuest;
                    // The quest state changes only when no quests are running.
                    if (QuestController.Instance.RunningQuests.Count == 0)
                        QuestController.Instance.ChangeState();
                    return true;
                }
            }
        }
        quest = null;
        return false;
    }

    public bool CheckRunningDailyQuest(out DailyQuestProgressData quest)
    {
        // Picks the first daily quest whose id is among the active quests; if its NPC is missing,
        // the result is false.
        int index = GetGameDataFromSave.dailyQuests.FindIndex(elem => GetGameDataFromSave.quests.Any(qst => qst._id == elem._id));
        if (index > -1)
        {
            quest = GetGameDataFromSave.dailyQuests[index];
            if (QuestController.ContainsNPC(quest.npcId)) return true;
        }
        quest = null;
        return false;
    }

    public void AddCompleteTags(string theme)
    {
        CompleteTags.Add(theme);
    }

	public void RestartSave()
	{
        // Clears the old data, then replaces the container with defaults; nothing is saved here.
        GameDataContainer.ClearCards();
        GameDataContainer.ClearGameDatas();
        GetStart();
    }

    public CardsDataSnapshot AddFactToSave(Fact fact)
    {
        return GameDataContainer.AddFact(fact);
    }

    /// <summary>
    /// Replaces the comparer that Awake installs.
    /// </summary>
    public void SetComparerData(IComparerGameData comparerGameData)
    {
        this.comparerGameData = comparerGameData;
    }

    public void UpdateGameData(string newData)
    {
        // The old container is kept because Parse replaces GameDataContainer, or resets it to
        // defaults on failure, before the comparison.
        GameDataContainer oldContainer = GameDataContainer;
        Parse(newData);
        // Set in Awake: the local progress that is ahead of the received save is kept.
        comparerGameData.CompareSaves(oldContainer, GameDataContainer);
    }
}
