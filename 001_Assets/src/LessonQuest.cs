/*
 * Builds a lesson quest from its condition list and checks whether a code-editor state satisfies
 * it. PreparePriorityQuest separates the "initial" and "QuestDescription" conditions from the
 * rest, passes the rest to CodeEditor, applies the initial item, and indexes the conditions that
 * have a Target by type. test must run after that preparation, because it reads that index.
 */
using System.Linq;
using System.Collections.Generic;


public class LessonQuest : TalkingQuest
{

    protected const string INITIAL_CONDITION = "initial";
    protected const string DESCRIPTION_CONDITION = "QuestDescription";

    /// <summary>
    /// Condition types that are never passed to CodeEditor as classes.
    /// </summary>
    protected readonly HashSet<string> systemConditions = new HashSet<string>(new string[] { INITIAL_CONDITION, DESCRIPTION_CONDITION });
    protected QuestData.Condition[] classes;

    protected Dictionary<string, QuestData.Condition> targets = new Dictionary<string, QuestData.Condition>();

    public string nextQuestId
    {
        get
        {
            // The id of the first open quest, or null when the list is missing, empty or starts
            // with a blank entry.
            if (Data.openQuests == null || Data.openQuests.Count < 1 || string.IsNullOrEmpty(Data.openQuests[0])) return null;
            return Data.openQuests[0];
        }
    }
    public string previouseQuestId
    {
        get
        {
            if (Data.requireQuests == null || Data.requireQuests.Count < 1 || string.IsNullOrEmpty(Data.requireQuests[0])) return null;
            return Data.requireQuests[0];
        }
    }

    protected override void PreparePriorityQuest()
    {
        base.PreparePriorityQuest();

        // Only the first "initial" condition is used.
        var initial = Data.conditions.FirstOrDefault(condition => INITIAL_CONDITION == condition.type);
        classes = Data.conditions.Where(condition => !systemConditions.Contains(condition.type)).ToArray();
        CodeEditor.Instance.ApplyConditions(classes, this);

        if (initial != null && !string.IsNullOrEmpty(initial.item))
        {
            CodeEditor.Instance.ApplyInitial(initial.item, initial.quantity);
        }

        // ToDictionary throws if two targeted conditions share a type, so each type can carry at
        // most one target.
        targets = classes.Where(condition => condition.Target != null).ToDictionary(condition => condition.type);
    }

    public bool test(Assets.EditorCodeProgram.Scripts.State.State state)
    {
        // Every target type must be present in the state, hold exactly the Target item, and pass
        // IsLocationDifferent. Any miss returns false. If there are no targets, the loop passes.
        foreach (var pair in targets)
        {
            if (state.ContainsClass(pair.Key))
            {
                if (state.Get(pair.Key).item != pair.Value.Target) return false;
                if (!pair.Value.IsLocationDifferent(state.Position)) return false;
            }
            else return false;
        }

        // Even when every target is met, the quest completes only if it has a next quest id.
        if (Data.openQuests == null || Data.openQuests.Count == 0 || string.IsNullOrEmpty(Data.openQuests[0])) return false;

        // All conditions met 
        CompletePriorityQuest(null);
        return true;
    }
}
