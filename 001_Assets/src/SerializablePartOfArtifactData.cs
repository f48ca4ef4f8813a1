using System;
using UnityEngine;

[Serializable]
public class SerializablePartOfArtifactData : SerializableData
{
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// Equality uses _id and label only; type is not compared.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;
        var data = obj as SerializablePartOfArtifactData;
        return data != null && _id == data._id && label == data.label;
    }
}
