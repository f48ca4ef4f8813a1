using UnityEngine;

/// <summary>
/// A named persistable kept encoded, the way EncodedPersistable keeps its file.
/// </summary>
public abstract class EncodedNamedPersistable : NamedPersistable
{
    public string EncodedJson => EncodedPersistable.Encode(Json);

    /// <summary>
    /// Kept on this machine only, unless a subclass names its address.
    /// </summary>
    public override string Url => null;

    public override TextAsset TextAsset => null;

    public override void Parse(string json)
    {
        _json = EncodedPersistable.Decode(json);
    }

    public override void Save()
    {
        JSONRepository.Instance.Save(EncodedJson, Path, TextAsset);
    }
}
