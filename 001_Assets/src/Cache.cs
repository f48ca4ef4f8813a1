/*
 * Holds objects by string id up to a soft size limit, with a second dictionary from an increasing
 * serial number to id that records insertion order. Put evicts while the cache is full, removing
 * only entries whose IsUsedNow is false and picking the lowest serial. killAction receives every
 * value that is removed or replaced. Get, and Put on a known id, only call AddUsingObject and
 * never touch serials, so eviction follows insertion order, not access.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine;

public sealed class Cache<T, M> where T : struct, ICacheObject<M>
{
    private readonly Dictionary<string, T> cache;
    private readonly Dictionary<uint, string> supportCacheDict;
    private readonly uint cacheSize;
    private readonly Action<T> killAction;

    private const uint maxSerialNumberPictureInCashe = uint.MaxValue;
    
    public Cache(uint cacheSize, Action<T> killAction)
    {
        cache = new Dictionary<string, T>();
        supportCacheDict = new Dictionary<uint, string>();
        this.cacheSize = cacheSize;
        // A null killAction becomes a no-op, so no later call needs a null check.
        this.killAction = killAction ?? new Action<T>((_) => { });
    }

    public (bool result, T outObj) Get(string id, M usingObject)
    {
        T t;
        var result = cache.TryGetValue(id, out t);
        if (result)
        {
            cache[id].AddUsingObject(usingObject);
        }
        return (result, t);
    }
    public void Put(string id, T obj, M usingObject)
    {
        // A known id keeps its stored value; the passed obj is not stored and killAction is not
        // run on it.
        if (cache.ContainsKey(id))
        {
            cache[id].AddUsingObject(usingObject);
            return;
        }

        var endlessCounter = cache.Count;
        // If every entry is in use, KillObject removes nothing, the count stays the same and the
        // loop breaks, so the cache can grow past cacheSize: with cacheSize 3 and three used
        // entries, the new one makes four.
        while (cache.Count >= cacheSize)
        {
            KillObject();
            if (endlessCounter == cache.Count) break;
            endlessCounter = cache.Count;
        }

        // The next serial is one past the largest in use, starting at 1 on an empty cache: keys
        // {1, 2, 5} give 6.
        uint newKey = supportCacheDict.Count > 0 ? supportCacheDict.Keys.Max() : 0;
        uint newSerialNumber = 0;

        // Incrementing uint.MaxValue would wrap to 0, so that case takes this branch instead.
        if (newKey == maxSerialNumberPictureInCashe)
        {
            RebuildingCacheDueMaxUint();
            newSerialNumber = cacheSize;
        }
        else
        {
            newSerialNumber = ++newKey;
        }

        cache.Add(id, obj);
        supportCacheDict.Add(newSerialNumber, id);
    }

    public void Clear()
    {
        foreach (var cacheElement in cache)  killAction(cacheElement.Value);
        
        cache.Clear();
        supportCacheDict.Clear();
    }

    public bool UpdateObjectInCache(string id, T obj)
    {
        if (cache.ContainsKey(id))
        {
            killAction(cache[id]);
            cache[id] = obj;
            return true;
        }
        return false;
    }

    private void KillObject()
    {
        var killingCandidatesKeys = supportCacheDict.Where(elem => cache[elem.Value].IsUsedNow == false).Select(elem => elem.Key).ToArray();

        if (killingCandidatesKeys.Length == 0)
        {
            Debug.Log("Kill from cache impossible. Cache is filled actual images");
            return;
        }

        var minNumber = killingCandidatesKeys.Min();
        var minKeyElement = supportCacheDict[minNumber];

        killAction(cache[minKeyElement]);
        cache.Remove(minKeyElement);
        supportCacheDict.Remove(minNumber);
    }

    public void ClearingCacheAllUnusedObjects()
    {
        // The candidate serials are copied with ToArray first, because removing from
        // supportCacheDict while enumerating it would throw.
        Array.ForEach(supportCacheDict
            .Where(elem => cache[elem.Value].IsUsedNow == false).Select(elem => elem.Key).ToArray(), 
            number =>
        {
            var khey = supportCacheDict[number];
            killAction(cache[khey]);
            cache.Remove(khey);
            supportCacheDict.Remove(number);
        });
    }

    private void RebuildingCacheDueMaxUint()
    {

    }
}
