/*
 * Holds a JSON-serialized map from resource id to version number; it can start empty, be replaced
 * by a copy of another map, and update single entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ResourceStatusList
{
    [JsonProperty] 
    public Dictionary<string, int> Dictionary { get; private set; }

    public static ResourceStatusList GetEmpty()
    {
        return new ResourceStatusList
        {
            Dictionary = new Dictionary<string, int>()
        };
    }

    public void CreatePicturesDictionary(Dictionary<string, int> newDict)
    {
        // Copying keeps later changes to the caller's dictionary out of this list.
        Dictionary = new Dictionary<string, int>(newDict);
    }

    public void OnUpdate(string id, int version)
    {
        // Indexer assignment adds a new id or overwrites the existing version.
        Dictionary[id] = version;
    }
}
