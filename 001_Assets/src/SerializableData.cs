/*
 * Extends the base record with type and label and makes them part of identity. Two records are
 * equal only when _id, type and label all match.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public class SerializableData : MongoDbData
{
    public string type;
    public string label;

    /// <summary>
    /// XORs the three hashes, so _id, type and label must all be non-null before hashing.
    /// </summary>
    public override int GetHashCode()
    {
        return _id.GetHashCode() ^ type.GetHashCode() ^ label.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        var compareData = obj as SerializableData;
        return compareData != null && _id == compareData._id && type == compareData.type && label == compareData.label;
    }

    public SerializableData() { }
    [JsonConstructor]
    public SerializableData(string id, int version, string type, string label)
    {
        this._id = id;
        this.version = version;
        this.type = type;
        this.label = label;
    }
    public SerializableData(SerializableData data)
    {
        _id = data._id;
        version = data.version;
        type = data.type;
        label = data.label;
    }

    /// <summary>
    /// Lets copying code set type, as DescriptionData's copy constructor does.
    /// </summary>
    public void SetType(string type)
    {
        this.type = type;
    }
}
