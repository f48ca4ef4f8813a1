/// <summary>
/// Dictionary key made of a resource id and a language. Equality and hash compare the ids after
/// PictureRepository.RemoveExtension, then the language, so ids that differ only in what that call
/// strips match. The constructor is private: PictureKey passes the id through ChangeExtensionToPNG
/// and fixes Language.Russian, while CreateKey keeps the id and language as given. Both build the
/// key even for an empty id, and both return a flag that is true only for a non-empty id.
/// </summary>
public readonly struct UpdateResourceKey
{
    public readonly string id;
    public readonly Language language;

    private UpdateResourceKey(string id, Language language)
    {
        this.id = id;
        this.language = language;
    }

    public override int GetHashCode()
    {
        return (PictureRepository.RemoveExtension(id)).GetHashCode() ^ (int)language;
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;

        if(obj is UpdateResourceKey)
        {
            var castedObj = (UpdateResourceKey)obj;
            if(PictureRepository.RemoveExtension(this.id) == PictureRepository.RemoveExtension(castedObj.id))
            {
                return this.language == castedObj.language;
            }
        }
        return false;
    }


    public static (UpdateResourceKey id, bool delegateIsUsed) PictureKey(string id)
    {
        var delegateIsUsed = !string.IsNullOrEmpty(id);
        id = PictureRepository.ChangeExtensionToPNG(id);
        return (new UpdateResourceKey(id, Language.Russian), delegateIsUsed);
    }

    public static (UpdateResourceKey key, bool success) CreateKey(string id, Language language)
    {
        var delegateIsUsed = !string.IsNullOrEmpty(id);
        return (new UpdateResourceKey(id, language), delegateIsUsed);
    }
}
