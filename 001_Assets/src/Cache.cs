using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;

public sealed class Cache<T, M> where T : struct, ICacheObject<M>
{
    private readonly Dictionary<string, T> caсhe;
    private readonly Dictionary<uint, string> supportCaсheDict;
    private readonly uint cacheSize;
    private readonly Action<T> killAction;

    private const uint maxSerialNumberPictureInCashe = uint.MaxValue;
    
    public Cache(uint cacheSize, Action<T> killAction)
    {
        caсhe = new Dictionary<string, T>();
        supportCaсheDict = new Dictionary<uint, string>();
        this.cacheSize = cacheSize;
        // A null kill action becomes a no-op so that calls need no null check.
        this.killAction = killAction ?? new Action<T>((_) => { });
    }

    public (bool result, T outObj) Get(string id, M usingObject)
    {
        T t;
        var result = caсhe.TryGetValue(id, out t);
        if (result)
        {
            // A cache hit also registers usingObject as a user of the entry.
            caсhe[id].AddUsingObject(usingObject);
        }
        return (result, t);
    }
    public void Put(string id, T obj, M usingObject)
    {
        // For an id already present, the new object is discarded and only the user is registered.
        if (caсhe.ContainsKey(id))
        {
            caсhe[id].AddUsingObject(usingObject);
            return;
        }

        var endlessCounter = caсhe.Count;
        // Evicts until there is room. If a pass removes nothing because every entry is in use, the
        // loop stops and the cache grows past cacheSize.
        while (caсhe.Count >= cacheSize)
        {
            KillObject();
            if (endlessCounter == caсhe.Count) break;
            endlessCounter = caсhe.Count;
        }

        // The next serial number is one above the current maximum. Example: keys {3, 7} give 8.
        uint newKey = supportCaсheDict.Count > 0 ? supportCaсheDict.Keys.Max() : 0;
        uint newSerialNumber = 0;

        if (newKey == maxSerialNumberPictureInCashe)
        {
            RebuildingCacheDueMaxUint();
            newSerialNumber = cacheSize;
        }
        else
        {
            newSerialNumber = ++newKey;
        }

        caсhe.Add(id, obj);
        supportCaсheDict.Add(newSerialNumber, id);
    }

    public void Clear()
    {
        // Every entry is released through killAction before clearing, whether or not it is in use.
        foreach (var caсheElement in caсhe)  killAction(caсheElement.Value);
        
        caсhe.Clear();
        supportCaсheDict.Clear();
    }

    /// <summary>
    /// Replaces an existing entry and releases the old object. The serial number is unchanged, so
    /// the eviction order stays the same.
    /// </summary>
    public bool UpdateObjectInCache(string id, T obj)
    {
        if (caсhe.ContainsKey(id))
        {
            killAction(caсhe[id]);
            caсhe[id] = obj;
            return true;
        }
        return false;
    }

    private void KillObject()
    {
        // Only entries not in use can be evicted.
        var killingCandidatesKeys = supportCaсheDict.Where(elem => caсhe[elem.Value].IsUsedNow == false).Select(elem => elem.Key).ToArray();

        if (killingCandidatesKeys.Length == 0)
        {
            Debug.Log("Kill from cache impossible. Cache is filled actual images");
            return;
        }

        var minNumber = killingCandidatesKeys.Min();
        var minKeyElement = supportCaсheDict[minNumber];

        killAction(caсhe[minKeyElement]);
        caсhe.Remove(minKeyElement);
        supportCaсheDict.Remove(minNumber);
    }

    public void ClearingCacheAllUnusedObjects()
    {
        // The keys are collected into an array first because the dictionaries are changed during
        // the loop.
        Array.ForEach(supportCaсheDict
            .Where(elem => caсhe[elem.Value].IsUsedNow == false).Select(elem => elem.Key).ToArray(), 
            number =>
        {
            var khey = supportCaсheDict[number];
            killAction(caсhe[khey]);
            caсhe.Remove(khey);
            supportCaсheDict.Remove(number);
        });
    }

    private void RebuildingCacheDueMaxUint()
    {

    }
}
