/*
 * Record whose equality uses _id and label only, ignoring type.
 */
using System;
using UnityEngine;

[Serializable]
public class SerializablePartOfArtifactData : SerializableData
{
    /// <summary>
    /// Starts at 17, then for each of _id and label multiplies by 31 and adds its hash, counting
    /// null as 0. unchecked lets the arithmetic wrap instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
        object id = _id;
        object lbl = label;
        unchecked
        {
            int hash = 17;
            hash = hash * 31 + (id == null ? 0 : id.GetHashCode());
            hash = hash * 31 + (lbl == null ? 0 : lbl.GetHashCode());
            return hash;
        }
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        var data = obj as SerializablePartOfArtifactData;
        return data != null && _id == data._id && label == data.label;
    }
}
