using System.Text.RegularExpressions;
using System.Linq;

public class FilterTextService
{
    private FilterTextConfig config;
    private string regexPattern;
    private const string ESCAPE_SEQUENCE = "\\-]";

    public FilterTextService(FilterTextConfig config)
    {
        this.config = config;
        this.regexPattern = GenerateRegexPattern();
    }

    /// <summary>
    /// Builds a negated character class of everything allowed, so the regex matches the disallowed
    /// characters to strip.
    /// </summary>
    private string GenerateRegexPattern()
    {
        var acceptPattern = "";

        if (config.AllowLocales.Any(locale => locale == AllowLocaleName.Russian))
        {
            acceptPattern += "а-яА-ЯёЁ";
        }
        if (config.AllowLocales.Any(locale => locale == AllowLocaleName.English))
        {
            acceptPattern += "a-zA-Z";
        }
        if (config.AllowDigit)
        {
            acceptPattern += "\\d";
        }
        if (config.AllowPunctuation)
        {
            // Escapes backslash, hyphen and closing bracket so that all ASCII punctuation stays
            // literal inside the class.
            acceptPattern += "\\\\!\"#$%&'()*+,\\-./:;<=>?@[\\]^_`{|}~";
        }
        if (config.AllowSpaces)
        {
            acceptPattern += "\\s";
        }

        acceptPattern += string.IsNullOrEmpty(config.AllowCustomSymbols) ? "" : PerformCharacterEscaping(config.AllowCustomSymbols);

        // The class matches each disallowed character anywhere in the text, so all of them are
        // removed, whether typed at any caret position or pasted.
        return "[^" + acceptPattern + "]";
    }

    /// <summary>
    /// Only '\', '-' and ']' are escaped, since inside a character class those would start an escape,
    /// make a range or close the class; other symbols pass through as typed.
    /// </summary>
    private string PerformCharacterEscaping(string pattern)
    {
        string result = "";

        foreach (var c in pattern)
        {
            result += ESCAPE_SEQUENCE.Contains(c) ? $"\\{c}" : $"{c}";
        }

        return result;
    }

    public string Filter(string text)
    {
        var filtered = Regex.Replace(text, this.regexPattern, "");
        if (config.OnlyFirstLetterUpper)
        {
            filtered = filtered.ToFormatOnlyFirstUpper();
        }

        // Casing runs before whitespace collapsing and leading trim, so the final text never
        // starts with whitespace.
        return filtered.RemoveMultiplyWhiteSpaces().TrimSpaces(StringExtension.TrimOptions.Start);
    }
}
