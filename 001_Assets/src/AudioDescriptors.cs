/*
 * Holds a thread-safe map from element id to dictionary element and answers per-language questions
 * about audio resources: status, version freshness, speaker character, and which speeches have a
 * resource. Every per-language lookup goes through FindLanguageDescriptor. It first finds the
 * element by id, then picks the field of its Descriptors struct for the language. The set can be
 * built from a list of elements or, through Json.NET, from a stored id-keyed dictionary.
 * DeleteDeletedIdsFromStoredDescriptors and AddOrUpdateDescriptor let a stored set be reconciled
 * with a newer one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class
    AudioDescriptors
{
    /// <summary>
    /// Keyed by each element's _id. It is a ConcurrentDictionary, so each single read, add, remove
    /// or indexer write is thread-safe on its own.
    /// </summary>
    public readonly ConcurrentDictionary<string, DictionaryElementData> AudioResources;

    public AudioDescriptors(List<DictionaryElementData> expressionData)
    {
        AudioResources = new ConcurrentDictionary<string, DictionaryElementData>();
        if (expressionData == null)
        {
            Debug.Log("Create descriptor. Input expression null");
            return;
        }

        // TryAdd keeps the first element for a duplicate _id and skips later ones. A null _id
        // makes TryAdd throw.
        foreach (var expression in expressionData)
            AudioResources.TryAdd(expression._id, expression);
    }

    /// <summary>
    /// Json.NET matches the parameter to AudioResources by name. The stored map is copied into a
    /// new concurrent map; a null map gives an empty set.
    /// </summary>
    [JsonConstructor]
    public AudioDescriptors(Dictionary<string, DictionaryElementData> audioResources)
    {
        if (audioResources == null)
        {
            AudioResources = new ConcurrentDictionary<string, DictionaryElementData>();
            Debug.Log("Create descriptor. Input audioResources null");
            return;
        }
        AudioResources = new ConcurrentDictionary<string, DictionaryElementData>(audioResources);
    }

    /// <summary>
    /// Returns DOES_NOT_EXISTS when the id is unknown or the element has no descriptor for that
    /// language. Otherwise it returns the stored status string.
    /// </summary>
    public string GetResourceStatus(string id, Language language)
    {
        var descriptor = FindLanguageDescriptor(id, language);
        if (descriptor == null)
            return LanguageDescriptor.DOES_NOT_EXISTS;
        return descriptor.status;
    }


    /// <summary>
    /// Returns an empty string for an unknown id, so a missing id looks the same as an element
    /// whose character is empty.
    /// </summary>
    public string GetCharacter(string id)
    {
        if (!AudioResources.TryGetValue(id, out DictionaryElementData element))
            return string.Empty;
        return element.character;
    }

    /// <summary>
    /// True when nothing is stored for this id and language, or when the given version is strictly
    /// higher. For example, stored 3 and given 4 gives true, while stored 4 and given 4 gives
    /// false.
    /// </summary>
    public bool IsVersionOfGivenDescriptorNew
        (string id, Language language, LanguageDescriptor descriptor)
    {
        var storedDescrptor = FindLanguageDescriptor(id, language);
        return storedDescrptor == null || storedDescrptor.version < descriptor.version;
    }

    /// <summary>
    /// Returns ids of elements whose type is speech and whose descriptor for the language has
    /// hasResource set. Their order follows the dictionary's enumeration.
    /// </summary>
    public List<string> GetSpeechesList(Language language)
    {
        return AudioResources.Where(descriptors =>
            descriptors.Value.TypeSpeech && descriptors.Value.GetDescriptorByLanguage(language).hasResource)
            .Select(descriptors=>descriptors.Value._id)
            .ToList();
    }

    /// <summary>
    /// Returns a list of every stored element's _id, taken from the values rather than the keys.
    /// </summary>
    public List<string> GetAudioIds()
    {
        return AudioResources.Select(descriptors => descriptors.Value._id).ToList();
    }

    /// <summary>
    /// Removes every id that the newer set lacks, and adds or updates nothing. ToList gathers the
    /// ids before any TryRemove runs.
    /// </summary>
    public void DeleteDeletedIdsFromStoredDescriptors(AudioDescriptors newDescriptors)
    {

        AudioResources
            .Where(descriptor=>!newDescriptors.AudioResources.ContainsKey(descriptor.Key))
            .Select(descriptor => descriptor.Key)
            .ToList()
            .ForEach(id => AudioResources.TryRemove(id, out DictionaryElementData _));
    }

    public DictionaryElementData FindDescriptor(string id)
    {
        if (!AudioResources.TryGetValue(id, out DictionaryElementData dictionaryData))
            return null;
        return dictionaryData;
    }

    /// <summary>
    /// Inserts or overwrites by _id with no version check. IsVersionOfGivenDescriptorNew is the
    /// separate check for that.
    /// </summary>
    public void AddOrUpdateDescriptor(DictionaryElementData data)
    {
        AudioResources[data._id] = data;
    }

    public LanguageDescriptor FindLanguageDescriptor(string id, Language language)
    {
        var exp = FindDescriptor(id);
        if (exp != null)
            return FindLanguageDescriptor(exp, language);
        return null;
    }

    /// <summary>
    /// Does the same lookup, but also hands back the element found by id, or null, so a caller
    /// needing both searches once.
    /// </summary>
    public LanguageDescriptor FindLanguageDescriptor(string id, Language language,
        out DictionaryElementData dictionaryElementData)
    {
        dictionaryElementData = FindDescriptor(id);
        if (dictionaryElementData != null)
            return FindLanguageDescriptor(dictionaryElementData, language);
        return null;
    }

    /// <summary>
    /// Maps the language to the matching field of the element's Descriptors. That field may be
    /// null, and any language outside these eleven throws.
    /// </summary>
    public LanguageDescriptor FindLanguageDescriptor(DictionaryElementData sameDescriptor, Language language)
    {
        switch (language)
        {
        case Language.Russian:    return sameDescriptor.descriptors.Russian;
        case Language.English:    return sameDescriptor.descriptors.English;
        case Language.French:     return sameDescriptor.descriptors.French;
        case Language.Japanese:   return sameDescriptor.descriptors.Japanese;
        case Language.Hirogana:   return sameDescriptor.descriptors.Hirogana;
        case Language.German:     return sameDescriptor.descriptors.German;
        case Language.Korean:     return sameDescriptor.descriptors.Korean;
        case Language.Porto:      return sameDescriptor.descriptors.Porto;
        case Language.Armenian:   return sameDescriptor.descriptors.Armenian;
        case Language.Kazakh:     return sameDescriptor.descriptors.Kazakh;
        case Language.HongKong:   return sameDescriptor.descriptors.HongKong;
        default:                  throw new Exception("Unknown Language in descriptors");
        }
    }
}
