using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

[System.Serializable]
public class SerializablePicturesData<T>
    : SerializablePicturesData where T : class, ICreateInstanceDelegate<T>
{
    [JsonProperty] private readonly T entity;

    [JsonIgnore] public T Entity => entity;

    public SerializablePicturesData(SerializablePicturesData<T> data) : base(data)
    {
        // Copy constructor: the entity is copied through its own CreateInstance delegate, so the
        // new record does not share the source's entity object.
        entity = data.entity.CreateInstance(data.entity);
    }
    public SerializablePicturesData(string _id, string type, string label, List<string> images, List<string> customImages, List<string> sounds, T data) 
        : base(_id, type, label, images, customImages, sounds)
    {
        entity = data.CreateInstance(data);
    }

    [JsonConstructor]
    public SerializablePicturesData(SerializablePicturesData data, T entityData) : base(data)
    {
        entity = entityData.CreateInstance(entityData);
    }

    public override int GetHashCode()
    {
        return _id.GetHashCode() ^ images.GetHashCode() ^ sounds.GetHashCode() ^ entity.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        // Equality compares _id, label, images, sounds and entity. Lists are compared by content,
        // and a null list on only one side of the comparison counts as a mismatch only when this
        // side is null.
        if (!(obj is SerializablePicturesData<T>)) return false;

        SerializablePicturesData<T> serializablePicturesData = (SerializablePicturesData<T>)obj;
        if (_id != serializablePicturesData._id || label != serializablePicturesData.label) return false;

        if (images == null)
        {
            if (serializablePicturesData.images != null) return false;
        }
        else if (serializablePicturesData.images != null)
        {
            if (!images.SequenceEqual(serializablePicturesData.images)) return false;
        }

        if (sounds == null)
        {
            if (serializablePicturesData.sounds != null) return false;
        }
        else if (serializablePicturesData.sounds != null)
        {
            if (!sounds.SequenceEqual(serializablePicturesData.sounds)) return false;
        }

        // Type is left out of the comparison.
        return entity.Equals(serializablePicturesData.entity);
    }
}
