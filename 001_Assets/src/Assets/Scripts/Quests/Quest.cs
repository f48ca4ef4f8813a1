/*
 * Quest is the base for quests that an NPC runs, built by reflection from the type string in the
 * quest data. Each quest holds its own QuestData, the owning NPC and the completion and failure
 * callbacks. QuestTypeHandler sends Prepare, Complete and Fail to either the priority or the side
 * hooks here. Those hooks set the NPC's quest, start an event-details record and, on finishing,
 * stop the controller's terminators and call the wrapping OnComplete or OnFailQuest delegates. The
 * wrappers log an analytics event, with the recorded occasions when a record exists, before
 * calling the stored callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Assets.Scripts.Quests
{
    public abstract class Quest : QuestTypeHandler, IQuestObject
    {
        /// <summary>
        /// SilentCreate assigns a QuestData built from the source data, not the caller's instance.
        /// </summary>
        public QuestData Data { get; protected set; }
        public NPC Npc { get; private set; }
        /// <summary>
        /// Returns the type's default value unless a subclass overrides it.
        /// </summary>
        public virtual QuestData.Reward RewardFromCondition { get { return default; } }

        /// <summary>
        /// These are the raw callbacks set by SilentCreate; the hooks call them through OnComplete
        /// and OnFailQuest, so the analytics event is logged first.
        /// </summary>
        protected Action<Action, Quest> onComplete;
        protected Action<Action, Quest> onFailQuest;

        /// <summary>
        /// Stays null until StartRecordDetails or AddOccasion runs; null makes the wrappers and
        /// Abandon use the event overload without details.
        /// </summary>
        protected EventDetails _eventDetails;

        /// <summary>
        /// Appended to the data type to form a class name, e.g. type "Say" resolves to
        /// Assets.Scripts.Quests.SayQuest; also sent as the event source for energy rewards.
        /// </summary>
        public const string TYPE_SUFFIX = "Quest"; 

        protected const float DEFAULT_DELAY_BETWEEN_QUESTS = 0.5f;
        /// <summary>
        /// Fixed at 0.5; StateQuest uses it as the Invoke delay.
        /// </summary>
        protected float WaitOnStart { get { return DEFAULT_DELAY_BETWEEN_QUESTS; } }

        public const string ENERGY = "energy";
        protected const string OUTSIDE_START = "Outside"; 
        protected const string APPEAR_NPC_CONDITION = "AppearNPC";
        protected const string HIDE_NPC_CONDITION = "HideNPC";
        
        
        /// <summary>
        /// Collects the item of each condition whose type is "Hint", in list order; returns null
        /// rather than an empty list when there are none.
        /// </summary>
        public List<string> HintsName { get
            {
                var hints = Data.conditions.FindAll(condition => condition.type == "Hint");

                if (hints.Count >= 1)
                {
                    return hints.Select(condition => condition.item).ToList();
                }

                return null;
            }          
            
        }

        /// <summary>
        /// Static, so one value is shared by every quest instance.
        /// </summary>
        public static bool enoughCardsQuantity = false;
        public string Id { get { return Data._id; } }
        public string Type { get { return Data.type; } }
        
        /// <summary>
        /// Two quests are equal when their data ids match, even if they are different instances or
        /// types; GetHashCode uses the same id so hashing agrees.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            Quest q = obj as Quest;

            if (q == null)
                return false;

            return Id == q.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Returns null when the NPC id is not registered with QuestController, so callers must
        /// check the result.
        /// </summary>
        public static Quest CreateDailyQuest(DailyQuestProgressData dailyQuestProgressData, Action<Action, Quest> onComplete, Action<Action, Quest> onFail)
        {
            if (QuestController.ContainsNPC(dailyQuestProgressData.npcId))
            {
                return SilentCreate(dailyQuestProgressData.questData, QuestController.GetNPC(dailyQuestProgressData.npcId), onComplete, onFail);
            }
            return null;
        }

        private const string QUESTS_NAMESPACE = "Assets.Scripts.Quests.";

        /// <summary>
        /// Assembly.GetType returns null for an unknown name, which makes Activator.CreateInstance
        /// in SilentCreate throw.
        /// </summary>
        public static Type GetQuestType(Assembly assembly, string rawType)
        {
            return assembly.GetType(QUESTS_NAMESPACE + rawType + TYPE_SUFFIX);
        }

        /// <summary>
        /// The quest class is looked up in the NPC's assembly and built with its parameterless
        /// constructor. Prepare, Complete and Fail stay unbound here, so
        /// SetPriorityDependentFunctions must run before them.
        /// </summary>
        public static Quest SilentCreate(QuestData data, NPC npc, Action<Action, Quest> onComplete, Action<Action, Quest> onFail)
        {
            Quest quest = (Quest)Activator.CreateInstance(GetQuestType(npc.GetType().Assembly, data.type));
            quest.Data = new QuestData(data);
            quest.onComplete = onComplete;
            quest.onFailQuest = onFail;
            quest.Npc = npc;
            
            EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestCreated, data._id);
            
            return quest;
        }

        public virtual void Start()
        {
            // Does nothing for missing data, an empty name or a hidden quest; otherwise Data.name
            // is used as a localization index for the label.
            if (Data == null || string.IsNullOrEmpty(Data.name) || Data.hidden)
            {
                return;
            }
            
            QuestGUI.Instance.SetCurrentQuestLabel(LanguageControl.languagecontrol.GetbyIndex(Data.name));
        }

        /// <summary>
        /// Order matters: the NPC gets this quest and a fresh record before StartQuest, and the
        /// appear and hide conditions run last.
        /// </summary>
        protected override void PreparePriorityQuest()
        {          
            Npc.SetIdleDelay(0f);
            Npc.SetNpcQuest(this);
            StartRecordDetails();
            Npc.StartQuest();
            ExecuteMoveNPCCondition();
        }

        /// <summary>
        /// Stopping the terminators first keeps later messages from reaching this quest; the action
        /// argument is passed as null.
        /// </summary>
        protected override void CompletePriorityQuest(object result)
        {
            QuestGUI.Instance.SetCurrentQuestLabel(null);
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete.Invoke(null, this);      
        }

        protected override void FailPriorityQuest()
        {
            QuestGUI.Instance.SetCurrentQuestLabel(null);
            QuestController.Instance.StopWaitingTerminators(this);
            OnFailQuest.Invoke(null, this);
        }

        /// <summary>
        /// The base only stops terminators; subclasses that hold subscriptions add their own
        /// cleanup.
        /// </summary>
        public virtual void Reset()
        {
            QuestController.Instance.StopWaitingTerminators(this);
        }

        /// <summary>
        /// Unlike the priority path, the side path does not start the NPC, set the label or run
        /// appear and hide conditions.
        /// </summary>
        protected override void PrepareQuest()
        {
            Npc.SetNpcQuest(this);
            StartRecordDetails();
        }

        protected override void CompleteQuest(object result)
        {
            QuestController.Instance.StopWaitingTerminators(this);
            OnComplete.Invoke(null, this);
        }

        protected override void FailQuest()
        {
            QuestController.Instance.StopWaitingTerminators(this);
            OnFailQuest.Invoke(null, this);
        }

        /// <summary>
        /// Returns "" when there is no main collect condition; an item "coin" gives
        /// "items/coin.png".
        /// </summary>
        public virtual string GetCollectItemPath()
        {
            var condition = MainCollectCondition();

            if (condition<0)
            {
                return "";
            }
            
            return "items/" + Data.conditions[condition].item + ".png";
        }

        /// <summary>
        /// Indexes conditions with MainCollectCondition, so that index must be non-negative or the
        /// list access throws.
        /// </summary>
        protected virtual CollectData QuestCollectData()
        {
            return CollectData.CreateCollectData(GetCollectItemPath(), RemainCollectQuantity, Data.conditions[MainCollectCondition()].quantity, Id);
        }

        /// <summary>
        /// Stays -1 until SetRemainingQuantity assigns the condition's full quantity.
        /// </summary>
        public int RemainCollectQuantity { get; protected set; } = -1;
        /// <summary>
        /// -1 means not found or not yet searched; the base never changes it, and subclasses such
        /// as TakeQuest fill it in.
        /// </summary>
        protected int mainCollectCondition = -1;
        public virtual int MainCollectCondition()
        {
            return mainCollectCondition;
        }

        protected virtual void SetCollectGUI()
        {
            CollectGUIController.Instance.SetGui(QuestCollectData());
        }

        protected virtual void AddOrUpdateCollectData()
        {
            CollectGUIController.Instance.AddOrUpdateCollectDatas(QuestCollectData());
        }

        /// <summary>
        /// Resets progress to the full required quantity, e.g. a condition quantity of 5 gives 5
        /// remaining.
        /// </summary>
        protected virtual void SetRemainingQuantity()
        {
            RemainCollectQuantity = Data.conditions[MainCollectCondition()].quantity;
        }

        protected virtual void ExecuteMoveNPCCondition()
        {
            AppearNPC();
            HideNPC();
        }

        /// <summary>
        /// An empty item targets this quest's own NPC; a name not registered with QuestController
        /// is logged and skipped without stopping the loop.
        /// </summary>
        protected virtual void AppearNPC() 
        {
            if (Data.conditions == null)
                return;
            var appearNPCConditions = Data.conditions.FindAll(cond => cond.type == Quest.APPEAR_NPC_CONDITION);
            foreach (var appear in appearNPCConditions) 
            {
                if (string.IsNullOrEmpty(appear.item))
                {
                    Npc.Appear();
                }
                else if (QuestController.ContainsNPC(appear.item))
                {
                    QuestController.GetNPC(appear.item).Appear();
                }
                else
                {
                    Debug.LogError("Not found NPC for Appear. NPC name: " + appear.item);
                }
            }
        }
        
        /// <summary>
        /// Same rules as AppearNPC, applied to "HideNPC" conditions.
        /// </summary>
        protected virtual void HideNPC()
        {
            if (Data.conditions == null)
                return;
            var hideNPCConditions = Data.conditions.FindAll(cond => cond.type == Quest.HIDE_NPC_CONDITION);
            foreach (var hide in hideNPCConditions)
            {
                if (string.IsNullOrEmpty(hide.item))
                {
                    Npc.Hide();
                }
                else if (QuestController.ContainsNPC(hide.item))
                {
                    QuestController.GetNPC(hide.item).Hide();
                }
                else
                {
                    Debug.LogError("Not found NPC for Hide. NPC name: " + hide.item);
                }
            }
        }

        /// <summary>
        /// Goes straight to the wrapper, so terminators are not stopped and the GUI label is not
        /// cleared.
        /// </summary>
        public void FastComplete()
        {
            OnComplete.Invoke(null, this);
        }

        /// <summary>
        /// Fail is the only value that AttemptToTerminate treats as a failure.
        /// </summary>
        public enum Event
        {
            Touch, Take, Fail, Find, OpenWindow, Ready
        }

        public struct Message
        {
            public Interactable Sender;
            public Event Event;
            public object Data;
        }

        /// <summary>
        /// Always uses the priority hooks, whichever role the quest was prepared in, and passes the
        /// whole message as the result; the return value is always true here.
        /// </summary>
        public virtual bool AttemptToTerminate(Message message)
        {
            if (message.Event == Event.Fail)
            {
                FailPriorityQuest();
            }
            else
            {
                CompletePriorityQuest(message);
            }
            return true;
        }

        /// <summary>
        /// Each access builds a new delegate. It logs the completion event using the passed quest's
        /// id, closing the record with Complete if one exists, reports any energy reward, and then
        /// calls the stored callback.
        /// </summary>
        public Action<Action, Quest> OnComplete { get
        {
            return delegate (Action action, Quest quest)
            {
                if (_eventDetails == null)
                {
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id);
                }
                else
                {
                    AddLastOccasion(QuestOccasion.Complete);
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id, _eventDetails);
                }
                ReportEnergyReward();
                onComplete(action, quest);
            };
        } }
        /// <summary>
        /// Mirrors OnComplete, closing the record with Fail, but reports no energy reward.
        /// </summary>
        public Action<Action, Quest> OnFailQuest{ get
        {
            return delegate (Action action, Quest quest)
            {
                if (_eventDetails == null)
                {
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id);
                }
                else
                {
                    AddLastOccasion(QuestOccasion.Fail);
                    EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestCompleted, quest.Data._id, _eventDetails);
                }
                onFailQuest(action, quest);
            };
        } }

        /// <summary>
        /// With a reward of 5 energy and a saved energy of 20, the details carry 5 and 25.
        /// </summary>
        protected void ReportEnergyReward()
        {
            // получить количество энергии
            int energyQuantity = GetRewardItemQuantity(ENERGY);
            // если 0, то вернуться
            if (energyQuantity == 0)
                return;

            // послать ивент
            EventProcessor.Instance.AddEvent(UserEventType.EventType.ReceiveEnergy, TYPE_SUFFIX,
                    new EnergyEventDetails(EnergyEventDetails.EnergyOccasion.CompleteQuest,
                                            Data._id,
                                            energyQuantity,
                                            SaveController.Instance.Energy + energyQuantity));
        }

        /// <summary>
        /// Returns the quantity of the first reward whose item matches, or 0 when there are no
        /// rewards or none match.
        /// </summary>
        protected int GetRewardItemQuantity(string item)
        {
            if (Data.rewards == null || Data.rewards.Count == 0)
                return 0;

            foreach (var reward in Data.rewards)
            {
                if (item == reward.item)
                {
                    return reward.quantity;
                }
            }

            return 0;
        }    

        public enum QuestOccasion
        {
            Complete, Fail, Abandon, Prepare, ItemUnlocked, UnlockFailed, NotEnoughEnergy, ConditionProgress
        }

        /// <summary>
        /// Replaces any earlier record, so occasions added before a new prepare are discarded.
        /// </summary>
        protected void StartRecordDetails()
        {
            _eventDetails = new EventDetails(Data.type, Data._id);
        }

        protected void AddOccasion(QuestOccasion occasion)
        {
            AddOccasion(occasion.ToString());
        }

        /// <summary>
        /// Starts a record on demand, so occasions can be added before any prepare.
        /// </summary>
        protected void AddOccasion(string occasion)
        {
            if (_eventDetails == null)
            {
                StartRecordDetails();
            }
            _eventDetails.AddOccasion(occasion);   
        }

        /// <summary>
        /// Requires an existing record; every caller checks _eventDetails for null first.
        /// </summary>
        protected void AddLastOccasion(QuestOccasion occasion)
        {
            _eventDetails.Finilize(occasion.ToString(), float.NaN);
        }

        /// <summary>
        /// Only logs the abandon event; it does not stop terminators or call any callback.
        /// </summary>
        public void Abandon()
        {
            if (_eventDetails == null)
            {
                EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestAbandoned, Data._id);
            }
            else
            {                    
                AddLastOccasion(QuestOccasion.Abandon);
                EventProcessor.Instance.AddEvent(UserEventType.EventType.QuestAbandoned, Data._id, _eventDetails);
            }
        }

        /// <summary>
        /// Records an occasion such as "ItemUnlocked: " followed by the theme.
        /// </summary>
        public void OnSomeItemUnlocked(string theme)
        {
            AddOccasion(QuestOccasion.ItemUnlocked.ToString() + ": " + theme);
        }

        public void OnUnlockFailed(string theme)
        {
            AddOccasion(QuestOccasion.UnlockFailed.ToString() + ": " + theme);
        }

        public void NotEnoughEnergy(string theme)
        {
            AddOccasion(QuestOccasion.NotEnoughEnergy.ToString() + ": " + theme);
        }

        /// <summary>
        /// Reaches only running OpenDeckQuest and OpenCardsQuest instances; other quest types
        /// ignore these notifications.
        /// </summary>
        public static void OnItemUnlockFailed(string where)
        {
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenDeckQuest>(quest => quest.OnUnlockFailed(where));
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenCardsQuest>(quest => quest.OnUnlockFailed(where));
        }

        public static void OnNotEnoughEnergy(string where)
        {
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenDeckQuest>(quest => quest.NotEnoughEnergy(where));
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenCardsQuest>(quest => quest.NotEnoughEnergy(where));
        }

        public static void OnSomethingUnlocked(string where)
        {
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenDeckQuest>(quest => quest.OnSomeItemUnlocked(where));
            QuestController.Instance.ExecuteInRunningQuestsOnlyT<OpenCardsQuest>(quest => quest.OnSomeItemUnlocked(where));
        }

        /// <summary>
        /// Returns quietly if the controller or its list is missing; it logs abandon events but
        /// does not remove the quests from the running list.
        /// </summary>
        public static void AbandonAll()
        {
            if (QuestController.Instance == null
                || QuestController.Instance.RunningQuests == null)
            {
                return;
            }

            foreach (var rq in QuestController.Instance.RunningQuests)
            {
                rq.Quest.Abandon();
            }
        }
    }
}
