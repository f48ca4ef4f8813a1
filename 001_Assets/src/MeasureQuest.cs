/*
 * Completes a quest when an arcade sensor reading falls inside a range built from the "MinValue"
 * and "MaxValue" conditions. The range is fixed before the base start, and the match callback
 * silences all NPCs before this NPC reacts and completes the quest.
 */
using System.Globalization;
using UnityEngine;

public class MeasureQuest : Quest
{
    private const string MAX_VALUE = "MaxValue";
    private const string MIN_VALUE = "MinValue";
    
    protected float min;
    protected float max;

    public override void Start()
    {
        InitBorders();
        base.Start();
        ArcadeSensorConnector.Instance.DoWhenValueMatches(
            val => min <= Mathf.Abs(val) && Mathf.Abs(val) <= max,
            () =>
            {
                QuestController.ShutEveryone();
                Npc.React(0, () => CompletePriorityQuest());
            });
    }

    private void InitBorders()
    {
        // A bound with no condition stays at the float extreme, so it never rejects a reading. If
        // a type repeats, the last condition of that type wins.
        min = float.MinValue;
        max = float.MaxValue;
        
        foreach (var cond in Data.conditions)
        {
            switch (cond.type)
            {
                case MIN_VALUE:
                    // float.Parse throws on text that is not a number.
                    min = float.Parse(cond.item, CultureInfo.InvariantCulture);
                    break;
                case MAX_VALUE:
                    max = float.Parse(cond.item, CultureInfo.InvariantCulture);
                    break;
            }
        }
    }
}
