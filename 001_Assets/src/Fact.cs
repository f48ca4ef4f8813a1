/*
 * Describes a learning fact with its image, speech, tags, resources and optional timed slides. Two
 * facts are equal and hash alike whenever their _id values match, whatever their other fields
 * hold. The phrase list for the speech and the label is built lazily through the language control
 * and cached. FactsObject wraps a list of facts as one stored record.
 */
using System;
using System.Collections.Generic;

public class Fact : ContainsPartOfWordData
{
    public string image;
    public string speech;
    public int order;
    public List<string> tags;
    public List<string> resources;
    public string sound;
    public int repetitions;
    public List<FactSlide> slides;
    public string require;

    /// <summary>
    /// Cache for PhrasesBySpeechId; null until first read.
    /// </summary>
    private List<string> phrasesBySpeechId;
    [Newtonsoft.Json.JsonIgnore]
    public override List<string> PhrasesBySpeechId
    {
        get
        {
            // An empty list counts the same as a missing one, so the lookup is retried until it
            // yields entries; the first entry comes from speech and the second from label.
            if (phrasesBySpeechId == null || phrasesBySpeechId.Count == 0)
            {
                phrasesBySpeechId = new List<string>() {
                LanguageControl.languagecontrol.GetbyIndex(speech),
                LanguageControl.languagecontrol.GetbyIndex(label),
                };
            }
            return phrasesBySpeechId ;
        }
    }

    public string LabelAfterFilter()
    {
        return label.FilterHashTagFromDictionary();
    }

    public void UpdateImage(string newImageId)
    {
        image = newImageId;
    }

    /// <summary>
    /// Only _id takes part, which keeps Equals consistent with GetHashCode for use in sets and
    /// dictionary keys.
    /// </summary>
    public override bool Equals(object obj)
    {
        var fact = obj as Fact;
        return fact != null && _id.Equals(fact._id);
    }

    public override int GetHashCode()
    {
        return _id.GetHashCode();
    }
    
    public enum FactType
    {
        IMAGE,
        SLIDES,
        AUDIO,
        EXERCISE,
    }
    
    public class FactSlide
    {
        public float time;
        public string[] pictures;
        
        public List<LanguageTime> times;
        public string text;
        
        public struct LanguageTime
        {
            public Language language;
            public float time;
        }
    }
}

public class FactsObject : MongoDbData
{
    public List<Fact> items;
}
