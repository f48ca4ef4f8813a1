/*
 * Keeps the active language and three string tables keyed by label id, and answers text lookups
 * from them. The localized and English tables are filled from SoundResourceLoader's
 * AudioResources, and the custom table from SettingsController's custom texts.
 * SetLanguageAndRebuildDictionaries is the usual entry point: it sets the language and raises
 * LanguageSet, then rebuilds the tables. BuildDictionary must run before CustomTextsInit, because
 * it clears the English table that AddCustom also writes to. A missing id gives KEY_NOT_FOUND
 * instead of an exception. Other code reaches the object through the static languagecontrol, which
 * Init assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class LanguageControl : MonoBehaviour
{

    /// <summary>
    /// Starts with a no-op handler, so SetLanguage can call Invoke even when nothing has
    /// subscribed.
    /// </summary>
    public static event Action<Language> LanguageSet = (Language a) => { };

    /// <summary>
    /// Holds the last instance whose Init ran; Awake decides whether a new component takes over or
    /// is destroyed.
    /// </summary>
    public static LanguageControl languagecontrol { get; private set; }
    [SerializeField] private Language language;
    [SerializeField] private TextAsset languageIdentifierXML;

    /// <summary>
    /// Labels in the current language, keyed by each resource's _id.
    /// </summary>
    readonly Dictionary<string, string> dictionary = new Dictionary<string, string>();
    readonly Dictionary<string, string> customDictionary = new Dictionary<string, string>();
    /// <summary>
    /// English labels, plus every custom text added through AddCustom.
    /// </summary>
    readonly Dictionary<string, string> englishDictionary = new Dictionary<string, string>();

    public Language Language => language;

    public const string KEY_NOT_FOUND = "key not found";

    readonly private string[] NTEXTCAT_LANG = new string[] { RUSSIAN_ISO639, ENGLISH_ISO639, FRANCE_ISO639 };
    private const string RUSSIAN_ISO639 = "rus";
    private const string ENGLISH_ISO639 = "eng";
    private const string FRANCE_ISO639 = "fra";

    #region language Conversion

    /// <summary>
    /// For example, Language.English gives "english".
    /// </summary>
    public static string LanguageToString(Language language)
    {
        return language.ToString().ToLower();
    }

    /// <summary>
    /// Parsing ignores case, so "english" and "ENGLISH" both give Language.English; a name that is
    /// not in Language makes Enum.Parse throw.
    /// </summary>
    public static Language StringToLanguage(string language)
    {
        return (Language)Enum.Parse(typeof(Language), language, true);
    }

    #endregion
    /// <summary>
    /// Ignores the text and returns the current language.
    /// </summary>
    public Language GetTextLanguage(string text)
    {
        return language;
    }

    /// <summary>
    /// cards_app and cards_app_school share one label. Products without a case fall back to
    /// ToStringEnum.
    /// </summary>
    public string ConvertStatisticsProduct(StatisticsProduct product)
    {

        switch (product)
        {
            case StatisticsProduct.cards_app:
                return GetbyIndex("authorization_label_104");
            case StatisticsProduct.cards_app_school:
                return GetbyIndex("authorization_label_104");
            case StatisticsProduct.logopedia:
                return GetbyIndex("authorization_label_105");
        }

        return product.ToStringEnum();
    }
    /// <summary>
    /// If the string does not parse as a StatisticsProduct, it is returned unchanged.
    /// </summary>
    public string ConvertStatisticsProduct(string product)
    {
        if(product.TryToEnum(out StatisticsProduct statisticsProduct))
        {
            return ConvertStatisticsProduct(statisticsProduct);
        }
        return product;
    }
    
    /// <summary>
    /// The English table is cleared by BuildDictionary and then refilled by CustomTextsInit, so
    /// swapping these two calls would drop the custom English entries.
    /// </summary>
    public void SetLanguageAndRebuildDictionaries(Language language)
    {
        SetLanguage(language);
        BuildDictionary();
        CustomTextsInit();
    }

    /// <summary>
    /// Subscribers run before any table is rebuilt, so during SetLanguageAndRebuildDictionaries a
    /// handler that calls GetbyIndex still gets labels in the old language.
    /// </summary>
    public void SetLanguage(Language language)
    {
        this.language = language;
        LanguageSet.Invoke(language);
    }

    public bool ContainsInDictionary(string id)
    {
        return dictionary.ContainsKey(id);
    }

    public string GetbyIndex(string index)
    {
        if (!dictionary.ContainsKey(index))
        {
            return KEY_NOT_FOUND;
        }
        return dictionary[index];
    }

    public string GetCustomByIndex(string index)
    {
        if (!customDictionary.ContainsKey(index))
        {
            return KEY_NOT_FOUND;
        }
        return customDictionary[index];
    }

    public string GetEnglish(string index)
    {
        if (!englishDictionary.ContainsKey(index))
        {
            return KEY_NOT_FOUND;
        }
        return englishDictionary[index];
    }

    /// <summary>
    /// Reads the character field straight from the loaded audio resources, not from any table held
    /// here.
    /// </summary>
    public string GetCharacter(string index)
    {
        if (!SoundResourceLoader.Instance.SoundDescriptors.AudioResources.ContainsKey(index))
        {
            return KEY_NOT_FOUND;
        }
        return SoundResourceLoader.Instance.SoundDescriptors.AudioResources[index].character;
    }

    /// <summary>
    /// The first instance always initializes. A later one is destroyed unless
    /// PreloaderContent.outOfAccount is set; in that case it initializes and replaces the static
    /// reference.
    /// </summary>
    private void Awake()
    {
        if (languagecontrol == null)
        {
            Init();
        } 
        else if(!PreloaderContent.outOfAccount)
        {
            Destroy(gameObject);
        }
        else
        {
            Init();
        }

    }

    public void ManualAwake()
    {
        Awake();
    }

    public void Init()
    {
        // The assignment has no condition, so whichever instance ran Init last wins.
        languagecontrol = this;

        try
        {
            using (languageIdentifierXML.text.GenerateStreamFromString())
            {
            }
        }
        catch
        {
            Debug.Log("languageIdentifierXML empty");
        }
    }

    /// <summary>
    /// Both tables are cleared first. If the descriptors are missing, they stay empty and every
    /// lookup returns KEY_NOT_FOUND. Two resources with the same _id make Add throw.
    /// </summary>
    public void BuildDictionary()
    {
        dictionary.Clear();
        englishDictionary.Clear();
        if (SoundResourceLoader.Instance.SoundDescriptors == null)
        {
            Debug.LogError("Dictionary not found");
            return;
        }
        foreach (var elementData in SoundResourceLoader.Instance.SoundDescriptors.AudioResources.Values)
        {
            dictionary.Add(elementData._id, elementData.GetLabelByLanguage(language));
            englishDictionary.Add(elementData._id, elementData.GetLabelByLanguage(Language.English));
        }
    }

    public string Culture
    { 
        get
        {
            // Any language without a case, English included, maps to "en-US".
            switch (language)
            {
                case Language.French:
                    return "fr-FR";
                case Language.German:
                    return "de-DE";
                case Language.Japanese:
                    return "ja-JP";
                case Language.Russian:
                    return "ru-RU";
                case Language.Porto:
                    return "pt-PT";
                default:
                    return "en-US";
            }
        }    
    }

    /// <summary>
    /// Falls back to English when the available-language list is null or empty.
    /// </summary>
    public Language GetFirstLanguage()
    {
        if (VersionController.Instance.availableLanguages != null && VersionController.Instance.availableLanguages.Length > 0)
        {
            return VersionController.Instance.availableLanguages[0];
        }
        return Language.English;
    }
    public void CustomTextsInit()
    {
        // Only the custom table is cleared here; custom entries in the English table stay until
        // BuildDictionary clears it.
        customDictionary.Clear();
        AddCustom(SettingsController.Instance.GetCustomTexts());
    }

    public void AddCustom(List<CustomExpressionData> customData)
    {
        foreach (var customExpressionData in customData)
        {
            AddCustom(customExpressionData);
        }
    }

    public void AddCustom(CustomExpressionData customData)
    {
        // Indexer assignment means a repeated _id overwrites the earlier label instead of
        // throwing, and it also replaces the English label for that id.
        customDictionary[customData._id] = customData.label;
        englishDictionary[customData._id] = customData.label;
    }
}
