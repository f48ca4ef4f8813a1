/*
 * Quest that drives a code-editor lesson. Preparation splits the quest conditions into system ones
 * (initial, description) and class conditions. It hands the class conditions, plus any initial
 * code, to the code editor. It keeps the class conditions that have a target in a dictionary keyed
 * by type. The test method then checks a state against every target and completes the quest only
 * when all of them match and a follow-up quest exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Quests
{
    public class LessonQuest : TalkingQuest
    {
        protected const string INITIAL_CONDITION = "initial";
        protected const string DESCRIPTION_CONDITION = "QuestDescription";
        
        protected readonly HashSet<string> systemConditions = new HashSet<string> { INITIAL_CONDITION, DESCRIPTION_CONDITION };

        protected QuestData.Condition[] classes;
        protected Dictionary<string, QuestData.Condition> targets = new Dictionary<string, QuestData.Condition>();

        public string nextQuestId
        {
            get
            {
                // Returns the first open quest id, or null when the list is missing, empty or
                // starts with an empty entry.
                if (Data.openQuests == null || Data.openQuests.Count <= 0 || string.IsNullOrEmpty(Data.openQuests[0]))
                {
                    return null;
                }
                return Data.openQuests[0];
            }
        }

        public string previouseQuestId
        {
            get
            {
                if (Data.requireQuests == null || Data.requireQuests.Count <= 0 || string.IsNullOrEmpty(Data.requireQuests[0]))
                {
                    return null;
                }
                return Data.requireQuests[0];
            }
        }
    
        protected override void PreparePriorityQuest()
        {
            base.PreparePriorityQuest();
            var initial = Data.conditions.FirstOrDefault(condition => INITIAL_CONDITION == condition.type);
            classes = Data.conditions.Where(condition => !systemConditions.Contains(condition.type)).ToArray();
            CodeEditor.Instance.ApplyConditions(classes, this);
            if (initial != null && !string.IsNullOrEmpty(initial.item))
            {
                CodeEditor.Instance.ApplyInitial(initial.item, initial.quantity);
            }
            // ToDictionary throws on duplicate keys, so each class type may carry a target at most
            // once.
            targets = classes.Where(condition => condition.Target != null).ToDictionary(condition => condition.type);
        }

        public bool test(State state)
        {
            foreach (var target in targets)
            {
                if (!state.ContainsClass(target.Key))
                {
                    return false;
                }
                if (state.Get(target.Key).item != target.Value.Target) 
                {
                    return false;
                }
                if (!target.Value.IsLocationDifferent(state.Position)) 
                {
                    return false;
                }
            }
            // When no follow-up quest id exists the test fails even if every target matches. With
            // no targets at all, this check alone decides.
            if (Data.openQuests == null || Data.openQuests.Count == 0 || string.IsNullOrEmpty(Data.openQuests[0])) 
            {
                return false;
            }
            CompletePriorityQuest(null);
            return true;
        }
    }
}
