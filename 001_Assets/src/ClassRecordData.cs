/*
 * A class record with an id, a name and an empty properties object. Unity and Newtonsoft both
 * serialize the private fields, and the read-only accessors are marked JsonIgnore so each value
 * appears only once in the JSON. SetNewName is the only mutator.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ClassRecordData
{
    [SerializeField]
    [JsonProperty]
    private long id;
    [SerializeField]
    [JsonProperty]
    private string name;
    [SerializeField]
    [JsonProperty]
    private ClassProperties properties;

    [JsonIgnore]
    public long ID => id;

    [JsonIgnore]
    public string Name => name;

    [JsonIgnore]
    public ClassProperties Properties => properties;
    
    public ClassRecordData(long id, string name, ClassProperties properties)
    {
        this.id = id;
        this.name = name;
        this.properties = properties;
    }

    public void SetNewName(string newName)
    {
        this.name = newName;
    }
}

[System.Serializable]
public class ClassProperties { }
