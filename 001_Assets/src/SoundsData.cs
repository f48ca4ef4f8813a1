/*
 * Set of known sound names, kept as a dictionary mapping each name to itself. GetDefault gives an
 * empty one.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class SoundsData
{
    /// <summary>
    /// Private, but Json.NET still reads and writes it because of JsonProperty.
    /// </summary>
    [JsonProperty]
    private Dictionary<string, string> sounds;

    public bool ContainSound(string sound)
    {
        return sounds.ContainsKey(sound);
    }
    /// <summary>
    /// Adding an existing name overwrites it, so repeats are harmless.
    /// </summary>
    public void AddSound(string sound)
    {
        sounds[sound] = sound;
    }

    public static SoundsData GetDefault()
    {
        return new SoundsData() {sounds = new Dictionary<string, string>()};
    }
}
