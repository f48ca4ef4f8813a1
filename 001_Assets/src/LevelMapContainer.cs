/*
 * Holds the list of level maps and rebuilds Levels, a lookup by _id, both after Unity
 * deserialization and in the JSON constructor. Duplicate ids make ToDictionary throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LevelMapContainer : MongoDbData, ISerializationCallbackReceiver
{
    [SerializeField] internal List<LevelMapData> items;

    public Dictionary<string, LevelMapData> Levels;

    [JsonConstructor]
    public LevelMapContainer(List<LevelMapData> items)
    {
        this.items = items;
        this.OnAfterDeserialize();
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        Levels = items.ToDictionary(level => level._id);
    }
}
