using System;
using System.Text;

/// <summary>
/// A persistable whose file (and the copy sent to the server) is kept encoded: Parse decodes what
/// it is given into Json, Save writes Json encoded.
/// </summary>
public abstract class EncodedPersistable : Persistable
{
    /// <summary>
    /// Marks text written by Encode.
    /// </summary>
    private const string ENCODED_PREFIX = "b64:";

    public string EncodedJson => Encode(Json);

    public static string Encode(string text)
    {
        return ENCODED_PREFIX + Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
    }

    /// <summary>
    /// Reads back what Encode wrote; any other text (plain JSON, an empty file) is returned as it
    /// is.
    /// </summary>
    public static string Decode(string text)
    {
        if (text == null || !text.StartsWith(ENCODED_PREFIX, StringComparison.Ordinal))
        {
            return text;
        }

        return Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(ENCODED_PREFIX.Length)));
    }

    public override void Parse(string json)
    {
        _json = Decode(json);
    }

    public override void Save()
    {
        JSONRepository.Instance.Save(EncodedJson, Path, TextAsset);
    }
}
