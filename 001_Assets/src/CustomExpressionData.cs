/*
 * Serializable expression record built on SerializableData, adding language and English text.
 * Json.NET uses the four-argument constructor, and the copy constructor copies each field,
 * including version.
 */
using Ionic.Zlib;
using Newtonsoft.Json;

[System.Serializable]
public class CustomExpressionData: SerializableData
{
    public string language;
    public string english;

    [JsonConstructor]
    public CustomExpressionData(string type, string language, string label, string id)
    {
        this.type = type;
        this.language = language;
        _id = id;
        this.label = label;
    }

    public CustomExpressionData(CustomExpressionData copyFrom)
    {
        label = copyFrom.label;
        language = copyFrom.language;
        english = copyFrom.english;
        SetType(copyFrom.type);
        _id = copyFrom._id;
        version = copyFrom.version;
    }
}
