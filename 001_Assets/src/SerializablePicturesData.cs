/*
 * Lesson element data in two forms: the plain class holds an id, type, label and three lists of
 * ids, and a generic subclass also carries an entity of type T. Every constructor copies the
 * incoming lists, turning null into an empty list. The generic one stores whatever the entity's
 * own CreateInstance delegate returns for it. Equality differs between the two: the plain class
 * compares all six fields, while the generic class compares id, label, images, sounds and entity.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// One element of a lesson (a fact, a test, an own fact or test request, a pupil slide): its id,
/// its type ("Fact", "Test", "FactRequest", "TestRequest", "PupilSlide"), its label (the theme
/// tag or the description), the library pictures, the own pictures and the sounds.
/// </summary>
[System.Serializable]
public class SerializablePicturesData
{
    public string _id;
    public string type;
    public string label;
    public List<string> images;
    public List<string> customImages;
    public List<string> sounds;

    /// <summary>
    /// Copy: the lists are new, so editing the copy leaves the source as it is.
    /// </summary>
    public SerializablePicturesData(SerializablePicturesData data)
        : this(data._id, data.type, data.label, data.images, data.customImages, data.sounds)
    {
    }

    /// <summary>
    /// Null lists become empty lists and others are copied, so a new instance owns non-null lists.
    /// </summary>
    [JsonConstructor]
    public SerializablePicturesData(string _id, string type, string label, List<string> images, List<string> customImages = null, List<string> sounds = null)
    {
        this._id = _id;
        this.type = type;
        this.label = label;
        this.images = images == null ? new List<string>() : new List<string>(images);
        this.customImages = customImages == null ? new List<string>() : new List<string>(customImages);
        this.sounds = sounds == null ? new List<string>() : new List<string>(sounds);
    }

    public void UpdateImages(List<string> newImages)
    {
        // Stores the caller's list itself, not a copy, so later edits to that list show up here.
        images = newImages;
    }

    public override int GetHashCode()
    {
        // Uses only id and type, with null counting as empty, which keeps equal objects on equal
        // hashes because Equals compares both.
        return (_id ?? "").GetHashCode() ^ (type ?? "").GetHashCode();
    }

    /// <summary>
    /// Same id, type, label and the same pictures and sounds in the same order.
    /// </summary>
    public override bool Equals(object obj)
    {
        // Exact runtime type check, so a plain instance never equals a generic one with the same
        // fields.
        if (obj == null || obj.GetType() != GetType()) return false;
        var other = (SerializablePicturesData)obj;
        return _id == other._id && type == other.type && label == other.label
            && images.SequenceEqual(other.images) && customImages.SequenceEqual(other.customImages)
            && sounds.SequenceEqual(other.sounds);
    }
}

[System.Serializable]
public class SerializablePicturesData<T>
    : SerializablePicturesData where T : class, ICreateInstanceDelegate<T>
{
    [JsonProperty] private readonly T entity;

    [JsonIgnore] public T Entity => entity;

    public SerializablePicturesData(SerializablePicturesData<T> data) : base(data)
    {
        // CreateInstance is the entity's own delegate; for TestRequestData it returns a new object
        // built by that type's copy constructor.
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
        return _id.GetHashCode() ^ ListHash(images) ^ ListHash(sounds) ^ entity.GetHashCode();
    }

    private static int ListHash(List<string> list)
    {
        if (list == null) return 0;
        unchecked
        {
            int hash = 17;
            // unchecked lets the multiply wrap instead of throwing. Order matters and null items
            // add 0, so a single "a" hashes to 17 * 31 + hash("a").
            foreach (string item in list) hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
            return hash;
        }
    }

    /// <summary>
    /// type and customImages take no part here, so items differing only in them compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is SerializablePicturesData<T>)) return false;

        SerializablePicturesData<T> serializablePicturesData = (SerializablePicturesData<T>)obj;
        if (_id != serializablePicturesData._id || label != serializablePicturesData.label) return false;

        // A null list on this side matches only a null list on the other.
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

        return entity.Equals(serializablePicturesData.entity);
    }
}
