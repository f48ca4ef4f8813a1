/*
 * Runs the quest flow of a scene-based game. It keeps the running quests in RunningQuests, a
 * static registry of NPCs, and lists of scene items and interactables. Quests join the list
 * through EntryPointToNextQuest, the daily-quest checks and StartEventSideQuest. ChangeState or
 * ChangeStage then picks one high-priority container with CheckAndSetPriorityQuest and prepares
 * every quest with PrepareNextQuests. Each quest is created with OnQuestComplete and OnQuestFail
 * as callbacks, which record progress in the save, start the quests it opens, hand out rewards and
 * advance the stage. Work that needs a scene is queued through CheckCurrentSceneAndExecute until
 * SetCurrentScene runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Quests;
using Authorization;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Acts as a singleton through Instance, set in Setup. NPCs is static, so the NPC registry is
/// shared and outlives any one instance, while the quest, item and interactable lists belong to the
/// instance.
/// </summary>
public class QuestController : MonoBehaviour
{
    public static QuestController Instance { get; private set; }
    public string CurrentScene { get; private set; }
    public string PreviousScene { get; private set; }
    public string CurrentGameStagesId { get; private set; }

    /// <summary>
    /// Returns the first container flagged HighPriority, or null when none is.
    /// CheckAndSetPriorityQuest and ChangePriorityQuest clear every flag before setting one, so
    /// normally at most one is flagged.
    /// </summary>
    public QuestController.RunningQuestContainer GetHighPriorityQuestContainer()
    {
        return this.RunningQuests.FirstOrDefault((QuestController.RunningQuestContainer quest) => quest.HighPriority);
    }

    public Quest GetHighPriorityQuest()
    {
        return this.GetHighPriorityQuestContainer()?.Quest;
    }


    /// <summary>
    /// Item1 is true only when a priority quest exists and its Type equals type. Item2 is the
    /// priority quest whether or not the type matched, and null when there is none.
    /// </summary>
    public ValueTuple<bool, Quest> TryGetHighPriorityQuest(string type)
    {
        QuestController.RunningQuestContainer highPriorityQuestContainer = this.GetHighPriorityQuestContainer();
        bool isTypeMatch = highPriorityQuestContainer != null &&
                    highPriorityQuestContainer.Quest.Type == type;
        if (highPriorityQuestContainer == null)
        {
            return new ValueTuple<bool, Quest>(isTypeMatch, null);
        }
        else
        {
            return new ValueTuple<bool, Quest>(isTypeMatch, highPriorityQuestContainer.Quest);
        }
    }

    /// <summary>
    /// Looks up by Quest.Id through GetQuestIndexInRunning and returns null when no running quest
    /// has that id.
    /// </summary>
    public Quest GetQuestById(string id)
    {
        int questIndexInRunning = this.GetQuestIndexInRunning(id);
        if (questIndexInRunning <= -1)
            return null;
        return this.RunningQuests[questIndexInRunning].Quest;
    }

    public int GetQuestIndexInRunning(string id)
    {
        return this.RunningQuests.FindIndex((QuestController.RunningQuestContainer quest) => quest.Quest.Id == id);
    }

    public int GetPriorityQuestIndexInRunning()
    {
        return this.RunningQuests.FindIndex((QuestController.RunningQuestContainer quest) => quest.HighPriority);
    }

    /// <summary>
    /// Matches on the quest data's type string, not on the runtime class, unlike
    /// GetRunningQuestsByT.
    /// </summary>
    public IEnumerable<Quest> GetRunningQuestsByType(string type)
    {
        return RunningQuests.Where((QuestController.RunningQuestContainer value) => value.Quest.Data.type == type)
            .Select((container => container.Quest));
    }
    
    /// <summary>
    /// Filters by runtime type, so subclasses of T are included. The sequence is lazy, so it
    /// reflects RunningQuests at the moment it is enumerated.
    /// </summary>
    public IEnumerable<T> GetRunningQuestsByT<T>() where T : Quest
    {
        return RunningQuests.Where((QuestController.RunningQuestContainer value) => value.Quest is T)
            .Select(value => value.Quest as T);
    }

    public T GetFirstTQuestFromRunning<T>() where T : Quest
    {
        return (T) RunningQuests.FirstOrDefault((QuestController.RunningQuestContainer value) => value.Quest is T)?
               .Quest;
    }

    /// <summary>
    /// Copies the matches into a list before invoking the action, so the action may add to or
    /// remove from RunningQuests (for example by completing a quest) without breaking the
    /// enumeration. Returns false, and invokes nothing, when no running quest is a T.
    /// </summary>
    public bool TryExecuteInRunningQuests<T>(Action<T> action) where T : Quest
    {
        List<T> resultList = new List<T>(GetRunningQuestsByT<T>());
        if (resultList.Count < 1)
            return false;
        foreach (T quest in resultList)
            action.Invoke(quest);

        return true;
    }
    
    /// <summary>
    /// Same copying as TryExecuteInRunningQuests, without reporting whether anything matched.
    /// </summary>
    public void ExecuteInRunningQuests<T>(Action<T> action) where T : Quest
    {
        List<T> resultList = new List<T>(GetRunningQuestsByT<T>());
        foreach (T quest in resultList)
            action.Invoke(quest);
    }    
    /// <summary>
    /// Turns the class name into a data type by deleting every "Quest" substring: GotoQuest gives
    /// "Goto" and OpenCardsQuest gives "OpenCards". It then matches that against Data.type, so a
    /// running quest counts only if its data type string equals that trimmed name.
    /// </summary>
    public void ExecuteInRunningQuestsOnlyT<T>(Action<Quest> action) where T : Quest
    {
        string type = typeof(T).Name?.Replace("Quest", "");
        List<Quest> resultList = new List<Quest>(GetRunningQuestsByType(type));
        foreach (Quest quest in resultList)
            action.Invoke(quest);
    }

    public bool ExistQuestInRunningQuests<T>() where T : Quest
    {
        return GetRunningQuestsByT<T>().Any();
    }

    /// <summary>
    /// Callers must pass a valid index: RemoveAt throws for an index outside the list. The collect
    /// GUI entry for the quest id is dropped along with it.
    /// </summary>
    private void RemoveQuestFromRunning(int indexInRunning, string questId)
    {
        RunningQuests.RemoveAt(indexInRunning);
        CollectGUIController.Instance.RemoveCollectData(questId);
    }

    /// <summary>
    /// True only when the current high-priority quest has type BIG_OPEN_THEME_QUEST_TYPE.
    /// </summary>
    public bool NorlalinHistoryRunning()
    {
        return TryGetHighPriorityQuest(BIG_OPEN_THEME_QUEST_TYPE).Item1;
    }

    /// <summary>
    /// Does nothing when no quest holds high priority.
    /// </summary>
    public void FailRunningQuest()
    {
        GetHighPriorityQuest()?.Fail();
    }

    /// <summary>
    /// Also silences every registered NPC after resetting the priority quest.
    /// </summary>
    public void ResetRunningQuest()
    {
        GetHighPriorityQuest()?.Reset();
        ShutUpEveryoneNPC();
    }

    /// <summary>
    /// Swaps the high-priority container with the last entry through SwapElements.
    /// StartEventSideQuest calls it before appending a new quest, so the old priority quest ends up
    /// behind the other existing entries.
    /// </summary>
    private void PriorityQuestToLastPosition()
    {
        int index = GetPriorityQuestIndexInRunning();
        RunningQuests.SwapElements(index, RunningQuests.Count - 1);
    }

    private void Awake()
    {
        Setup();
    }

    /// <summary>
    /// The first instance becomes Instance. A later instance destroys its own GameObject and
    /// returns before subscribing, unless PreloaderContent.outOfAccount is set. In that case the
    /// old instance's events are reset and the new one takes over. Only instances that reach the
    /// end subscribe to the purchase and deck-selector side-quest events.
    /// </summary>
    public void Setup()
    {
        if (Instance == null)
            Instance = this;
        else if (!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            ClearInstanceEvents();
            Instance = this;
        }

        CardsAppPurchaseController.SideQuestEvent += PurchaseEventHandler;
        CardsAppDeckSelector.SideQuestEvent += UnLockThemeEventHandler;
    }

    /// <summary>
    /// Runs while Instance still points at the old controller, so it empties that object's event
    /// lists. The re-added handler reads Instance when it fires, so it updates the staged GUI of
    /// whichever controller is current by then.
    /// </summary>
    private static void ClearInstanceEvents()
    {
        Instance.OnStateChanged = () => { };
        Instance.OnStageChanged = () => { };
        Instance.OnStateReady = () => { };
        Instance.OnStageReady = () => { };
        Instance.OnThingAdded = () => { };
        Instance.OnQuestSceneIsSet = () => { };
        Instance.OnStageChanged += () => Instance.SetStageForAllStagedGui(Instance.Stage);
    }

    /// <summary>
    /// Returns -1 when no registered NPC has the id.
    /// </summary>
    private static int GetNPCIndex(string id)
    {
        return NPCs.FindIndex((NPC npc) => npc.Id == id);
    }

    public static bool ContainsNPC(string id)
    {
        return GetNPCIndex(id) > -1;
    }

    public static NPC GetNPC(string id)
    {
        int npcIndex = GetNPCIndex(id);
        if (npcIndex <= -1)
            return null;
        return NPCs[npcIndex];
    }

    public static bool SomeOneNPCTalking()
    {
        return NPCs.Any((NPC npc) => npc.IsTalkingNow);
    }

    /// <summary>
    /// The tuple's flag is true exactly when a talking NPC was found, and npc is then the first
    /// talking one in registration order.
    /// </summary>
    public static (bool npcTalking, NPC npc) GetTalkingNPC()
    {
        NPC npc = NPCs.FirstOrDefault((NPC talking) => talking.IsTalkingNow);
        return new ValueTuple<bool, NPC>(npc != null, npc);
    }

    public void RemoveNpc(string id)
    {
        int npcIndex = GetNPCIndex(id);
        if (npcIndex > -1)
            NPCs.RemoveAt(npcIndex);
    }

    /// <summary>
    /// Keeps Ids unique: an NPC with an Id already present replaces the old entry in place instead
    /// of being added twice.
    /// </summary>
    public void AddNpc(NPC npc)
    {
        int npcIndex = GetNPCIndex(npc.Id);
        if (npcIndex < 0)
            NPCs.Add(npc);
        else
            NPCs[npcIndex] = npc;
    }

    /// <summary>
    /// Only the first condition is checked. If its type is "Freeze", its item is read as an NPC id
    /// and that NPC, when registered, is frozen. Empty condition lists are ignored.
    /// </summary>
    public void FreezingNpc(QuestData questData)
    {
        if (questData.conditions.Count == 0 ||
            questData.conditions[0].type != "Freeze")
            return;
        NPC npc = GetNPC(questData.conditions[0].item);
        if (npc != null)
            npc.Freeze("off", false);
    }

    public void UnFreezeNpcs()
    {
        foreach (NPC npc in NPCs)
            npc.UnFreeze();
    }

    public void ClearEveryOneNPCTalkingQueue()
    {
        NPCs.ForEach((NPC npc) => npc.ClearTalkingQueue());
    }

    public static void ShutUpEveryoneNPC()
    {
        NPCs.ForEach((NPC npc) => npc.ShutUp());
    }
    /// <summary>
    /// Silences every NPC whose Id differs from notShutUpNpc. Passing an id that no NPC has
    /// silences all of them.
    /// </summary>
    public static void ShutEveryoneExceptOne(string notShutUpNpc)
    {
        foreach (NPC npc in NPCs.Where((NPC npc) => npc.Id != notShutUpNpc))
            npc.ShutUp();
    }
    public static void RestEveryOneNpc()
    {
        foreach (NPC npc in NPCs)
            npc.Rest();
    }

    /// <summary>
    /// Fails the quest of every NPC holding a quest whose data type is "Collect".
    /// </summary>
    public static void ResetCollectibles()
    {
        foreach (NPC npc in NPCs.Where((NPC npc) => npc.Quest != null && npc.Quest.Data.type == "Collect"))
            npc.Quest.Fail();
    }

    /// <summary>
    /// Counts only entries that are non-null and whose Model is non-null, so items whose model has
    /// gone are never returned.
    /// </summary>
    public List<Item> FindItemById(string id)
    {
        return Items.FindAll((Item item) => item != null && item.Model != null && item.Id == id);
    }

    public void AddItem(Item item)
    {
        Items.Add(item);
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt only shifts entries that were already checked. Entries
    /// that are null or have no Model are removed.
    /// </summary>
    public void RemoveDestroyingItems()
    {
        if (Items.Count < 1)
            return;
        for (int i = Items.Count - 1; i >= 0; i--)
        {
            if (Items[i] == null || Items[i].Model == null)
                Items.RemoveAt(i);
        }
    }

    /// <summary>
    /// Deactivates every live item. ActivateItem(false) is assumed to mark them inactive, as the
    /// name of this reset suggests.
    /// </summary>
    public void ResetItemsStatus()
    {
        List<Item> items = Items.FindAll((Item item) => item != null && item.Model != null);
        foreach (Item thing in items)
            thing.ActivateItem(false);
    }

    /// <summary>
    /// Returns every live interactable whose Id is in ids. Duplicate ids in the list do not produce
    /// duplicate results.
    /// </summary>
    public List<Interactable> FindInteractableById(List<string> ids)
    {
        return Interactables.FindAll((Interactable item) =>
            item != null && item.Model != null && ids.Contains(item.Id));
    }

    public void AddInteractable(Interactable interactable)
    {
        Interactables.Add(interactable);
    }

    public void RemoveDestroyingInteractables()
    {
        if (Interactables.Count < 1)
            return;
        for (int i = Interactables.Count - 1; i >= 0; i--)
        {
            if (Interactables[i] == null || Interactables[i].Model == null)
                Interactables.RemoveAt(i);
        }
    }

    /// <summary>
    /// Clears the incoming quests of every live interactable, so none keeps waiting for a quest.
    /// </summary>
    public void StopWaitingAllInteractables()
    {
        List<Interactable> collections = Interactables.FindAll((Interactable item) =>
            item != null && item.Model != null);
        foreach (Interactable collection in collections)
            collection.ClearIncomingQuests();
    }

    /// <summary>
    /// Reacts only to UnLockTheme. data is read as the theme string, and the first event side quest
    /// of the current scene with any condition whose item equals that theme is started after all
    /// NPCs are silenced. When no quest matches, nothing happens.
    /// </summary>
    private void UnLockThemeEventHandler(EventSideQuestType eventSideQuestType, object data)
    {
        if (eventSideQuestType != EventSideQuestType.UnLockTheme)
            return;
        string theme = data as string;

        NpcQuestData eventSideQuestData = GetEventSideQuests()
            .FirstOrDefault(quest => quest.QuestData.conditions.Any(cond => cond.item == theme));

        if (eventSideQuestData != null)
        {
            ShutUpEveryoneNPC();
            StartEventSideQuest(eventSideQuestData);
        }
    }

    private void PurchaseEventHandler(EventSideQuestType eventSideQuestType, object data)
    {
    }

    /// <summary>
    /// Gathers the event side quests of every NPC in the current scene's data. It needs
    /// CurrentScene to be set, since the scene controller is looked up by it.
    /// </summary>
    public IEnumerable<NpcQuestData> GetEventSideQuests()
    {
        return SceneControllersContainer.Instance.CurrentController(CurrentScene).SceneData.npcs
            .SelectMany(npcData => npcData.EventSideQuests.Values);
    }

    /// <summary>
    /// The order matters. Lowering every flag before CreateEventSideQuest appends its high-priority
    /// container leaves the new quest as the only flagged entry. ChangeState then runs
    /// CheckAndSetPriorityQuest, which stops at the first flagged container and so keeps the new
    /// quest as the priority.
    /// </summary>
    public void StartEventSideQuest(NpcQuestData sideQuestData)
    {
        PriorityQuestToLastPosition();
        LowerPriorityEveryOneQuests();
        CreateEventSideQuest(sideQuestData);
        ChangeState();
    }

    /// <summary>
    /// Creates the quest for the NPC named in the side-quest data, which may be null if that NPC is
    /// not registered. It records the start and the high priority in the save before adding the
    /// container, typed EventSideQuest and flagged high priority.
    /// </summary>
    private void
        CreateEventSideQuest(NpcQuestData sideQuestData)
    {
        Quest newQuest = Quest.SilentCreate(sideQuestData.QuestData, GetNPC(sideQuestData.NPC),
            OnQuestComplete, OnQuestFail);
        SaveController.Instance.GetGameDataFromSave.StartQuest(new List<QuestProgressData>
            {
                new QuestProgressData(
                    newQuest.Id)
            }
        );
        SaveController.Instance.GetGameDataFromSave.ChangeQuestPriority(newQuest.Id, true);
        RunningQuests.Add(new QuestController.RunningQuestContainer(newQuest, QuestType.EventSideQuest, true));
    }

    /// <summary>
    /// True when the current scene state has no entry for the NPC, or its ActiveQuests is null or
    /// empty. The conditions short-circuit, so the dictionary is indexed only after ContainsKey
    /// succeeds.
    /// </summary>
    public bool NotFoundActiveQuestsForNpc(string npcName)
    {
        return !SceneControllersContainer.Instance.CurrentSceneState.npcs.ContainsKey(npcName) ||
               SceneControllersContainer.Instance.CurrentSceneState.npcs[npcName].ActiveQuests == null ||
               SceneControllersContainer.Instance.CurrentSceneState.npcs[npcName].ActiveQuests.Count == 0;
    }

    /// <summary>
    /// Lets a player skip a school-build quest whose rewards they already own. It applies only to
    /// the Taldania build outside arcade mode. If any reward is "book" or is not in the save, the
    /// quest runs normally.
    /// </summary>
    public bool GetCurrentQuestForSchool(QuestData questData, NPC npc)
    {
        if (VersionController.Instance.Build != Build.Taldania || LevelController.isArcade)
            return false;
        foreach (QuestData.Reward reward in questData.rewards)
        {
            if (reward.item == "book" || !SaveController.Instance.CheckThingInSave(reward.item))
                return false;
        }

        // The complete callback only invokes the action it is handed, so FastComplete does not go
        // through OnQuestComplete. The save is therefore updated by hand below: the quest is
        // completed and its open quests are started before the state or stage change.
        Quest schoolQuest = Quest.SilentCreate(questData, npc,
            (Action res, Quest data) =>
            {
                if (res != null)
                    res();
            }, null);
        schoolQuest.FastComplete();
        SaveController.Instance.GetGameDataFromSave.CompleteQuest(questData._id);
        SaveController.Instance.GetGameDataFromSave.StartQuest(questData.openQuests.Select(qst => new QuestProgressData(qst))
            .ToList());
        if (CheckStageChange(questData._id))
            ChangeStage();
        else
            ChangeState();
        return true;
    }

    /// <summary>
    /// When the NPC has active quests, the first one is offered to GetCurrentQuestForSchool, and
    /// the method stops if that completed it. Otherwise each active quest is added as a new
    /// container, typed DailyQuest or MainQuest by the save, or, if already running, its container
    /// is replaced to take the new high-priority flag. The NPC's running daily quest is checked in
    /// every case.
    /// </summary>
    public void EntryPointToNextQuest(NPC npc)
    {
        if (!NotFoundActiveQuestsForNpc(npc.Id))
        {
            // Copies ActiveQuests before the loop, so changes that quest creation makes to the
            // scene state do not affect this pass.
            List<QuestDataWithPriority> activeQuests =
                new List<QuestDataWithPriority>(
                    SceneControllersContainer.Instance.CurrentSceneState.npcs[npc.Id].ActiveQuests);

            if (GetCurrentQuestForSchool(activeQuests[0].QuestData, npc))
                return;
            foreach (QuestDataWithPriority activeQuest in activeQuests)
            {
                int indexQuestRunning = GetQuestIndexInRunning(activeQuest.QuestData._id);
                if (indexQuestRunning < 0)
                {
                    RunningQuests.Add(new QuestController.RunningQuestContainer(
                        Quest.SilentCreate(
                            activeQuest.QuestData, npc,
                            OnQuestComplete,
                            OnQuestFail),
                        SaveController.Instance.CheckDailyQuest(activeQuest.QuestData._id)
                            ? QuestType.DailyQuest
                            : QuestType.MainQuest,
                        activeQuest.highPriority));
                }
                else
                {
                    RunningQuests[indexQuestRunning] = new QuestController.RunningQuestContainer(
                        RunningQuests[indexQuestRunning].Quest,
                        RunningQuests[indexQuestRunning].PriorityQuest, activeQuest.highPriority);
                }
            }
        }

        CheckStartDailyQuest(npc.Id);
    }

    /// <summary>
    /// Adds the daily quest the save reports as due at currentTime, unless a quest with that id is
    /// already running. Unlike the private overload, it records the start, prepares the quest as
    /// non-priority right away, and fires OnStateReady.
    /// </summary>
    public void CheckStartDailyQuest(DateTime currentTime)
    {
        DailyQuestProgressData dailyQuestProgressData;
        if (SaveController.Instance.CheckStartDailyQuest(currentTime, out dailyQuestProgressData))
        {
            if (GetQuestIndexInRunning(dailyQuestProgressData._id) > -1)
                return;
            QuestController.RunningQuestContainer container = new QuestController.RunningQuestContainer(
                    Quest.CreateDailyQuest(dailyQuestProgressData, OnQuestComplete, OnQuestFail),
                    QuestType.DailyQuest,
                    false
            );
            RunningQuests.Add(container);
            SaveController.Instance.GetGameDataFromSave.StartQuest(new List<QuestProgressData>
            {
                new QuestProgressData(dailyQuestProgressData._id)
            });
            container.Quest.SetPriorityDependentFunctions(false);
            container.Quest.Prepare();
            OnStateReady();
        }
    }

    /// <summary>
    /// Restores the running daily quest only when it belongs to this NPC. An existing container
    /// keeps its quest and type but takes the saved priority flag.
    /// </summary>
    private void CheckStartDailyQuest(string npc)
    {
        DailyQuestProgressData container;
        if (SaveController.Instance.CheckRunningDailyQuest(out container) &&
            container.npcId == npc)
        {
            int indexInRunning = GetQuestIndexInRunning(container._id);
            if (indexInRunning < 0)
            {
                RunningQuests.Add(new QuestController.RunningQuestContainer(
                        Quest.CreateDailyQuest(container, OnQuestComplete, OnQuestFail),
                        QuestType.DailyQuest,
                        false
                    ));
            }
            else
            {
                RunningQuests[indexInRunning] = new QuestController.RunningQuestContainer(
                    RunningQuests[indexInRunning].Quest, RunningQuests[indexInRunning].PriorityQuest,
                    container
                        .priorityQuest);
            }
        }
    }

    /// <summary>
    /// Picks the quest to flag. An already flagged container wins and ends the scan. Otherwise a
    /// main quest replaces the choice only when nothing or a main quest was chosen, so the last
    /// main quest wins among main quests. The first event side quest replaces anything that is not
    /// an event side quest. A daily quest always replaces the choice. Trace: [Main A, Daily B, Main
    /// C] picks A, then B, and C cannot replace a daily quest, so B wins. [Event E, Main A] picks
    /// E. Returns false on an empty list, leaving every flag untouched.
    /// </summary>
    private bool CheckAndSetPriorityQuest()
    {
        int priorityQuestIndex = -1;
        for (int i = 0; i < RunningQuests.Count; i++)
        {
            if (RunningQuests[i].HighPriority)
            {
                priorityQuestIndex = i;
                break;
            }

            //MainQuests
            if (RunningQuests[i].PriorityQuest == QuestType.MainQuest)
            {
                if (priorityQuestIndex < 0 || RunningQuests[priorityQuestIndex].PriorityQuest == QuestType.MainQuest)
                {
                    priorityQuestIndex = i;
                }

                continue;
            }

            //EventSideQuests
            if (RunningQuests[i].PriorityQuest == QuestType.EventSideQuest)
            {
                if (priorityQuestIndex < 0 || RunningQuests[priorityQuestIndex].PriorityQuest != QuestType.EventSideQuest)
                {
                    priorityQuestIndex = i;
                }

                continue;
            }

            //DailyQuests
            if (RunningQuests[i].PriorityQuest == QuestType.DailyQuest)
            {
                priorityQuestIndex = i;
            }
        }

        if (priorityQuestIndex < 0)
            return false;
        // Clears every flag first, so exactly one container ends up flagged, and persists that
        // choice in the save.
        LowerPriorityEveryOneQuests();
        RunningQuests[priorityQuestIndex] = new QuestController.RunningQuestContainer(
            RunningQuests[priorityQuestIndex].Quest, RunningQuests[priorityQuestIndex].PriorityQuest, true);
        SaveController.Instance.GetGameDataFromSave.ChangeQuestPriority(
            RunningQuests[priorityQuestIndex].Quest.Id, true);
        return true;
    }

    /// <summary>
    /// Logs an error and changes nothing when the id is not running. Otherwise the flags are moved
    /// to that quest, which is stored in the save, and all quests are prepared again before
    /// OnStateReady.
    /// </summary>
    public void ChangePriorityQuest(string newPriorityQuest)
    {
        int indexQuestInRunning = GetQuestIndexInRunning(newPriorityQuest);
        if (indexQuestInRunning > -1)
        {
            LowerPriorityEveryOneQuests();
            SaveController.Instance.GetGameDataFromSave.ChangeQuestPriority(newPriorityQuest, true);
            RunningQuests[indexQuestInRunning] = new QuestController.RunningQuestContainer(
                RunningQuests[indexQuestInRunning].Quest, RunningQuests[indexQuestInRunning].PriorityQuest, true);
            PrepareNextQuests();
            OnStateReady();
            return;
        }

        Debug.LogError("Not found quest in running. Not possible change priority quest");
    }

    /// <summary>
    /// Handles only quests with an NPC. Sorting descending on HighPriority puts the priority
    /// container first, so its label is set and its speeches are applied before any other quest. A
    /// later quest sets its NPC's speeches only when CurrentNPCSpeeches is null at that moment.
    /// </summary>
    private void PrepareNextQuests()
    {
        foreach (QuestController.RunningQuestContainer container in
            RunningQuests.Where((QuestController.RunningQuestContainer container) =>
                    container.Quest.Npc != null)
                .OrderByDescending(
                    (QuestController.RunningQuestContainer container) => container.HighPriority))
        {
            if (container.HighPriority)
            {
                QuestGUI.Instance.SetCurrentQuestLabel(LanguageControl.languagecontrol.GetbyIndex(container.Quest
                    .Data.name));
            }

            if (container.Quest.Npc.CurrentNPCSpeeches == null ||
                container.HighPriority)
                container.Quest.Npc.SetSpeeches(container.Quest.Data.speeches);
            container.Quest.SetPriorityDependentFunctions(container.HighPriority);
            container.Quest.Prepare();
        }
    }

    private void LowerPriorityEveryOneQuests()
    {
        foreach (QuestController.RunningQuestContainer runningQuest in RunningQuests)
            runningQuest.SetRunning(false);
    }

    public void AddStagedGuiToList(StagedGUI stagedGui)
    {
        currentStagedGuiObject.Add(stagedGui);
    }

    public void RemoveStagedGuiFromList(StagedGUI stagedGui)
    {
        currentStagedGuiObject.Remove(stagedGui);
    }

    /// <summary>
    /// Logs and stops when the quest is no longer running. Otherwise the container is removed
    /// first, so GetHighPriorityQuestContainer below does not see the finished quest's flag. Open
    /// quests are started only when FindQuestData finds them on an NPC in an active scene, and that
    /// NPC's id is remembered.
    /// </summary>
    private void OnQuestComplete(Action callback, Quest quest)
    {
        int indexRunningQuest = GetQuestIndexInRunning(quest.Data._id);
        if (indexRunningQuest < 0)
        {
            Debug.Log("Quest chain break or ended");
            return;
        }

        // Read before the removal, because the container is gone afterwards. It selects the energy
        // reward type passed to Reward.
        bool dailyQuestCompleted = RunningQuests[indexRunningQuest].PriorityQuest == QuestType.DailyQuest;
        RemoveQuestFromRunning(indexRunningQuest, quest.Id);
        CompleteDailyQuest(quest.Data._id);
        List<string> nextQuestNpcs = new List<string>();
        var nextQuests = new List<QuestProgressData>();
        foreach (string questId in quest.Data.openQuests.Where((string questId) => !string.IsNullOrEmpty(questId)))
        {
            NPCData nextQuestNpcData;
            if (FindQuestData(questId, out nextQuestNpcData) != null)
            {
                nextQuestNpcs.Add(nextQuestNpcData._id);
                nextQuests.Add(new QuestProgressData(questId));
            }
        }

        SaveController.Instance.GetGameDataFromSave.CompleteQuest(quest.Data._id);
        if (nextQuests.Count > 0)
        {
            // Only the last opened quest gets a priority flag in the save, and only when no
            // running quest still holds priority.
            nextQuests.Last().SetQuestPriority(GetHighPriorityQuestContainer() == null);
            SaveController.Instance.GetGameDataFromSave.StartQuest(nextQuests);
        }

        // Runs before SaveObject because CheckStageChange may increment Stage, which lives in the
        // save data, so the new stage is stored too.
        bool stageChanged = CheckStageChange(quest.Data._id);
        SaveController.Instance.SaveObject();
        // The NPC says Ok only for a visible quest whose NPC is not also the giver of a quest this
        // one just opened. The state or stage change waits until the reward dialog has finished.
        Reward(quest, data =>
        {
            callback?.Invoke();
            if (!quest.Data.hidden && quest.Npc != null && !nextQuestNpcs.Contains(quest.Npc.Id))
            {
                quest.Npc.Ok();
            }

            if (stageChanged)
                ChangeStage();
            else
                ChangeState();
        }, dailyQuestCompleted ? EnergyRewardType.ForDailyQuest : EnergyRewardType.ForQuest);
    }

    /// <summary>
    /// Like OnQuestComplete, this method checks the index before RemoveQuestFromRunning.
    /// A quest that is not running is not removed, and the rest still runs. Every open quest is started
    /// here without a FindQuestData lookup.
    /// </summary>
    private void OnQuestFail(Action callback, Quest quest)
    {
        // Removal uses quest.Data._id both to find the entry and to drop the collect GUI data.
        // OnQuestComplete passes quest.Id to RemoveQuestFromRunning.
        int indexToRemove = GetQuestIndexInRunning(quest.Data._id);
        if (indexToRemove > -1)
            RemoveQuestFromRunning(indexToRemove, quest.Data._id);
        CompleteDailyQuest(quest.Data._id);

        List<QuestProgressData> nextQuests = quest.Data.openQuests.Where((string qst) => !string.IsNullOrEmpty(qst)).Select(
            (string _quest) => new QuestProgressData(_quest)).ToList();
        SaveController.Instance.GetGameDataFromSave.CompleteQuest(quest.Data._id);
        if (nextQuests.Count > 0)
        {
            nextQuests.Last().SetQuestPriority(GetHighPriorityQuestContainer() == null);
            SaveController.Instance.GetGameDataFromSave.StartQuest(nextQuests);
        }

        SaveController.Instance.SaveObject();
        // The callback runs before the state or stage change here, with no reward step in between.
        if (callback != null)
            callback();
        if (CheckStageChange(quest.Data._id))
            ChangeStage();
        else
            ChangeState();
    }

    /// <summary>
    /// Collects NPC data only from scene controllers whose GameObject is active and which have
    /// scene data.
    /// </summary>
    public List<NPCData> CurrentAvailableNPCData()
    {
        ICollection<QuestSceneController> sceneControllers = SceneControllersContainer.Instance.controllers.Values;
        return sceneControllers
            .Where((QuestSceneController sceneController) => sceneController.gameObject.activeSelf &&
                                                             sceneController.SceneData != null)
            .SelectMany((QuestSceneController controller) => controller.SceneData.npcs).ToList();
    }

    /// <summary>
    /// Returns the first NPC in active scenes whose Quests contain the id, and that NPC through the
    /// out parameter. Both results are null when nothing matches.
    /// </summary>
    public QuestData FindQuestData(string idOpenQuest, out NPCData npcFoundQuest)
    {
        List<NPCData> npcDataList = CurrentAvailableNPCData();
        int foundIndex = npcDataList.FindIndex((NPCData npc) => npc.Quests.ContainsKey(idOpenQuest));
        if (foundIndex > -1)
        {
            npcFoundQuest = npcDataList[foundIndex];
            return npcFoundQuest.Quests[idOpenQuest];
        }

        npcFoundQuest = null;
        return null;
    }
    /// <summary>
    /// Same search as FindQuestData over EventSideQuests, returning the quest data of the matching
    /// entry.
    /// </summary>
    public QuestData FindEventSideQuestData(string idOpenQuest, out NPCData npcFoundQuest)
    {
        List<NPCData> npcDataList = CurrentAvailableNPCData();
        int foundIndex = npcDataList.FindIndex((NPCData npc) => npc.EventSideQuests.ContainsKey(idOpenQuest));
        if (foundIndex > -1)
        {
            npcFoundQuest = npcDataList[foundIndex];
            return npcFoundQuest.EventSideQuests[idOpenQuest].QuestData;
        }

        npcFoundQuest = null;
        return null;
    }

    /// <summary>
    /// Compares the id with the end quest of the current stage and, on a match, increments Stage as
    /// a side effect. Example: at stage 4, finishing stage 4's endQuest moves Stage to 5 and
    /// returns true.
    /// </summary>
    private bool CheckStageChange(string id)
    {
        bool stageChanged = GameStagesControllersContainer.Instance.CurrentGameStages[Stage].endQuest == id;
        if (stageChanged)
            ++Stage;
        return stageChanged;
    }

    /// <summary>
    /// Every event starts with an empty handler, so the class can invoke them directly without null
    /// checks.
    /// </summary>
    public event System.Action OnStateChanged = () => { };
    public event System.Action OnStageChanged = () => { };
    public event System.Action OnStateReady = () => { };
    public event System.Action OnStageReady = () => { };
    public event System.Action OnThingAdded = () => { };
    public event Action OnQuestSceneIsSet = () => { };

    /// <summary>
    /// Stored in the save data, not in this object, so every read and write goes straight to the
    /// current save.
    /// </summary>
    public int Stage
    {
        get { return SaveController.Instance.GetGameDataFromSave.stage; }
        set { SaveController.Instance.GetGameDataFromSave.stage = value; }
    }

    public void SetStageForAllStagedGui(int stage)
    {
        foreach (StagedGUI stagedGui in currentStagedGuiObject)
            stagedGui.OnStageChanged(stage);
    }

    /// <summary>
    /// Filters the facts for the current stage's data and returns one at random. Random.Range with
    /// ints excludes the upper bound, so the index runs from 0 to Length - 1. Returns null after
    /// logging when none match.
    /// </summary>
    public Fact NextFact()
    {
        Fact[] filteredArray =
            FactsController.Instance.Filter(GameStagesControllersContainer.Instance.CurrentStageData(
                Stage == 25251 ? LevelController.Instance.Level.stage : Stage)).Values.ToArray();
        if (filteredArray.Length == 0)
        {
            Debug.LogError("NO FACTS FOUND for the stage");
            return null;
        }

        return filteredArray[UnityEngine.Random.Range(0, filteredArray.Length)];
    }

    /// <summary>
    /// Defers the check until a scene is set. The callback receives whether the object was shown.
    /// </summary>
    public void SetStagedObjectVisibilityAsync(IStaged obj, Action<bool> callback)
    {
        CheckCurrentSceneAndExecute(() => callback(SetStagedObjectVisibility(obj)));
    }

    /// <summary>
    /// Looks up the object's id among the current scene state's NPCs, then its items. An id found
    /// in neither is hidden and reported as inactive. Otherwise visibility follows IsActive for the
    /// current Stage.
    /// </summary>
    private bool SetStagedObjectVisibility(IStaged obj)
    {
        ItemData itemData;
        if (SceneControllersContainer.Instance.CurrentSceneState.npcs.ContainsKey(obj.Id))
            itemData = SceneControllersContainer.Instance.CurrentSceneState.npcs[obj.Id];
        else if (SceneControllersContainer.Instance.CurrentSceneState.items.ContainsKey(obj.Id))
            itemData = SceneControllersContainer.Instance.CurrentSceneState.items[obj.Id];
        else
        {
            obj.Show(false);
            return false;
        }

        bool isActive = itemData.IsActive(Stage);
        obj.Show(isActive);
        return isActive;
    }

    public void Initializing()
    {
        QuestGUI.Instance.SetSavedPlayerName();
    }

    /// <summary>
    /// Adds the current stage's start quests whose ids are not already in the save, then refreshes
    /// the scene state and fires OnStageChanged. When no quest can take priority it logs and
    /// returns before preparing, cleaning up or firing OnStageReady. GetDailyQuest is async void,
    /// so its request runs on without being awaited.
    /// </summary>
    public void ChangeStage()
    {
        foreach (QuestProgressData startQuestStage in
            GameStagesControllersContainer.Instance.CurrentController(CurrentGameStagesId).StartStage(Stage).Where(
                quest => SaveController.Instance.GetGameDataFromSave.quests.All(qst => qst._id != quest._id)))
            SaveController.Instance.GetGameDataFromSave.quests.Add(startQuestStage);
        GetDailyQuest("");
        SilentChangeState();
        OnStageChanged();
        if (!CheckAndSetPriorityQuest())
        {
            Debug.Log("NotFound available quests for prepare and start");
            return;
        }

        PrepareNextQuests();
        RemoveDestroyingItems();
        RemoveDestroyingInteractables();

        //Показ кнопки "к тестам" если есть тесты за стадию
        if (VersionController.Instance.testsByStage)
            TestsRepository.Instance.AddTestToTestsByStage();
        // Reports the new stage number as a QuestStageChanged user event.
        EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestStageChanged, Stage.ToString());
        OnStageReady();
    }

    /// <summary>
    /// The lighter path after a quest ends within a stage. OnStateReady fires only when
    /// CheckAndSetPriorityQuest found a quest to flag.
    /// </summary>
    public void ChangeState()
    {
        GetDailyQuest("");
        SilentChangeState();
        OnStateChanged();
        if (!CheckAndSetPriorityQuest())
            return;
        PrepareNextQuests();
        OnStateReady();
    }

    /// <summary>
    /// Applies the quest state to the current scene, when there is one, and saves.
    /// </summary>
    private void SilentChangeState()
    {
        InitState();
        SaveController.Instance.SaveObject();
    }

    private void InitState()
    {
        if (string.IsNullOrEmpty(CurrentScene))
            return;

        SceneControllersContainer.Instance.CurrentController(CurrentScene).SetQuestState();
    }

    public List<TestQuest> RunningTestsQuests()
    {
        return this.GetRunningQuestsByT<TestQuest>().ToList();
    }

    /// <summary>
    /// Returns the priority quest only when it is a TestQuest with HideAllTests set, and null in
    /// every other case.
    /// </summary>
    public Assets.Scripts.Quests.TestQuest PriorityEgoistTestQuest
    {
        get
        {
            Assets.Scripts.Quests.TestQuest priorityTestQuest =
                GetHighPriorityQuestContainer()?.Quest as Assets.Scripts.Quests.TestQuest;
            if (priorityTestQuest != null && priorityTestQuest.HideAllTests)
                return GetHighPriorityQuestContainer()?.Quest as  Assets.Scripts.Quests.TestQuest;
            return null;
        }
    }

    /// <summary>
    /// Passes the test answer to every running TestQuest. Since &amp;&amp; binds tighter than ||,
    /// the flag becomes true once any quest reports completion and that quest is the priority
    /// quest. It stays false when no test quest is running. A priority quest must exist whenever
    /// test quests run, because its Id is read without a null check.
    /// </summary>
    public void CompleteTestQuest(TestData testData, TestResult.Status resultStatus, out bool completePriorityQuest)
    {
        List<TestQuest> questContainers = RunningTestsQuests();
        completePriorityQuest = false;
        if (questContainers.Count < 1)
            return;
        string quest = GetHighPriorityQuest().Id;
        foreach (TestQuest questContainer in questContainers)
        {
            questContainer.AnswerOnTest(testData, resultStatus, out var boolTmp);
            completePriorityQuest = completePriorityQuest || boolTmp && quest == questContainer.Id;
        }
    }

    /// <summary>
    /// Does nothing in arcade mode. Otherwise, once a scene is set, the interactable waits on every
    /// running quest whose terminator is its id.
    /// </summary>
    public void SetMyTerminator(Interactable obj)
    {
        if (LevelController.isArcade) return;
            
        CheckCurrentSceneAndExecute(() =>
        {
            foreach (QuestController.RunningQuestContainer questContainer in RunningQuests
                .Where((QuestController.RunningQuestContainer quest) => quest.Quest.Data.terminator == obj.Id))
                obj.WaitForComplete(questContainer.Quest);
        });
    }

    /// <summary>
    /// Registers the quest with the interactable named as its terminator and with those named by
    /// "terminator" conditions. A part already recorded as a project part in the save is skipped,
    /// and the save is written afterwards.
    /// </summary>
    public void AddTerminators(Quest quest)
    {
        List<Interactable> foundInteractablesList =
            FindInteractableById(new List<string>() { quest.Data.terminator });
        foreach (Interactable interactable in
            foundInteractablesList.Where((Interactable interactable) =>
                !SaveController.Instance.CheckPartProjectInSave(quest.Data.terminator)))
            interactable.WaitForComplete(quest);

        if (quest.Data.conditions != null)
        {
            foreach (Interactable interactable in quest.Data.conditions.Where((QuestData.Condition condition) =>
                    condition.type == "terminator")
                .SelectMany((QuestData.Condition condition) =>
                    FindInteractableById(new List<string>() { condition.item }).Where(
                        (Interactable interactable) =>
                            !SaveController.Instance.CheckPartProjectInSave(condition.item))))
                interactable.WaitForComplete(quest);
        }

        SaveController.Instance.SaveObject();
    }

    /// <summary>
    /// Returns early when the quest has no main terminator, so condition terminators are then left
    /// waiting. Otherwise every interactable in the main and condition terminator ids stops waiting
    /// for this quest.
    /// </summary>
    public void StopWaitingTerminators(Quest quest)
    {
        if (string.IsNullOrEmpty(quest.Data.terminator))
            return;
        List<string> terminatorsId = new List<string>() { quest.Data.terminator };
        if (quest.Data.conditions != null && quest.Data.conditions.Count > 0)
            terminatorsId.AddRange((quest.Data.conditions
                .Where((QuestData.Condition condition) => condition.type == "terminator"))
                .Select((QuestData.Condition condition) => condition.item));
        foreach (Interactable interactable in FindInteractableById(terminatorsId))
            interactable.StopWaiting(quest);
    }

    /// <summary>
    /// True only when id is one of the four parts and the summed quantity of all four parts is
    /// exactly 4. The sum counts quantities, not distinct parts.
    /// </summary>
    private bool FoundArtifact(string id)
    {
        return Artefacts4.Contains(id) && Artifact4Count == 4;
    }

    private bool FoundBook(string id)
    {
        return id == "book";
    }

    private bool FoundCardItem(string id)
    {
        return id == "Card";
    }


    /// <summary>
    /// Matches ids that contain both "Card" and ":". AddCardThing tests the exact "Card" id before
    /// this check.
    /// </summary>
    private bool FoundFact(string id)
    {
        return id.Contains("Card") && id.Contains(":");
    }

    /// <summary>
    /// Shows a fact only when AddCardThing returns true, which happens for a completed artifact, a
    /// book or a plain card item.
    /// </summary>
    public void Acquire(Interactable interactable, int quantity = 1)
    {
        Fact nextFact;
        if (AddCardThing(interactable.Id, quantity, out nextFact))
        {
            FactGUI.Instance.Show(nextFact, null);
        }
    }

    /// <summary>
    /// Skips rewards with an empty item or zero quantity. A "this" reward is replaced in the
    /// quest's own reward list by RewardFromCondition before it is copied. The callback always ends
    /// up invoked once along each path, either after the card dialog or at once with an empty
    /// listen result.
    /// </summary>
    private void Reward(Quest quest, Action<FactGUI.FactListenData> callback,
        EnergyRewardType energyRewardType)
    {
        var rewards = new List<QuestData.Reward>();
        for (int i = 0; i < quest.Data.rewards.Count; i++)
        {
            if (string.IsNullOrEmpty(quest.Data.rewards[i].item) || quest.Data.rewards[i].quantity == 0)
                continue;
            if (quest.Data.rewards[i].item == "this")
                quest.Data.rewards[i] = quest.RewardFromCondition;
            rewards.Add(quest.Data.rewards[i]);
        }

        if (rewards.Count > 0)
        {
            Fact nextFact = null;
            bool foundArtifact = false;
            // Hidden quests grant their rewards with no reward screen. When several rewards
            // produce a fact, only the last one is shown.
            if (quest.Data.hidden)
            {
                foreach (var reward in rewards)
                {
                    Fact rewardFact;
                    if (AddCardThing(reward.item, reward.quantity, out rewardFact))
                    {
                        foundArtifact = true;
                        nextFact = rewardFact;
                    }
                }

                if (foundArtifact)
                    ShowCardGuiDialog(nextFact, callback);
                else
                    callback?.Invoke(new FactGUI.FactListenData(false, null));
            }
            else
            {
                AudioManager.instance.Play("Mission Complete");
                // The lambda captures foundArtifact and nextFact as variables, so it sees the
                // values the loop below sets as long as Rewards calls it after this method
                // continues. Artefact_4 items are left out of that loop and are not added to the
                // save here.
                Rewards.Instance.Show(ref rewards, () =>
                {
                    if (foundArtifact)
                        ShowCardGuiDialog(nextFact, callback);
                    else
                        callback?.Invoke(new FactGUI.FactListenData(false, null));
                }, energyRewardType);
                foreach (QuestData.Reward reward in rewards.Where((QuestData.Reward reward) =>
                    !reward.item.Contains("Artefact_4")))
                {
                    Fact rewardFact;
                    if (AddCardThing(reward.item, reward.quantity, out rewardFact))
                    {
                        foundArtifact = true;
                        nextFact = rewardFact;
                    }
                }
            }
        }
        else
            callback?.Invoke(new FactGUI.FactListenData(false, null));
    }

    /// <summary>
    /// Energy is granted directly and returns false. Any other id is added to the save before
    /// classification. A completed artifact, a book or a plain "Card" draws a random fact, saves it
    /// and returns true. An id such as "Card:42" opens fact "42" and returns false with that fact,
    /// or returns false with null when the card is already owned. Any other id returns false with
    /// null.
    /// </summary>
    private bool AddCardThing(string id, int quantity, out Fact nextFact)
    {
        if (CheckIfRewardIsEnergy(id, quantity))
        {
            nextFact = null;
            return false;
        }

        SaveController.Instance.GetGameDataFromSave.AddThing(id, quantity);
        if (FoundArtifact(id))
        {
            nextFact = NextFact();
            AddArtifactThing(nextFact);
            return true;
        }

        if (FoundBook(id) || FoundCardItem(id))
        {
            nextFact = NextFact();
            AddCardToSave(nextFact);
            return true;
        }

        if (FoundFact(id))
        {
            // Takes the text after the first colon. "Card:42" splits into "Card" and "42", so the
            // fact id is "42".
            string factId = id.Split(Convert.ToChar(":"))[1];
            var fact = FactsController.Instance.GetFactCardById(factId);
            nextFact = fact;
            if (SaveController.Instance.GameDataContainer.GetCard(nextFact._id) != null)
            {
                CheckIfRewardIsEnergy(id, quantity);
                nextFact = null;
                return false;
            }

            AddCardToSave(nextFact);
            FactsController.Instance.ChangeStateCard(nextFact, CardsState.Opened);
            CardsViewBase.Instance.ReloadCard(FactsController.Instance.GetFactCardById(nextFact._id));
            // Completes every running quest whose data type is "OpenCards", passing the opened
            // fact.
            ExecuteInRunningQuestsOnlyT<OpenCardsQuest>(quest => quest.Complete(new FactGUI.FactListenData(false, fact)));
            return false;
        }

        nextFact = null;
        return false;
    }

    /// <summary>
    /// Swaps the four parts for one "Artefact_4" and saves. Deck loading uses the first tag of the
    /// fact, so a non-null fact needs at least one tag.
    /// </summary>
    private void AddArtifactThing(Fact nextFact)
    {
        SaveController.Instance.GetGameDataFromSave.RemoveThings(Artefacts4);
        SaveController.Instance.GetGameDataFromSave.AddThing("Artefact_4", 1);
        FactsController.Instance.AddCardToSave(nextFact);
        SaveController.Instance.SaveObject();
        if (nextFact == null)
            return;
        QuestGUI.Instance.LoadDeckAI(nextFact.tags[0]);
        CardsViewBase.Instance.UpdateUnListenCounter(nextFact.tags);
    }

    private void AddCardToSave(Fact nextFact)
    {
        if (nextFact == null)
            return;
        FactsController.Instance.AddCardToSave(nextFact);
        CardsViewBase.Instance.UpdateUnListenCounter(nextFact.tags);
    }

    /// <summary>
    /// Only the exact id "energy" counts. Its quantity is added without animation.
    /// </summary>
    private bool CheckIfRewardIsEnergy(string id, int quantity)
    {
        if (id != "energy")
            return false;
        Rewards.Instance.AddEnergyWhitoutAnimations(quantity);
        return true;
    }

    /// <summary>
    /// The id is ignored, and every OnThingAdded handler is invoked.
    /// </summary>
    public void ReportGotThing(string id = null)
    {
        OnThingAdded?.Invoke();
    }

    public readonly HashSet<string> Artefacts4 = new HashSet<string>()
        { "Artefact_4_01", "Artefact_4_02", "Artefact_4_03", "Artefact_4_04" };

    /// <summary>
    /// Sums the saved quantities of all four parts. Having every part once gives 4, and so does one
    /// part held four times.
    /// </summary>
    private int Artifact4Count => SaveController.Instance.GetGameDataFromSave.FindThings(Artefacts4)
        .Sum((ThingData thing) => thing.quantity);

    public void HideQuestJournal() => questJournal.HideJournal();
    [SerializeField] private QuestJournal questJournal;

    public readonly List<StagedGUI> currentStagedGuiObject =
        new List<StagedGUI>();

    public readonly List<Item> Items = new List<Item>();
    public readonly List<Interactable> Interactables = new List<Interactable>();
    public readonly List<RunningQuestContainer> RunningQuests = new List<RunningQuestContainer>();
    public static readonly List<NPC> NPCs = new List<NPC>();

    /// <summary>
    /// Marks the fact as Listened before the fact GUI shows it with the caller's callback.
    /// </summary>
    internal static void ShowCardGuiDialog(Fact fact, Action<FactGUI.FactListenData> callback)
    {
        FactsController.Instance.ChangeStateCard(fact, CardsState.Listened);
        FactGUI.Instance.Show(fact, callback);
    }

    /// <summary>
    /// Once a scene is set, sends each running quest of data type "Goto" a message carrying the
    /// current scene name.
    /// </summary>
    public void ArriveTo()
    {
        CheckCurrentSceneAndExecute(() =>
        {
            GetEventSideQuests();
            ExecuteInRunningQuestsOnlyT<Assets.Scripts.Quests.GotoQuest>(
                qst =>
                {
                    qst.AttemptToTerminate(new Quest.Message { Data = CurrentScene });
                });
        });
    }

    /// <summary>
    /// Clearing the pending OnQuestSceneIsSet handlers means callbacks queued before leaving do not
    /// run in the next scene.
    /// </summary>
    public void LeaveScene()
    {
        SetPreviousScene(CurrentScene);

        CurrentScene = null;

        CleanOnQuestSceneIsSet();
    }

    /// <summary>
    /// Runs every callback queued by CheckCurrentSceneAndExecute once, then clears them, so none
    /// runs twice on a later scene change.
    /// </summary>
    public void SetCurrentScene(string scene)
    {
        CurrentScene = scene;

        OnQuestSceneIsSet();

        CleanOnQuestSceneIsSet();
    }

    private void CleanOnQuestSceneIsSet()
    {
        OnQuestSceneIsSet = () => { };
    }

    public void SetPreviousScene(string scene)
    {
        PreviousScene = scene;
    }

    public void SetCurrentStageId(string id)
    {
        CurrentGameStagesId = id;
    }

    /// <summary>
    /// Runs the callback now when CurrentScene is set. Otherwise it is queued until
    /// SetCurrentScene, or dropped by LeaveScene.
    /// </summary>
    public void CheckCurrentSceneAndExecute(Action callback)
    {
        if (!string.IsNullOrWhiteSpace(CurrentScene))
        {
            callback();
            return;
        }

        OnQuestSceneIsSet += callback;
    }

    /// <summary>
    /// Once a scene is set, creates and saves project data only when the save has no active
    /// project.
    /// </summary>
    public void ContinueProject()
    {
        CheckCurrentSceneAndExecute(() =>
        {
            if (SaveController.Instance.GetGameDataFromSave.HasActiveProject)
                return;
            SaveController.Instance.GetGameDataFromSave.SetupProjectData();
            SaveController.Instance.SaveObject();
        });
    }

    /// <summary>
    /// Gives the artifact to every running ArtefactQuest. Each call overwrites onQuestComplete, so
    /// only the action from the last quest survives, and it runs after the switch. Only
    /// ArtifactType.Four has extra handling: it enables the object's balloon animation and collects
    /// a random part.
    /// </summary>
    public void AddArtifact(ArtifactType artifactType, GameObject partOfArtifact)
    {
        Action onQuestComplete = null;
        ExecuteInRunningQuests<ArtefactQuest>(quest => onQuestComplete = quest.GetArtefact(artifactType, 1));
        switch (artifactType)
        {
            case ArtifactType.Four:
                partOfArtifact.GetComponent<AnimationObjectsInBaloon>().enabled = true;
                CollectRandomPartOfArtifact();
                break;
            case ArtifactType.Six:
                break;
            case ArtifactType.Nine:
                break;
        }

        onQuestComplete?.Invoke();
    }

    /// <summary>
    /// Random.Range with ints returns 0 to Count - 1, and the loop counts down to that position in
    /// the set's enumeration order. With four parts a draw of 2 returns the third part enumerated.
    /// "error" is returned only when the set is empty and the loop never runs.
    /// </summary>
    public string GetFromArtefacts4()
    {
        int stepsLeft = UnityEngine.Random.Range(0, Artefacts4.Count);
        string error = "error";
        foreach (string partId in Artefacts4)
        {
            if (stepsLeft-- == 0)
                return partId;
            error = partId;
        }
        return error;
    }

    /// <summary>
    /// Clears saved quests and resets interactables, items, the quest label and collect GUIs.
    /// RunningQuests and Stage are left as they are.
    /// </summary>
    public void ResetQuestController()
    {
        SaveController.Instance.GetGameDataFromSave.ClearQuests();
        StopWaitingAllInteractables();
        ResetItemsStatus();
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        CollectGUIController.Instance.ResetCollectGUIS();
        SaveController.Instance.SaveObject();
    }

    /// <summary>
    /// Sets the stage, empties the running and saved quests, then rebuilds them through
    /// ChangeStage, which adds that stage's start quests.
    /// </summary>
    public void ResetStageTo(int resetToStage)
    {
        Stage = resetToStage;
        ClearQuests();
        SaveController.Instance.GetGameDataFromSave.ClearQuests();
        ChangeStage();
    }

    public void SetupThings(List<ThingData> things)
    {
        foreach (ThingData itemData in things)
            SaveController.Instance.GetGameDataFromSave.AddThing(itemData.itemId, itemData.quantity);
    }

    /// <summary>
    /// Empties RunningQuests, stops speech and hides all NPCs. ArriveTo then finds no Goto quest to
    /// notify, since the list is already empty.
    /// </summary>
    public void ClearQuests()
    {
        RunningQuests.Clear();

        SpeechCashe.speechCashe.Stop();
        ClearEveryOneNPCTalkingQueue();
        ShutUpEveryoneNPC();
        HideAllNPC();
        ArriveTo();

        SetStageForAllStagedGui(Stage);
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        CollectGUIController.Instance.ResetCollectGUIS();
        HintController.Instance.HideAllHint();
    }

    public void HideAllNPC()
    {
        foreach (NPC npc in NPCs)
            npc.Hide();
    }

    public void ChangeName()
    {
        QuestGUI.Instance.AskForInput("quest_label_5", res =>
        {
            AudioManager.ClickSound();
            QuestGUI.Instance.SetPlayerName(res);
        }, () => AudioManager.ClickSound());
    }

    /// <summary>
    /// Searches the current scene's NPC data. First throws InvalidOperationException when no NPC
    /// has the id.
    /// </summary>
    public string GetNPCName(string id)
    {
        return SceneControllersContainer.Instance.CurrentController(CurrentScene).SceneData.npcs
            .First((NPCData npc) => npc._id == id).name;
    }

    /// <summary>
    /// Replaces the running quest currentId with newId in the save. A zero delta only refreshes the
    /// state. Otherwise the stage moves by the delta, so stage 3 with delta 2 becomes 5, and
    /// ChangeStage starts stage 5's quests. currentId must be running, since its index goes
    /// straight to RemoveAt.
    /// </summary>
    public void GotoQuest(string newId, string currentId, int stageDelta)
    {
        int indexQuestInRunning = GetQuestIndexInRunning(currentId);
        RemoveQuestFromRunning(indexQuestInRunning, currentId);
        SaveController.Instance.GetGameDataFromSave.CompleteQuest(currentId);
        SaveController.Instance.GetGameDataFromSave.StartQuest(new List<QuestProgressData>
            {
                new QuestProgressData(newId)
            }
        );
        if (stageDelta == 0)
            ChangeState();
        else
        {
            Stage += stageDelta;
            ChangeStage();
        }
    }

    /// <summary>
    /// Same comparison as CheckStageChange, but Stage is not changed.
    /// </summary>
    public bool DoesQuestEndsCurrentStage(string id)
    {
        return GameStagesControllersContainer.Instance.CurrentGameStages[Stage].endQuest == id;
    }

    public void CollectRandomPartOfArtifact()
    {
        this.CollectPartOfArtifact(this.GetFromArtefacts4());
    }

    /// <summary>
    /// Grants the part through AddCardThing and ignores whether a fact resulted. With a scene
    /// given, the first active part whose label is id and whose _id is that scene is removed. When
    /// none matches, Find gives null and Remove changes nothing.
    /// </summary>
    public void CollectPartOfArtifact(string id, int quantity = 1, string scene = null)
    {
        Fact nextFact;
        AddCardThing(id, quantity, out nextFact);
        if (scene != null)
        {
            SaveController.Instance.GetGameDataFromSave.activePartsOfArtifact.Remove(
                SaveController.Instance.GetGameDataFromSave.activePartsOfArtifact.Find(
                    (SerializablePartOfArtifactData part) =>
                        part.label == id && part._id == scene));
        }
    }

    /// <summary>
    /// Records an active part with the scene as _id, the part number as version and id as label.
    /// CollectPartOfArtifact later removes it by label and scene.
    /// </summary>
    public void ScatterActivePartsOfArtifact(string scene, int part, string id, int quantity = 1)
    {
        SaveController.Instance.GetGameDataFromSave.activePartsOfArtifact.Add(
            new SerializablePartOfArtifactData() { _id = scene, version = part, label = id });
    }

    /// <summary>
    /// Requires a priority quest. When it has an NPC, that NPC replies unless it is already
    /// talking. Otherwise the first registered NPC whose scene data lists the quest says the reply,
    /// and the reply plays through the speech cache only when no such NPC exists.
    /// </summary>
    public void RepeatTaskQuest()
    {
        Quest priorityQuest = GetHighPriorityQuest();
        AudioManager.ClickSound();
        if (priorityQuest.Npc != null)
        {
            if (!priorityQuest.Npc.IsTalkingNow)
                priorityQuest.Npc.Reply();
        }
        else
        {
            ShutUpEveryoneNPC();
            IEnumerable<NPCData> questNpcs = SceneControllersContainer.Instance.controllers.Values
                .Where(scene => scene.SceneData != null)
                .ToList()
                .SelectMany(scene => scene.SceneData.npcs
                    .Where(npc => npc.Quests.Values.Any(quest => quest._id == priorityQuest.Id))
                    .Where(npc => ContainsNPC(npc._id)));
            foreach (NPCData listNpc in questNpcs)
            {
                GetNPC(listNpc._id).Say(priorityQuest.Data.speeches.reply);
                return;
            }

            SpeechCashe.speechCashe.Play(priorityQuest.Data.speeches.reply, null, null);
        }
    }

    public void SkipCurrentSay()
    {
        Action<bool> ignoredCallback;
        SkipCurrentSayWithCallback(out ignoredCallback, false);
    }

    /// <summary>
    /// With delaySayCallback false, the talking NPC stops and the caller gets a null callback. With
    /// it true, the current entry's callback is dequeued and handed to the caller to run instead of
    /// being run here. With no NPC talking, the speech cache is stopped and the callback is null.
    /// </summary>
    public void SkipCurrentSayWithCallback(out Action<bool> callback, bool delaySayCallback)
    {
        NPC npc = NPCs.Find(talking => talking.IsTalkingNow);
        if (npc != null)
        {
            SubtitlesBox.ChangeStateSubs(false);
            if (!delaySayCallback)
            {
                callback = null;
                npc.StopCurrentSaying();
                return;
            }

            callback = npc.TalkingDequeue().Item2;
            npc.StopCurrentSaying();
        }
        else
        {
            SubtitlesBox.ChangeStateSubs(false);
            SpeechCashe.speechCashe.Stop();
            callback = null;
        }
    }

    /// <summary>
    /// Requests a new daily quest only when none is active, the user is authorized, the internet is
    /// reachable and a daily scene covers the current stage. A non-empty prevDailyQuest sends a
    /// RewardRequest naming the previous quest, otherwise a base request. The reply is saved only
    /// when its NPC is registered here, and only after the time check's callback runs.
    /// </summary>
    private async void GetDailyQuest(string prevDailyQuest)
    { 
        if (SaveController.Instance.GetGameDataFromSave.CheckActiveDailyQuests ||
            !AuthorizationController.Instance.IsAuthorized)
        {
            return;
        }
        if (!await InternetChecker.CheckInternet())
            return;
        
        string currentSceneId = DailyQuestSceneByCurrentStageId;
        if (string.IsNullOrEmpty(currentSceneId))
            return;
        
        string postData = JsonUtility.ToJson(string.IsNullOrEmpty(prevDailyQuest)
            ? new RewardRequestBase(currentSceneId)
            : new RewardRequest(prevDailyQuest, currentSceneId));

        Statistics.statistics.SendInThreadPool<RewardResponse>(
            new Statistics.ApiCall<RewardResponse>(REWARD_URL,
                Statistics.HttpMethod.POST, postData,
                responseObj =>
                {
                    if (!QuestController.ContainsNPC(responseObj.npcId))
                    {
                        Debug.LogError("Не найден НПС в игре для полученного ежедневного квеста");
                        return;
                    }

                    TimeChecker.CheckCorrectTimeOtherLink(() =>
                    {
                        SaveController.Instance.SaveDailyQuest(new DailyQuestProgressData(responseObj.npcId,
                            responseObj.quest, responseObj.coolDown));
                    });

                    Debug.Log("Ежедневный квест получен " + responseObj.quest._id);
                }, (responseObj, status) =>
                {
                    Debug.Log(LanguageControl.languagecontrol.GetbyIndex(ConnectionStatus.ConvertErrorToMessage(responseObj.details)));
                })
        );
    }

    /// <summary>
    /// A new daily quest is requested only when the save actually removed one with this id, and
    /// that id is passed along as the previous quest.
    /// </summary>
    public void CompleteDailyQuest(string id)
    {
        if (SaveController.Instance.RemoveDailyQuest(id))
        {
            GetDailyQuest(id);
        }
    }

    /// <summary>
    /// Picks the first daily scene whose Id has the form name:from,to with from &lt;= Stage &lt;
    /// to. Example: "park:3,7" splits into "3" and "7", so it covers stages 3 to 6. Returns null
    /// when no scene fits. A bound that is not a number makes Convert.ToInt32 throw.
    /// </summary>
    private string DailyQuestSceneByCurrentStageId => SceneControllersContainer.Instance.controllers.Values
        .Where(scene => scene.daily && scene.Id.Contains(':') && scene.Id.Contains(','))
        .Select(scene => new
        {
            scene = scene,
            idArray = scene.Id.Split(':')
        })
        .Select(a => new
        {
            a.scene,
            a.idArray,
            stagesArray = a.idArray[1].Split(',')
        })
        .Where(a => Convert.ToInt32(a.stagesArray[0]) <= Stage && Convert.ToInt32(a.stagesArray[1]) > Stage)
        .Select(a => a.scene)
        .FirstOrDefault()?.Id;

    private const string REWARD_URL = "/game/reward";
    private const char DailySceneDivider = ':';
    private const char DailySceneStagesDivider = ',';

    /// <summary>
    /// Searches all loaded TakeIndicator objects and refreshes those whose Id equals questName.
    /// </summary>
    public void UpdateIndicators(string questName)
    {
        foreach (var indicator in FindObjectsOfType<TakeIndicator>().Where(indicator => indicator.Id == questName).ToArray())
            indicator.UpdateIndication();
    }
    
    public enum ArtifactType
    {
        Four,
        Six,
        Nine
    }

    /// <summary>
    /// The container's category, which decides how CheckAndSetPriorityQuest ranks it and which
    /// energy reward type a completed quest gets.
    /// </summary>
    public enum QuestType
    {
        MainQuest,
        EventSideQuest,
        DailyQuest
    }
    
    public enum EventSideQuestType
    {
        UnLockTheme,
        PurchaseDlc
    }
    
    public const string artefact4 = "Artefact_4";
    public const string ARTIFACT_PART = "Artefact_4_";
    public const string book = "book";
    public const string TERMINATOR = "terminator";
    public const string EVENT_SIDE_QUEST = "EventSideQuest";
    public const string UN_LOCK_CONDITION = "UnLock";
    public const string BIG_OPEN_THEME_QUEST_TYPE = "BigOpenTheme";
    public const string ANSWER_QUEST_TYPE = "BigOpenTheme";
    public const int UNLOCK_THEM_PRICE = 150;
    public const int UNLOCK_FACT_PRICE = 30;
    public const int OPEN_FORGOTTEN_CARD_PRICE = 5;

    public const string CARD_ITEM = "Card";
    public const string THIS = "this";
    public const string ENERGY_ITEM = "energy";

    /// <summary>
    /// Pairs a quest with its category and priority flag. Quest and category are readonly. Only
    /// HighPriority changes, either through SetRunning or by replacing the container, which most of
    /// the controller does.
    /// </summary>
    public class RunningQuestContainer
    {
        public readonly Quest Quest;
        public readonly QuestType PriorityQuest;
        public bool HighPriority { get; private set; }

        public RunningQuestContainer(Quest quest, QuestType priorityQuest, bool highPriority)
        {
            Quest = quest;
            PriorityQuest = priorityQuest;
            HighPriority = highPriority;
        }

        public void SetRunning(bool run)
        {
            HighPriority = run;
        }
    }

    /// <summary>
    /// Matches the signature of the two side-quest handlers that Setup subscribes.
    /// </summary>
    public delegate void SideQuestEventHandler(EventSideQuestType eventSideQuestType, object data);
}
