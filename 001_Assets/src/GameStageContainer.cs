/*
 * Holds stage definitions as a Unity-serializable list of position and stage pairs, and after
 * Unity deserializes it builds a dictionary keyed by position. GameStageData keeps its quest ids
 * in a HashSet at runtime and copies them to and from a string array that Unity can serialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class GameStageContainer: SerializableData,
    ISerializationCallbackReceiver
{
    [SerializeField] public List<GameStageWithPosition> items;

    public Dictionary<int, GameStageData> GameStages { get; private set; }
    
    public void OnBeforeSerialize() {
    }

    /// <summary>
    /// A null items list leaves GameStages null, and a repeated position makes Dictionary.Add
    /// throw.
    /// </summary>
    public void OnAfterDeserialize() {
        if(items == null)
            return;
        GameStages = new Dictionary<int, GameStageData>();
        foreach (var i in items)
        {
            GameStages.Add(i.position, i.item);
        }
    }
}

[Serializable]
public class GameStageData : SerializableData,
    ISerializationCallbackReceiver
{
    public HashSet<string> Quests;
    
    [SerializeField] internal string[] openQuests;
    [SerializeField] internal string endQuest;
    [SerializeField] internal List<string> tags;
    [SerializeField] internal int orderMin;
    [SerializeField] internal int orderMax;

    public void OnBeforeSerialize() {
        // Quests must be set before Unity serializes this object, because ToArray reads it
        // directly.
        openQuests = Quests.ToArray();
    }

    public void OnAfterDeserialize() {
        // Repeated ids in openQuests collapse into one set entry.
        Quests = new HashSet<string>(openQuests);
    }
}

[Serializable]
public class GameStageWithPosition
{
    [SerializeField] public GameStageData item;
    [SerializeField] internal int position;
}
