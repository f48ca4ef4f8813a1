/*
 * Serializable records of an item collection: an id, type and version plus a list of ItemsAtLevel
 * entries, each holding just an id and version.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using static UnityEngine.SceneManagement.SceneManager;
using static UnityEngine.GameObject;
using static UnityEngine.Screen;
using static UnityEngine.Object;
using Newtonsoft.Json;

[Serializable]
public class SerializableItemCollectData
{
    public string _id;
    public string type;
    public int version;
    public List<ItemsAtLevel> itemsAtLevel;
}
[Serializable]
public class ItemsAtLevel
{
    public string _id;
    public int version;

    /// <summary>
    /// This is the only constructor, so every entry is created with both values supplied.
    /// </summary>
    public ItemsAtLevel(string id, int version)
    {
        this._id = id;
        this.version = version;
    }
}
