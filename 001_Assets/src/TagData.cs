using System;
using System.Collections.Generic;

/// <summary>
/// One tag record of the content server: its id and the list it holds (child themes, speech ids,
/// comma-separated settings, ...). A deck's record also names the speech that says the deck's
/// name. An empty _id marks a record that does not exist.
/// </summary>
[Serializable]
public class TagData : MongoDbData
{
    public List<string> tags = new List<string>();
    public string sound;

    public static TagData Empty()
    {
        return new TagData { _id = "", tags = new List<string>() };
    }
}

[Serializable]
public class TagsObject : MongoDbData
{
    public List<TagData> items = new List<TagData>();
}
