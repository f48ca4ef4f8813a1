/*
 * Runs the quest lifecycle for NPC-driven quests. QuestTypeHandler sends Prepare, Complete and
 * Fail to either the main (priority) or the side variants; the choice is made by
 * SetPriorityDependentFunctions, which must run first. Quest builds instances by reflection from
 * quest data and attaches an NPC plus completion and failure callbacks. While a quest runs,
 * occasions are collected in an EventDetails record, which is closed on complete, fail or abandon
 * and sent to Statistics. Static helpers pass unlock and energy occasions to every running
 * OpenDeckQuest and OpenCardsQuest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class QuestTypeHandler {

    private enum TypeQuestPreparation { NotPrepared, Side, Main }
    /// <summary>
    /// Remembers the last preparation mode, so a repeated Prepare in the same mode does nothing. It
    /// starts as NotPrepared, the enum default.
    /// </summary>
    private TypeQuestPreparation typeQuestPreparation;

    /// <summary>
    /// These stay null until SetPriorityDependentFunctions is called, so Prepare, Complete or Fail
    /// called before that throw NullReferenceException.
    /// </summary>
    protected Action PrepareFunction { get; private set; }
    protected Action<object> CompleteFunction { get; private set; }
    protected Action FailFunction { get; private set; }

    protected abstract void PreparePriorityQuest();
    protected abstract void CompletePriorityQuest(object result);
    protected abstract void FailPriorityQuest();
    protected abstract void PrepareQuest();
    protected abstract void CompleteQuest(object result);
    protected abstract void FailQuest();

    public void Prepare() {
        PrepareFunction();
    }
    
    public void Complete(object result) {
        CompleteFunction(result);
    }

    public void Fail() {
        FailFunction();
    }

    /// <summary>
    /// Example: after SetPriorityDependentFunctions(true), calling Prepare twice runs
    /// PreparePriorityQuest once. Switching to false and calling Prepare then runs PrepareQuest,
    /// and switching back runs the priority preparation again.
    /// </summary>
    public void SetPriorityDependentFunctions(bool mainQuest) {
        if (mainQuest) {
            PrepareFunction = () => {
                if (this.typeQuestPreparation == TypeQuestPreparation.Main) return;
                this.typeQuestPreparation = TypeQuestPreparation.Main;
                PreparePriorityQuest();
            };
            CompleteFunction = CompletePriorityQuest;
            FailFunction = FailPriorityQuest;
        } else {
            PrepareFunction = () => {
                if (this.typeQuestPreparation == TypeQuestPreparation.Side) return;
                this.typeQuestPreparation = TypeQuestPreparation.Side;
                PrepareQuest();
            };
            CompleteFunction = CompleteQuest;
            FailFunction = FailQuest;
        }
    }
}

public abstract class Quest : QuestTypeHandler, IQuestObject {

    public enum Event { Touch, Take, Fail, Find, OpenWindow, Ready }

    /// <summary>
    /// Passed to OnTerminate, which treats Event.Fail as failure and any other event as completion.
    /// </summary>
    public struct Message {
        internal Interactable Sender;
        internal Event Event;
        internal object Data;
    }

    public enum QuestOccasion {
        Complete, Fail, Abandon, Prepare, ItemUnlocked, UnlockFailed, NotEnoughEnergy, ConditionProgress
    }

    public const string TYPE_SUFFIX = "Quest";
    public const string ENERGY = "energy";
    protected const float DEFAULT_DELAY_BETWEEN_QUESTS = 0.5f;
    protected const string OUTSIDE_START = "Outside";
    protected const string APPEAR_NPC_CONDITION = "AppearNPC";
    protected const string HIDE_NPC_CONDITION = "HideNPC";

    protected Action<Action, Quest, NPC> onComplete;
    protected Action<Action, Quest, NPC> onFailQuest;

    /// <summary>
    /// Index into Data.conditions, or -1 when none is set. GetCollectItemPath handles -1, but
    /// QuestCollectData and SetRemainingQuantity index with it directly, so they need a valid
    /// index.
    /// </summary>
    protected int mainCollectCondition = -1;
    public int RemainCollectQuantity { get; protected set; } = -1;

    public static bool enoughCardsQuantity;

    protected EventDetails _eventDetails;

    public QuestData Data { get; protected set; }
    public NPC Npc { get; private set; }
    public virtual QuestData.Reward RewardFromCondition => null;

    protected float WaitOnStart => DEFAULT_DELAY_BETWEEN_QUESTS;

    public List<string> HintsName {
        get {
            // Returns null rather than an empty list when there are no "Hint" conditions.
            var hints = Data.conditions.FindAll(condition => condition.type == "Hint");
            return (hints.Count < 1) ? null : hints.Select(condition => condition.item).ToList();
        }
    }
    
    public string Id => Data._id;

    /// <summary>
    /// Quests are equal when their Ids match, which keeps Equals consistent with GetHashCode. Both
    /// therefore depend on Data being set.
    /// </summary>
    public override bool Equals(object obj) {
        if (obj == null)
            return false;

        Quest quest = obj as Quest;
        return quest != null && this.Id == quest.Id;
    }

    public override int GetHashCode() {
        return this.Id.GetHashCode();
    }

    public static Quest CreateDailyQuest(DailyQuestProgressData dailyQuestProgressData, Action<Action, Quest, NPC> onComplete, Action<Action, Quest, NPC> onFail) {
        // Returns null when the progress data names an NPC that QuestController does not know.
        if (QuestController.ContainsNpc(dailyQuestProgressData.npcId)) {
            return SilentCreate(dailyQuestProgressData.questData, QuestController.NPCs[dailyQuestProgressData.npcId], onComplete, onFail);
        }
        return null;
    }

    public static Quest SilentCreate(QuestData data, NPC npc, Action<Action, Quest, NPC> onComplete, Action<Action, Quest, NPC> onFail) {
        // The concrete class is found by name in the NPC's assembly: data type "Take" resolves to
        // TakeQuest. If the name is unknown, Assembly.GetType returns null and CreateInstance
        // throws.
        var q = (Quest)System.Activator.CreateInstance(npc.GetType().Assembly.GetType(data.type + TYPE_SUFFIX));
        q.Data = new QuestData(data);
        q.onComplete = onComplete;
        q.onFailQuest = onFail;
        q.Npc = npc;
        Statistics.statistics.AddEvent(UserEventType.EventType.QuestCreated, data._id);
        return q;
    }

    public virtual void Start() {
        // Data.name is a localization key. Hidden or unnamed quests leave the current label
        // unchanged.
        if (Data == null || string.IsNullOrEmpty(Data.name) || Data.hidden) return;
        QuestGUI.Instance.SetCurrentQuestLabel(LanguageControl.languagecontrol.GetbyIndex(Data.name));
    }

    /// <summary>
    /// Clears the NPC idle delay and starts a fresh event record before the NPC starts the quest.
    /// Move conditions are applied last.
    /// </summary>
    protected override void PreparePriorityQuest() {
        Npc.SetIdleDelay(0);
        Npc.SetNpcQuest(this);
        StartRecordDetails();

        Npc.StartQuest();

        ExecuteMoveNPCCondition();
    }

    protected override void CompletePriorityQuest(object result) {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        QuestController.Instance.StopWaitingTerminators(this);
        // Completion goes through OnComplete, which logs the quest as completed and reports the
        // energy reward.
        OnComplete(null, this, Npc);
    }

    protected override void FailPriorityQuest() {
        QuestGUI.Instance.SetCurrentQuestLabel(null);
        QuestController.Instance.StopWaitingTerminators(this);
        OnFailQuest(null, this, Npc);
    }

    protected override void PrepareQuest() {
        Npc.SetNpcQuest(this);
        StartRecordDetails();
    }

    /// <summary>
    /// Side completion and failure stop the terminator wait but leave the current quest label
    /// alone.
    /// </summary>
    protected override void CompleteQuest(object result) {
        QuestController.Instance.StopWaitingTerminators(this);
        OnComplete(null, this, Npc);
    }

    protected override void FailQuest() {
        QuestController.Instance.StopWaitingTerminators(this);
        OnFailQuest(null, this, Npc);
    }

    public virtual string GetCollectItemPath() {
        int i = MainCollectCondition();
        if (i < 0) return "";
        // Example: a main condition with item "apple" gives "items/apple.png".
        return "items/" + Data.conditions[i].item + ".png";
    }

    protected virtual CollectData QuestCollectData() {
        return CollectData.CreateCollectData(GetCollectItemPath(), RemainCollectQuantity, Data.conditions[MainCollectCondition()].quantity, Id);
    }

    public virtual int MainCollectCondition() {
        return mainCollectCondition;
    }

    protected virtual void SetCollectGUI() {
        CollectGUIController.Instance.SetGui(QuestCollectData());
    }

    protected virtual void AddOrUpdateCollectData() {
        CollectGUIController.Instance.AddOrUpdateCollectDatas(QuestCollectData());
    }

    protected virtual void SetRemainingQuantity() {
        RemainCollectQuantity = Data.conditions[MainCollectCondition()].quantity;
    }

    protected virtual void ExecuteMoveNPCCondition() {
        // Appear conditions are applied before Hide conditions. In both, an empty item targets
        // this quest's own NPC, a known name targets that NPC, and an unknown name is only logged.
        AppearNPC();
        HideNPC();
    }

    protected virtual void AppearNPC() {
        if (Data.conditions == null) return;
        foreach (var cond in Data.conditions.FindAll(cond => cond.type == APPEAR_NPC_CONDITION)) {
            if (string.IsNullOrEmpty(cond.item)) Npc.Appear();
            else if (QuestController.NPCs.ContainsKey(cond.item)) QuestController.NPCs[cond.item].Appear();
            else Debug.LogError("Not found NPC for Appear. NPC name: " + cond.item);
        }
    }

    protected virtual void HideNPC() {
        if (Data.conditions == null) return;
        foreach (var cond in Data.conditions.FindAll(cond => cond.type == HIDE_NPC_CONDITION)) {            
            if (string.IsNullOrEmpty(cond.item)) Npc.Hide();
            else if (QuestController.NPCs.ContainsKey(cond.item)) QuestController.NPCs[cond.item].Hide();
            else Debug.LogError("Not found NPC for Hide. NPC name: " + cond.item);
        }
    }

    /// <summary>
    /// Goes straight to the completion callback, without stopping terminators or clearing the
    /// label.
    /// </summary>
    public void FastComplete() {
        OnComplete(null, this, Npc);
    }

    public virtual void OnTerminate(Message message) {
        // Any event other than Fail completes the quest, and the whole message is passed as the
        // result.
        if (message.Event == Event.Fail) {
            FailPriorityQuest();
        } else {
            CompletePriorityQuest(message);
        }
    }

    public Action<Action, Quest, NPC> OnComplete {
        // Each access builds a new delegate that wraps the stored callback. With no event record
        // the completion is logged bare; otherwise the record is closed with Complete. Any energy
        // reward is reported before the callback runs.
        get {
            return (action, quest, npc) => {
                if (_eventDetails == null) {
                    Statistics.statistics.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id);
                } else {
                    AddLastOccasion(QuestOccasion.Complete);
                    Statistics.statistics.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id, _eventDetails);
                }
                ReportEnergyReward();
                onComplete(action, quest, npc);
            };
        }
    }
    
    public Action<Action, Quest, NPC> OnFailQuest {
        get {
            // Same structure as OnComplete, closing the record with Fail, but it reports no energy
            // reward.
            return (action, quest, npc) => {
                if (_eventDetails == null) {
                    Statistics.statistics.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id);
                } else {
                    AddLastOccasion(QuestOccasion.Fail);
                    Statistics.statistics.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id, _eventDetails);
                }
                onFailQuest(action, quest, npc);
            };
        }
    }

    protected void ReportEnergyReward() {
        var q = GetRewardItemQuantity(ENERGY);
        if (q == 0) return;
        // The reported balance is current energy plus the reward: with energy 10 and a reward of
        // 5, the event carries 15.
        Statistics.statistics.AddEvent(UserEventType.EventType.ReceiveEnergy, TYPE_SUFFIX, new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.CompleteQuest, Data._id, q, (SaveController.Instance.Energy + q)));
    }

    /// <summary>
    /// Returns the quantity of the first reward whose item matches, or 0 when there are no rewards
    /// or no match.
    /// </summary>
    protected int GetRewardItemQuantity(string item) {
        if (Data.rewards == null || Data.rewards.Count == 0) return 0;
        foreach (var reward in Data.rewards) {
            if (item != reward.item) continue;
            return reward.quantity;
        }
        return 0;
    }

    /// <summary>
    /// Each call replaces the record, which drops any occasions gathered earlier; priority
    /// preparation does this on every run.
    /// </summary>
    protected void StartRecordDetails() {
        _eventDetails = new EventDetails(Data.type, Data._id);
    }

    protected void AddOccasion(QuestOccasion occasion) {
        AddOccasion(occasion.ToString());
    }

    protected void AddOccasion(string occasion) {
        // Starts a record on demand, so occasions logged before preparation are not lost.
        if (_eventDetails == null) StartRecordDetails();
        _eventDetails.AddOccasion(occasion);
    }

    /// <summary>
    /// Needs an existing record; each caller checks _eventDetails for null first.
    /// </summary>
    protected void AddLastOccasion(QuestOccasion occasion) {
        _eventDetails.Finilize(occasion.ToString());
    }

    public void Abandon() {
        if (_eventDetails == null) {
            Statistics.statistics.AddEvent(UserEventType.EventType.QuestAbandoned, Data._id);
        } else {
            AddLastOccasion(QuestOccasion.Abandon);
            Statistics.statistics.AddEvent(UserEventType.EventType.QuestAbandoned, Data._id, _eventDetails);
        }
    }

    public void OnSomeItemUnlocked(string theme) {
        // Produces entries such as "ItemUnlocked: " followed by the theme.
        AddOccasion(QuestOccasion.ItemUnlocked.ToString() + ": " + theme);
    }

    public void OnUnlockFailed(string theme) {
        AddOccasion(QuestOccasion.UnlockFailed.ToString() + ": " + theme);
    }

    public void NotEnoughEnergy(string theme) {
        AddOccasion(QuestOccasion.NotEnoughEnergy.ToString() + ": " + theme);
    }

    public static void OnItemUnlockFailed(string where) {
        // Reaches running quests of both card types, so either type can record the occasion.
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenDeckQuest>(quest => quest.OnUnlockFailed(where));
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenCardsQuest>(quest => quest.OnUnlockFailed(where));
    }

    public static void OnNotEnoughEnergy(string where) {
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenDeckQuest>(quest => quest.NotEnoughEnergy(where));
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenCardsQuest>(quest => quest.NotEnoughEnergy(where));
    }

    public static void OnSomethingUnlocked(string where) {
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenDeckQuest>(quest => quest.OnSomeItemUnlocked(where));
        QuestController.Instance.ExecuteInRunningQuestsByT<OpenCardsQuest>(quest => quest.OnSomeItemUnlocked(where));
    }

    public static void AbandonAll() {
        // Returns quietly when no controller or quest list exists. Otherwise each running quest
        // logs its abandonment.
        if (QuestController.Instance == null || QuestController.Instance.RunningQuests == null) return;
        foreach (var runningQuest in QuestController.Instance.RunningQuests) {
            runningQuest.Quest.Abandon();
        }
    }
}
