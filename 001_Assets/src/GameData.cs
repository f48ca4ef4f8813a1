/*
 * Holds one player's saved progress: stage, quests, daily quests, test results, themes, crafts,
 * inventory, gifts, energy, and current map and level. GetStart builds an empty save, and the
 * JToken constructor rebuilds one from stored JSON. Fields marked JsonIgnore, such as project and
 * completedProjects, hold runtime state that is left out of saving. The methods read and change
 * the lists in place, and some call SaveController.Instance.SaveObject themselves after a change.
 * CompareTo ranks two saves by progress, for example to decide which of two copies is further
 * ahead.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class GameData : IComparable
{
    public string _id;
    public Versions.Version appVersion;
    public int stage;
    public List<QuestProgressData> quests;

    public List<ThingData> themsProgress;
    public List<TestCompletionData> testCompleations;
    public List<string> crafts;
    public string currentMap;
    public string currentLevel;
    public string lastSessionTime;
    public List<DailyQuestProgressData> dailyQuests;

    public int energy;
    public List<SerializableItemCollectData> levelsProgress;
    public List<ThingData> things;
    public List<ThingData> gifts;

    public string additionalData;

    [JsonIgnore]
    public int thingsCount => things.Sum((thing) => thing.quantity);

    /// <summary>
    /// Factory for a fresh save; the constructor it calls is private, so new saves are made only
    /// through here.
    /// </summary>
    public static GameData GetStart(string productName)
    {
        return new GameData(productName);
    }

    [JsonIgnore]
    public Hashtable environment = new();
    [JsonIgnore]
    public List<SerializablePartOfArtifactData> activePartsOfArtifact = new();
    [JsonIgnore]
    public Project project;
    [JsonIgnore]
    public int completedProjects;
    private GameData(string productName)
    {
        _id = productName;
        appVersion = Statistics.statistics.AppVersion;
        // Fresh saves start at stage 1, with empty lists and empty strings so the accessors never
        // meet a null collection.
        stage = 1;
        quests = new List<QuestProgressData>();
        things = new List<ThingData>();
        gifts = new List<ThingData>();
        themsProgress = new List<ThingData>();
        testCompleations = new List<TestCompletionData>();
        crafts = new List<string>();
        currentMap = "";
        currentLevel = "";
        levelsProgress = new List<SerializableItemCollectData>();
        dailyQuests = new List<DailyQuestProgressData>();
        energy = 0;
        lastSessionTime = "";
        additionalData = "";
    }

    [JsonConstructor]
    public GameData(JToken jGameDataObject)
    {
        _id = jGameDataObject.Value<string>("_id");
        appVersion = jGameDataObject.Value<JToken>("appVersion")?.ToObject<Versions.Version>() ?? Statistics.statistics.AppVersion;
        stage = jGameDataObject.Value<int>("stage");
        quests = jGameDataObject.Value<JArray>("quests")?.ToObject<List<QuestProgressData>>() ?? new List<QuestProgressData>();
        things = jGameDataObject.Value<JArray>("things")?.ToObject<List<ThingData>>() ?? new List<ThingData>();
        gifts = jGameDataObject.Value<JArray>("gifts")?.ToObject<List<ThingData>>() ?? new List<ThingData>();
        themsProgress = jGameDataObject.Value<JArray>("themsProgress")?.ToObject<List<ThingData>>() ?? new List<ThingData>();
        testCompleations = jGameDataObject.Value<JArray>("testCompleations")?.ToObject<List<TestCompletionData>>() ?? new List<TestCompletionData>();
        crafts = jGameDataObject.Value<JArray>("crafts")?.ToObject<List<string>>() ?? new List<string>();
        currentMap = jGameDataObject.Value<string>("currentMap");
        currentLevel = jGameDataObject.Value<string>("currentLevel");
        levelsProgress = jGameDataObject.Value<JArray>("levelsProgress")?.ToObject<List<SerializableItemCollectData>>() ?? new List<SerializableItemCollectData>();
        dailyQuests = jGameDataObject.Value<JArray>("dailyQuests")?.ToObject<List<DailyQuestProgressData>>() ?? new List<DailyQuestProgressData>();
        energy = jGameDataObject.Value<int>("energy");
        lastSessionTime = jGameDataObject.Value<string>("lastSessionTime");
        additionalData = jGameDataObject.Value<string>("additionalData");
    }

    /// <summary>
    /// Orders saves by how far along they are, so a positive result means this save is ahead. Keys
    /// are checked in order: stage, then map and level (skipped for the Cards build), then theme
    /// count, then per-test pass counts, then quest versions. Passing null or any object that is
    /// not a GameData throws on other.stage.
    /// </summary>
    public int CompareTo(object data)
    {
        GameData other = data as GameData;
        int returnState = stage.CompareTo(other.stage);
        if (returnState != 0)
            return returnState;

        // Map and level are compared only when the build is not Cards; in Cards builds this block
        // is skipped and comparison goes straight to theme count.
        if (VersionController.Instance.Build != Build.Cards)
        {
            // A save with no map ranks below one that has a map, and two saves with no map are
            // equal here and return 0 at once, so the later keys are not checked.
            if (string.IsNullOrEmpty(currentMap))
            {
                if (string.IsNullOrEmpty(other.currentMap))
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (string.IsNullOrEmpty(other.currentMap))
                    return 1;

                // The map repository is chosen by this save's map only, and map and level order is
                // compared only when that repository lists any maps.
                LevelMapRepository current = LevelMapRepositoryContainer.Instance.LevelMapByMap(currentMap);

                if (current.Maps.Count > 0)
                {
                    returnState = CompareMapsAndLevels(other, current);
                    if (returnState != 0)
                        return returnState;
                }
            }
        }


        returnState = themsProgress.Count.CompareTo(other.themsProgress.Count);
        if (returnState != 0)
            return returnState;

        // Takes the first test whose pass count differs from the matching entry in the other save.
        // A test that the other save has not answered counts as zero passes there.
        foreach (var step in testCompleations.Select((test) => test.quantity.CompareTo(other.testCompleations.FirstOrDefault( (_test) => _test.itemId == test.itemId)?.quantity ?? 0)).Where((currentTestCompare) => currentTestCompare != 0))
        {
            returnState = step;
            break;
        }

        if (returnState != 0)
            return returnState;

        returnState = CompareQuests(other);
        if (returnState != 0)
            return returnState;

        return stage.CompareTo(other.stage);
    }
    /// <summary>
    /// Maps are ranked by their position in the repository's Maps list, and then levels by position
    /// in the level list of this save's map. Example: with Maps [A, B], this save on B and the
    /// other on A gives 1. An empty level ranks below any set level.
    /// </summary>
    private int CompareMapsAndLevels(GameData gameData, LevelMapRepository currentController)
    {
        if(currentLevel == "")
        {
            if (gameData.currentLevel == "")
                return 0;
            else if (gameData.currentLevel != "")
                return -1;
        }

        if(currentLevel != "" && gameData.currentLevel == "")
            return 1;

        int returnState= currentController.Maps.IndexOf(currentMap).CompareTo(currentController.Maps.IndexOf(gameData.currentMap));

        if (returnState != 0)
            return returnState;
        else
        {
            // Map positions are equal at this point, so both levels are looked up in the same
            // map's level list.
            return currentController.LevelsData[currentMap].levels.IndexOf(currentLevel).CompareTo(currentController.LevelsData[currentMap].levels.IndexOf(gameData.currentLevel));
        }
    }
    /// <summary>
    /// Quest versions decide only when both saves hold the same number of quests and every local
    /// quest is found in the other list. Then the first quest, in the other save's order, whose
    /// version differs decides the sign. In every other case the result is 0.
    /// </summary>
    private int CompareQuests(GameData gameData)
    {
        if (gameData.quests.Count != quests.Count)
            return 0;
        bool checkQuestList = quests.All((qst) => gameData.quests.Contains(qst));

        if (checkQuestList)
        {
            foreach (var questProgressData in gameData.quests)
            {
                var localQuestData = quests.Find(qst => qst.Equals(questProgressData));
                if (localQuestData.version > questProgressData.version)
                    return 1;
                if (localQuestData.version < questProgressData.version)
                    return -1;
            }

        }
        return 0;
    }

    #region Theme
    /// <summary>
    /// Returns the theme's stored quantity, or -1 when the theme has no entry, so a caller can tell
    /// a missing theme from one at zero.
    /// </summary>
    public int GetThemeProgress(string theme)
    {
        int index = GetThemeIndex(theme);
        if (index > -1)
            return themsProgress[index].quantity;
        else return -1;
    }
    public int GetThemeIndex(string theme)
    {
        return themsProgress.FindIndex(_theme => _theme.itemId == theme);
    }
    #endregion
    #region Quest
    /// <summary>
    /// Completing a quest removes its progress entry altogether. The return value tells whether the
    /// quest was present.
    /// </summary>
    public bool CompleteQuest(string questDataId)
    {
        var index = quests.FindIndex(quest => quest._id == questDataId);
        if (index > -1)
        {
            quests.RemoveAt(index);
            return true;
        }
        return false;
    }
    public void StartQuest(List<QuestProgressData> questProgressDatas)
    {
        // The check runs against the live quests list as each quest is added, so a quest id that
        // appears twice in the input is added only once.
        foreach (var openQuest in questProgressDatas.Where(openQuest => quests.All(quest => quest._id != openQuest._id)))
        {
            quests.Add(openQuest);
        }
    }

    /// <summary>
    /// The quest's version field serves as its item quantity; -1 means the quest was not found.
    /// </summary>
    public int GetQuantityItemForQuest(string id)
    {
        var index = quests.FindIndex(quest => quest._id == id);
        if (index > -1) return quests[index].version;
        return -1;
    }
    public void SetQuantityItemForQuest(string id, int quantity)
    {
        var index = quests.FindIndex(quest => quest._id == id);
        if (index > -1) quests[index].version = quantity;
    }

    public void ChangeQuestPriority(string id, bool priority)
    {
        var index = quests.FindIndex(quest => quest._id == id);
        if (index > -1)
        {
            // All quests are cleared first, so at most one quest keeps priority after the call.
            // The save is then written, but only when the id was found.
            quests.ForEach(qst => qst.SetQuestPriority(false));
            quests[index].SetQuestPriority(priority);
            SaveController.Instance.SaveObject();
        }
    }

    #region Progress on quests
    /// <summary>
    /// Returns the quest's own progress list, not a copy, or null when no quest has that id.
    /// </summary>
    public List<ThingData> GetProgressData(string questId)
    {
        var index = quests.FindIndex(quest => quest._id == questId);
        if (index > -1)
        {
            return quests[index].progressData;
        }
        return null;
    }

    public void AddOrUpdateProgressData(string questId, ThingData data)
    {
        var index = quests.Find(quest => quest._id == questId);
        index?.AddOrUpdateProgressData(data);
    }
    #endregion
    #endregion
    #region Daily quests
    [JsonIgnore]
    public bool CheckActiveDailyQuests => dailyQuests.Count > 0;
    public bool CheckDailyQuest(string id)
    {
        var index = dailyQuests.FindIndex(quest => quest._id == id);
        return (index > -1);
    }
    /// <summary>
    /// A daily quest whose id is already stored is ignored, so ids stay unique.
    /// </summary>
    public void AddDailyQuest(DailyQuestProgressData dailyQuestProgressData)
    {
        var index = dailyQuests.FindIndex(quest => quest._id == dailyQuestProgressData._id);
        if (index < 0)
        {
            dailyQuests.Add(dailyQuestProgressData);
        }
    }
    public bool RemoveDailyQuest(string id)
    {
        var index = dailyQuests.FindIndex(quest => quest._id == id);
        if (index > -1)
        {
            dailyQuests.RemoveAt(index);
            return true;
        }
        return false;
    }
    #endregion
    #region Tests
    /// <summary>
    /// Returns the stored pass count, not the attempts field, or -1 when the test has never been
    /// answered.
    /// </summary>
    public int TestAttempts(string id)
    {
        var index = IndexTestInSave(id);
        if (index >= 0)
            return testCompleations[index].quantity;
        else
            return -1;
    }
    public int IndexTestInSave(string id)
    {
        return testCompleations.FindIndex(test =>
        {
            return test.itemId == id;
        });
    }
    public TestCompletionData GetTestCompletionData(string id)
    {
        var index = IndexTestInSave(id);
        if (index <= -1) return null;
        return testCompleations[index];
    }
    [JsonIgnore]
    public int QuantityGoodAttemptsTests => testCompleations.Where(test => test.quantity != -5000).Sum(test => Math.Abs(test.quantity));
    /// <summary>
    /// Same sum as QuantityGoodAttemptsTests, restricted to tests that TestsRepository lists under
    /// the given tag.
    /// </summary>
    public int QuantityGoodAttemptsTestsByTag(string tag)
    {
        return testCompleations.Where(test => test.quantity != -5000 && TestsRepository.Instance.TestsByTag[tag].Any((data) => data._id == test.itemId)).Sum(test => Math.Abs(test.quantity));
    }
    /// <summary>
    /// Updates or creates the test's record, stamps it with the server time, and saves the whole
    /// game. A pass adds one and resets attempts, and a failure zeroes the pass count and adds an
    /// attempt. Giving up turns a positive count negative, for example 3 becomes -3, and turns 0
    /// into -5000. A count that is already negative stays as it is.
    /// </summary>
    public void UserAnsweredOnTest(string id, TestResult.Status answerState, string serverTime, bool minimizeCoolDown = false)
    {
        int index = testCompleations.FindIndex(test => test.itemId == id);
        if (index > -1)
        {
            switch (answerState)
            {
                case TestResult.Status.Passed:
                    testCompleations[index].quantity += 1;
                    testCompleations[index].attempts = 0;
                    break;

                case TestResult.Status.Failed:
                    testCompleations[index].quantity = 0;
                    testCompleations[index].attempts += 1;
                    break;

                case TestResult.Status.GiveUp:
                    if (testCompleations[index].quantity == 0)
                        testCompleations[index].quantity = -5000;
                    if (testCompleations[index].quantity > 0)
                        testCompleations[index].quantity = -testCompleations[index].quantity;
                    break;
            }
            testCompleations[index].answeringDateTime = serverTime;
            testCompleations[index].minimizeCoolDown = minimizeCoolDown;
            // Every answer to a known test marks it blocked and records whether the cooldown is
            // shortened.
            testCompleations[index].blockedTest = true;
        }
        else
        {
            // A first-time answer is stored as 1 for a pass, 0 for a failure and -5000 for giving
            // up, matching what the update branch would produce from zero.
            int testCompleated = 0;
            switch (answerState)
            {
                case TestResult.Status.Passed:
                    testCompleated = 1;
                    break;

                case TestResult.Status.Failed:
                    testCompleated = 0;
                    break;

                case TestResult.Status.GiveUp:
                    testCompleated = -5000;
                    break;
            }
            AddTestToCompleations(id, testCompleated, serverTime, minimizeCoolDown);
        }
        SaveController.Instance.SaveObject();
    }
    public void AddTestToCompleations(string id, int count, string dataTime, bool minimizeCoolDown)
    {
        testCompleations.Add(new TestCompletionData(id, count, dataTime, minimizeCoolDown, true, 1));
    }
    #endregion
    #region Craft
    public void AddCraft(string id)
    {
        crafts.Add(id);
    }
    #endregion
    #region Giftss
    /// <summary>
    /// Replaces all gifts, with each id adding one to its entry. Example: ["a", "a", "b"] gives a:2
    /// and b:1.
    /// </summary>
    public void SetGifts(List<string> ids)
    {
        gifts.Clear();
        foreach (var id in ids)
        {
            AddToThingDataList(id, 1, gifts);
        }
    }
    public int GetGiftsCount()
    {
        return gifts.Sum((gift) => gift.quantity);
    }
    #endregion
    #region Inventory

    /// <summary>
    /// Rebuilds the inventory from the gift list. Gift quantities are copied in, and entries with
    /// the same id are merged.
    /// </summary>
    public void SetupThings()
    {
        things.Clear();
        foreach (var thing in gifts)
        {
            AddToThingDataList(thing.itemId, thing.quantity, things);
        }
    }

    /// <summary>
    /// The callback receives a new list holding the gift entries, not the old inventory. The
    /// inventory is emptied before the callback runs.
    /// </summary>
    public void ResetThings(Action<List<ThingData>> callback)
    {
        var previousThings = new List<ThingData>(gifts);
        things.Clear();
        callback(previousThings);
    }

    /// <summary>
    /// A thing counts as held only when the current project step lists it and its inventory
    /// quantity reaches that step item's version. Example: a step item with version 2 needs a
    /// quantity of at least 2. When the item is found, project must be set.
    /// </summary>
    public bool HasThing(string id)
    {
        var foundedThing = GetThing(id);
        return foundedThing != null && project.CurrentStep.items.Any(thing => thing._id == id && thing.version <= foundedThing.quantity);
    }

    /// <summary>
    /// The quest controller is told about the id after the inventory has already changed.
    /// </summary>
    public void AddThing(string id, int quantity)
    {
        AddToThingDataList(id, quantity, things);
        QuestController.Instance.ReportGotThing(id);
    }

    /// <summary>
    /// Adds to an existing entry with the same id, or appends a new entry, so each id appears at
    /// most once in the list.
    /// </summary>
    private void AddToThingDataList(string id, int quantity, List<ThingData> list)
    {
        int index = list.FindIndex(item => item.itemId == id);
        if (index > -1)
        {
            list[index].quantity += quantity;
        }
        else
        {
            list.Add(new ThingData(id, quantity));
        }
    }

    public List<ThingData> FindThings(HashSet<string> idSet)
    {
        return things.Where(thing => idSet.Contains(thing.itemId)).ToList();
    }

    public void RemoveThings(HashSet<string> idSet)
    {
        // The indexes are looked up lazily, one per id as the loop runs, so each lookup sees the
        // removals made before it. Ids not in the inventory are skipped.
        foreach (var index in 
            idSet
            .Select(GetThingIndex)
            .Where((index) => index > -1))
        {
            things.RemoveAt(index);
        }
    }

    private int GetThingIndex(string id)
    {
        return things.FindIndex(thing => thing.itemId == id);
    }

    /// <summary>
    /// Each entry's version is the amount to take away. An inventory entry that reaches zero or
    /// less is removed, and ids that are not held are ignored.
    /// </summary>
    public void RemoveThings(List<MongoDbData> thingsList)
    {
        foreach (var thing in thingsList)
        {
            var founded = GetThing(thing._id);
            if (founded is null)
                continue;
            
            founded.quantity -= thing.version;
            if (founded.quantity <= 0)
            {
                things.RemoveAt(GetThingIndex(founded.itemId));
            }
        }
    }

    /// <summary>
    /// Removes the whole entry whatever its quantity.
    /// </summary>
    public void RemoveThings(string id)
    {
        if(GetThing(id) is not null)
            things.RemoveAt(GetThingIndex(id));
    }

    public ThingData GetThing(string id)
    {
        int index = GetThingIndex(id);
        return index > -1 ? things[index] : null;
    }

    /// <summary>
    /// Returns the live inventory list, so changes made by callers change the save.
    /// </summary>
    public List<ThingData> GetThings()
    {
        return things;
    }
    /// <summary>
    /// Matches by substring, so an id of "gem" also returns an item whose id merely contains "gem".
    /// </summary>
    public List<ThingData> GetThingsContainsId(string id)
    {
        return things.Where(thing => thing.itemId.Contains( id)).ToList();
    }

    #endregion Inventory

    #region Projects
    [JsonIgnore]
    public bool HasActiveProject => project?.data != null && !string.IsNullOrEmpty(project.data._id);

    /// <summary>
    /// Returns 0 when there is no project, so callers cannot tell "no project" apart from the first
    /// step.
    /// </summary>
    public int GetProjectStepIndex()
    {
        if (project == null)
            return 0;
        else
            return project.stepIndex;
    }
    public void SetProjectStepIndex(int value)
    {
        if (project != null)
            project.stepIndex = value;
        else
            UnityEngine.Debug.LogError("project is NULL");
    }
    /// <summary>
    /// True only on the final step of the loaded project's steps list.
    /// </summary>
    [JsonIgnore]
    public bool IsProjectLastStep => project?.data != null && project.stepIndex == (project.data.steps.Count - 1);
    [JsonIgnore]
    public string LastCraft
    {
        // The most recently added craft is the last one in the list, or null when nothing has been
        // crafted.
        get
        {
            if (crafts.Count > 0)
                return crafts[crafts.Count - 1];
            else
                return null;
        }
    }
    public List<MongoDbData> GetStepThings()
    {
        // Returns an empty list rather than null when there is no active project.
        if (!HasActiveProject)
        {
            return new List<MongoDbData>();
        }
        return project.data.steps[project.stepIndex].items;
    }

    public string[] GetCurrentProjectCollection()
    {
        // The project comes from the controller for the current game stage, chosen by how many
        // projects are completed and by the stage.
        return CreateCollection(ProjectsControllersContainer.Instance
            .CurrentController(QuestController.Instance.CurrentGameStagesId)
            .GetCurrentProject(completedProjects, stage));
    }

    private string[] CreateCollection(ProjectData projectData)
    {

        var lastStep = projectData.steps.LastOrDefault().items;

        // The array is sized by the total quantity of the last step, where version holds the
        // count and a version below 1 counts as one. Items with version 0 or 1 each take one slot, and larger ones are repeated
        // version times, capped at size. For example, {a:1, b:3} gives ["a","b","b","b"].
        var size = lastStep.Sum(item => Math.Max(item.version, 1));
        var collection = new string[size];

        int index = 0;
        foreach (var item in lastStep.Where(item => item.version < 2))
        {
            collection[index] = item._id;
            ++index;
        }
        
        foreach (var item in lastStep.Where(item => item.version > 1))
        {
            for (int i = 0; i < item.version && index < size; ++index, ++i)
            {
                collection[index] = item._id;
            }
        }
        return collection;
    }

    /// <summary>
    /// Creates the project object on first use, then always reloads its data from completedProjects
    /// and stage.
    /// </summary>
    public void SetupProjectData()
    {
        if (project == null)
        {
            project = new Project();
        }
        project.SetData(completedProjects, stage);
    }
    public void CompleteProject(Action callback)
    {
        // The counter rises before the data is cleared and the callback runs, so the callback
        // already sees the new count.
        completedProjects++;
        project.ClearData();
        callback();
    }
    public void ResetProjectData()
    {
        // Project data is loaded from the count as it stands before the counter, step index and
        // crafts are reset.
        SetupProjectData();
        ClearProjectsData();
    }
    public void ClearProjectsData()
    {
        completedProjects = 0;
        SetProjectStepIndex(0);
        crafts.Clear();
    }

    /// <summary>
    /// Returns the current step's energy, or 0 when no project object exists.
    /// </summary>
    public int GetProjectEnergy()
    {
        if (project == null)
        {
            return 0;
        }
        else
        {
            return project.CurrentStep.energy;
        }
    }
    #endregion
    #region Quests
    public void ClearQuests()
    {
        quests.Clear();
    }
    #endregion
    public void SetSessionTime(string time)
    {
        lastSessionTime = time;
    }
    #region Additional data
    public string GetAdditionalDataJSON()
    {
        return additionalData;
    }
    public void SetAdditionalDataJSON(string newJSON)
    {
        additionalData = newJSON;
    }
    #endregion
    public enum ProjectState
    {
        None,
        Started,
        Ready
    }

    /// <summary>
    /// A crafted id is reported as Ready before the current project is looked at. If the project is
    /// missing, it is created and loaded first. After that, the id counts as Started only when it
    /// matches the loaded project's id.
    /// </summary>
    public ProjectState GetProjectState(string id)
    {
        if (crafts.Contains(id))
        {
            return ProjectState.Ready;
        }

        if(project == null)
            SetupProjectData();

        if (project.data._id == id)
        {
            return ProjectState.Started;
        }

        return ProjectState.None;
    }
}
