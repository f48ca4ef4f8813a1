/*
 * Base record with an id, version and dlc tag, whose equality and hash depend on _id alone.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class MongoDbData
{
    public string _id;
    public int version;
    public string dlc; // getter property not used because of compatibility for serialization with SerializableFields
    [JsonIgnore]
    public string Dlc => dlc;


    public MongoDbData()
    {}

    public MongoDbData(string id, int version)
    {
        _id = id;
        this.version = version;
    }

    /// <summary>
    /// Records with the same _id are equal even if version or dlc differ, and a subclass instance
    /// can equal a base one.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        var data = obj as MongoDbData;
        return data != null && _id == data._id;
    }
    /// <summary>
    /// _id must be set before the object is hashed, for example as a dictionary key.
    /// </summary>
    public override int GetHashCode()
    {
        return _id.GetHashCode();
    }
    public string GetId()
    {
        return _id;
    }
    public int GetVersion()
    {
        return version;
    }
}
