/*
 * Indexes audio dictionary entries by id and answers per-language questions about them: which
 * descriptor applies to a language, what its status is, whether a given descriptor is newer, and
 * which speech ids have a local resource. Both constructors leave AudioResources non-null, and
 * empty for null input.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocalResourceDescriptors
{
    /// <summary>
    /// [Out]		Do not change
    /// id to textdata
    /// </summary>
    public readonly Dictionary<string, DictionaryElementData> AudioResources;

    // если list
    public LocalResourceDescriptors(System.Collections.Generic.List<DictionaryElementData> expressionData)
    {
        // Built from a list; Dictionary.Add throws ArgumentException if two elements share an _id.
        AudioResources = new Dictionary<string, DictionaryElementData>();

        if (expressionData == null)
        {
            Debug.Log("Create descriptor. Input expression null");
            return;
        }

        foreach (DictionaryElementData dataElement in expressionData)
        {
            AudioResources.Add(dataElement._id, dataElement);
        }
    }

    // если словарь
    [JsonConstructor]
    public LocalResourceDescriptors(Dictionary<string, DictionaryElementData> audioResources)
    {
        // Used by Newtonsoft.Json when deserializing; the input is copied into a new dictionary,
        // so later changes to the passed one do not reach AudioResources.
        if (audioResources == null)
        {
            AudioResources = new Dictionary<string, DictionaryElementData>();
            Debug.Log("Create descriptor. Input audioResources null");
            return;
        }

        AudioResources = new Dictionary<string, DictionaryElementData>(audioResources);
    }

    public string GetResourceStatus(string id, Language language)
    {
        LanguageDescriptor descriptor = FindLanguageDescriptor(id, language);

        if(descriptor == null)
        {
            // An unknown id or a missing language entry reports this text instead of a status.
            return "does not exists";
        }

        return descriptor.status;
    }

    public bool IsVersionOfGivenDescriptorNew(string id, Language language, LanguageDescriptor descriptor)
    {
        var localDescriptor = FindLanguageDescriptor(id, language);

        if (localDescriptor == null) return true;

        // True when there is no local copy, when the local version is lower (local 2, given 3), or
        // when the local entry is still marked "expecting".
        return localDescriptor.version < descriptor.version || localDescriptor.status == "expecting";
    }

    public List<string> GetLocalSpeechesList(Language language)
    {
        var resources = AudioResources;
        if (resources == null) return null;

        // Keeps the ids of speech entries whose descriptor for the language has a resource.
        return resources
            .Where(descriptors => descriptors.Value.TypeSpeech && descriptors.Value.GetDescriptorByLanguage(language).hasResource)
            .Select(descriptors => descriptors.Value._id)
            .ToList();
	}

    public List<string> GetLocalSpeechesList(Language language, IEnumerable<string> dlcs)
    {
        var resources = AudioResources;
        if (resources == null) return null;

        // Entries with no dlc are always listed; an entry tied to a dlc is listed only when that
        // name is in dlcs.
        return resources
            .Where(descriptors => descriptors.Value.TypeSpeech
                && descriptors.Value.GetDescriptorByLanguage(language).hasResource
                && (string.IsNullOrEmpty(descriptors.Value.dlc) || dlcs.Contains(descriptors.Value.dlc)))
            .Select(descriptors => descriptors.Value._id)
            .ToList();
    }

    public DictionaryElementData FindDescriptor(string id)
    {
        // Unknown ids return null rather than throwing.
        if(!AudioResources.ContainsKey(id))
        {
            return null;
        }

        return AudioResources[id];
    }

    public LanguageDescriptor FindLanguageDescriptor(string id, Language language)
    {
        var descriptor = FindDescriptor(id);

        if(descriptor != null)
        {
            return FindLanguageDescriptor(descriptor, language);
        }

        return null;
    }

    public LanguageDescriptor FindLanguageDescriptor(string id, Language language, out DictionaryElementData dictionaryElementData)
    {
        // The element is handed back even when its language entry turns out null; it is null only
        // for an unknown id.
        dictionaryElementData = FindDescriptor(id);

        if (dictionaryElementData != null)
        {
            return FindLanguageDescriptor(dictionaryElementData, language);
        }

        return null;
    }

    public LanguageDescriptor FindLanguageDescriptor(DictionaryElementData sameDescriptor, Language language)
    {
        // Maps each supported language to its field; any other value throws.
        switch (language)
        {
            case Language.Russian:
                return sameDescriptor.descriptors.Russian;
            case Language.English:
                return sameDescriptor.descriptors.English;
            case Language.French:
                return sameDescriptor.descriptors.French;
            case Language.Japanese:
                return sameDescriptor.descriptors.Japanese;
            case Language.Hirogana:
                return sameDescriptor.descriptors.Hirogana;
            case Language.German:
                return sameDescriptor.descriptors.German;
            case Language.Korean:
                return sameDescriptor.descriptors.Korean;
            case Language.Porto:
                return sameDescriptor.descriptors.Porto;
            default:
                throw new System.Exception("Unknown Language in descriptors");
        }
    }
}
