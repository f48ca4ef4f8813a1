/*
 * One dictionary element with an id and version from MongoDbData, per-language labels in Data,
 * per-language audio descriptors in Descriptors, a type string and a character.
 * GetDescriptorByLanguage and GetLabelByLanguage map a Language value to the matching struct
 * field. The first throws for a language outside the eleven listed; the second returns an empty
 * string. AudioDescriptors stores these elements keyed by _id and uses TypeSpeech and the
 * descriptors to answer its queries.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;


public class DictionaryElementData : MongoDbData
{
    public Descriptors descriptors;
    public Data data;
    public string type;
    public string character;

    /// <summary>
    /// The id parameter is passed up as _id. A null dlc is stored as an empty string, so Dlc is
    /// never null for elements built here.
    /// </summary>
    [JsonConstructor]
    public DictionaryElementData(string id, int version,
        Descriptors descriptors, Data data, string type, string character,
        string dlc)
        : base(id, version)
    {
        this.descriptors = descriptors;
        this.data = data;
        this.type = type;
        this.character = character;
        this.dlc = dlc ?? "";
    }

    /// <summary>
    /// Exact, case-sensitive match on the type string.
    /// </summary>
    [JsonIgnore]
    public bool TypeSpeech => type == "speech";

    /// <summary>
    /// Returns the field as stored. It is null when the element has no descriptor for that
    /// language.
    /// </summary>
    public LanguageDescriptor GetDescriptorByLanguage(Language language)
    {
        switch (language)
        {
        case Language.English:    return descriptors.English;
        case Language.Russian:    return descriptors.Russian;
        case Language.French:     return descriptors.French;
        case Language.Japanese:   return descriptors.Japanese;
        case Language.Hirogana:   return descriptors.Hirogana;
        case Language.German:     return descriptors.German;
        case Language.Korean:     return descriptors.Korean;
        case Language.Porto:      return descriptors.Porto;
        case Language.Armenian:   return descriptors.Armenian;
        case Language.Kazakh:     return descriptors.Kazakh;
        case Language.HongKong:   return descriptors.HongKong;
        default: throw new Exception("Unknown language");
        }
    }

    
    /// <summary>
    /// Data is a struct, so reading a field never fails. A language without text returns null,
    /// while an unlisted language returns an empty string.
    /// </summary>
    public string GetLabelByLanguage(Language language)
    {
        switch (language)
        {
        case Language.English:    return data.English;
        case Language.Russian:    return data.Russian;
        case Language.French:     return data.French;
        case Language.Japanese:   return data.Japanese;
        case Language.Hirogana:   return data.Hirogana;
        case Language.German:     return data.German;
        case Language.Korean:     return data.Korean;
        case Language.Porto:      return data.Porto;
        case Language.Armenian:   return data.Armenian;
        case Language.Kazakh:     return data.Kazakh;
        case Language.HongKong:   return data.HongKong;
        default : return "";
        }
    }

    /// <summary>
    /// Struct for dictionary
    /// </summary>
    [Serializable]
    public struct Data
    {
        /// <summary>
        /// Each field holds the label text in one language and is named after the Language enum
        /// member that GetLabelByLanguage maps to it.
        /// </summary>
        public string Russian;
        public string English;
        public string French;
        public string Japanese;
        public string Hirogana;
        public string German;
        public string Korean;
        public string Porto;
        public string Armenian;
        public string Kazakh;
        public string HongKong;
    }

    /// <summary>
    /// Per-language audio state. A null field means no descriptor for that language, which
    /// GetResourceStatus reports as DOES_NOT_EXISTS.
    /// </summary>
    public struct Descriptors
    {
        public LanguageDescriptor Russian;
        public LanguageDescriptor English;
        public LanguageDescriptor French;
        public LanguageDescriptor Japanese;
        public LanguageDescriptor Hirogana;
        public LanguageDescriptor Porto;
        public LanguageDescriptor German;
        public LanguageDescriptor Korean;
        public LanguageDescriptor Armenian;
        public LanguageDescriptor Kazakh;
        public LanguageDescriptor HongKong;
    }
}
