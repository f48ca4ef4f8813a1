/*
 * Asset of flags that choose which characters FilterTextService keeps and whether only the first
 * letter is uppercase.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FilterTextConfig", menuName = "Main/Configs/FilterTextConfig")]
public class FilterTextConfig : ScriptableObject
{
    public bool AllowSpaces;
    public bool AllowDigit;
    public bool AllowPunctuation;
    public bool OnlyFirstLetterUpper;
    public AllowLocaleName[] AllowLocales;
    public string AllowCustomSymbols;
    /// <summary>
    /// Runtime instance allowing Russian and English letters, digits and spaces; punctuation and
    /// first-letter casing stay off, and no custom symbols are set.
    /// </summary>
    public static FilterTextConfig Default()
    {
        var config = CreateInstance<FilterTextConfig>();
        config.AllowDigit = true;
        config.AllowSpaces = true;
        config.AllowLocales = new AllowLocaleName[] { AllowLocaleName.Russian, AllowLocaleName.English };

        return config;
    }
}
