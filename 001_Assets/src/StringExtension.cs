/*
 * String helpers for enum parsing, whitespace and punctuation cleanup, word splitting, email
 * extraction and validation, marker-delimited cutting, slash-free Base64 and UI text measurement.
 * Email checks chain EmailRegex, the disallowed-character scan and a MailAddress round trip, and
 * GetEmails applies that chain to each regex match. The FindAllWord overloads strip punctuation
 * before splitting, InsertWordInTextAfterWord rebuilds its text from them, and the Filter helpers
 * all end in CutFromInsideSymbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtension
{
    private static char[] DISALLOWED_EMAIL_CHARS = { '!', '#', '$', '%', '&', '*', '+', '/', '\\', '=', '?', '^', '`', '\'',
                                                     '{', '|', '}', '~' };

    /// <summary>
    /// The pattern is unanchored, so IsMatch succeeds when any substring looks like an address.
    /// Letters cover Latin and the Cyrillic а-я range, and EmailRegex adds IgnoreCase.
    /// </summary>
    private const string EMAIL_REGEX_PATTERN =
        @"(?:[а-яa-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[а-яa-z0-9!#$%&'*+/=?^_`{|}~-]+)*|""(?:[\x01-\x08\x0b\x0c\x0e-\x1f\x21\x23-\x5b\x5d-\x7f]|\\[\x01-\x09\x0b\x0c\x0e-\x7f])*"")@(?:(?:[а-яa-z0-9](?:[а-яa-z0-9-]*[а-яa-z0-9])?\.)+[а-яa-z0-9](?:[а-яa-z0-9-]*[а-яa-z0-9])?|\[(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?|[а-яa-z0-9-]*[а-яa-z0-9]:(?:[\x01-\x08\x0b\x0c\x0e-\x1f\x21-\x5a\x53-\x7f]|\\[\x01-\x09\x0b\x0c\x0e-\x7f])+)\])";

    private const char REPLACEMENT_FOR_SLASH = '-';
    private const char SLASH = '/';
    private const char OPEN_STAPLE = '(';
    private const char CLOSING_STAPLE = ')';
    private const char HASH_TAG = '#';
    private const char STAR = '*';
    public const string ELLIPSIS = "...";
    #region Enums

    public static T ToEnum<T>(this string value) where T : struct
    {
        T result;
        // Parsing ignores case and also accepts numeric strings, so "red" or "0" can both yield a
        // value, while null or unknown text gives default(T).
        if (Enum.TryParse(value, true, out result) == false)
            return default;
        return result;
    }

    public static T ToEnum<T>(this string value, T defaultValue) where T : struct
    {
        T result;
        if (Enum.TryParse(value, true, out result) == false)
            return defaultValue;
        return result;
    }

    public static bool TryToEnum<T>(this string value, out T valueEnum) where T : struct
    {
        return Enum.TryParse(value, true, out valueEnum);
    }
    #endregion

    public static string GetLocalization(this string value)
    {
        return LanguageControl.languagecontrol.GetbyIndex(value);
    }

    public static string RemoveAllWhiteSpaces(this string str)
    {
        str = str.Replace("  ", string.Empty);
        // Only the plain space character is removed, so tabs, newlines and non-breaking spaces
        // stay.
        str = str.Trim().Replace(" ", string.Empty);

        return str;
    }

    public enum TrimOptions
    {
        /// <summary>
        /// These are used as plain switch cases, not flags: a combined Start | End falls to the
        /// default branch, which trims both ends like All.
        /// </summary>
        Start = 1,
        End = 2,
        All = 4
    }

    public static string TrimSpaces(this string str, TrimOptions options = TrimOptions.Start)
    {
        // Non-breaking spaces are trimmed along with plain spaces, but other whitespace such as
        // tabs is kept.
        var symbols = new[] { ' ', '\u00A0' };

        switch (options)
        {
            case TrimOptions.Start:
                return str.TrimStart(symbols);
            case TrimOptions.End:
                return str.TrimEnd(symbols);
            default:
                return str.Trim(symbols);
        }
    }

    public static Regex EmailRegex => new Regex(EMAIL_REGEX_PATTERN, RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static bool NoDisallowedCharsInEmail(string email)
    {
        for (int i = 0; i < email.Length; i++)
        {
            if (DISALLOWED_EMAIL_CHARS.Contains(email[i]))
                return false;
        }

        return true;
    }

    public static bool IsEmailValid(this string email)
    {
        if (EmailRegex.IsMatch(email) == false || NoDisallowedCharsInEmail(email) == false)
            return false;

        try
        {
            return new MailAddress(email).Address == email;
        }
        catch (Exception e)
        {
            // Unparsable input makes MailAddress throw; the exception is logged and the address is
            // reported invalid.
            Debug.LogError("Not valid mail: " + e);
            return false;
        }
    }

    public class EmailsFilter
    {
        public List<string> validMails;
        public List<string> invalidMails;
        public List<string> noMxMails;

        public EmailsFilter(List<string> emails, List<string> invalidMails, List<string> noMxMails)
        {
            validMails = emails;
            this.invalidMails = invalidMails;
            this.noMxMails = noMxMails;
        }

        public static EmailsFilter GetEmpty()
        {
            return new EmailsFilter(new List<string>(), new List<string>(), new List<string>());
        }
    }

    public static EmailsFilter GetEmails(this string str)
    {
        var matches = EmailRegex.Matches(str);

        List<string> validMails = new List<string>();
        List<string> invalidMails = new List<string>();

        foreach (Match match in matches)
        {
            Debug.Log("Get mail match: " + match.Value);
            if (match.Value.IsEmailValid())
            {
                validMails.Add(match.Value);
            }
            else
            {
                invalidMails.Add(match.Value);
            }
        }

        return new EmailsFilter(validMails.Distinct().ToList(),
                                new List<string>(str.Split(validMails.Union(invalidMails).Distinct().ToList().ToArray(), StringSplitOptions.None)).Distinct().ToList(),
                                invalidMails.Distinct().ToList());
    }

    public static bool CheckNonLatinOrDigitSymbols(this string str)
    {
        return !Regex.IsMatch(str, "^[a-zA-Z0-9,. -_?!]*$");
    }

    public static string RemoveChars(this string str, params char[] oldChar)
    {
        return string.Join("",
            str.ToCharArray().
                Where(
                    a => !oldChar.Contains(a))
                .ToArray());
    }

    public static string RemoveAllPunctuationMarks(this string str)
    {
        // Every character that is neither a word character nor whitespace is removed, so symbols
        // such as $ or + go as well as punctuation. Underscores stay because they count as word
        // characters.
        return Regex.Replace(str, @"[^\w\s]", "");
    }

    public static string RemoveAllPunctuationMarks(this string str, char[] availablePunctuation)
    {
        // Unlike the regex overload, only Unicode punctuation is removed, so symbols like $ or +
        // remain, and characters in availablePunctuation are kept too.
        return new string(str.Where(ch => !char.IsPunctuation(ch) || availablePunctuation.Contains(ch)).ToArray());
    }

    public static string RemoveMultiplyWhiteSpaces(this string str)
    {
        // Every whitespace run collapses to one space, so a tab plus a newline between two words
        // becomes a single space. The ends are not trimmed.
        return Regex.Replace(str.Replace("\n", " "), @"\s+", " ");
    }

    public static string ChangeAllSlashToBackSlash(this string str)
    {
        return str.Replace(@"\", "/");
    }

    public static string[] FindAllWord(this string str)
    {
        // Splitting happens only on the space character, so words separated by tabs or newlines
        // stay joined.
        return RemoveAllPunctuationMarks(str).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    public static string[] FindAllWord(this string str, char[] availablePunctuation)
    {
        return RemoveAllPunctuationMarks(str, availablePunctuation).
            Split(new[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);
    }

    public static List<string> FindAllWord(this string str, int charLengthMin, char[] availablePunctuation)
    {
        return RemoveAllPunctuationMarks(str, availablePunctuation).
            Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).
            Where(word => word.Length >= charLengthMin).ToList();
    }

    public static string InsertWordInTextAfterWord(this string str, string afterWord, string targetWord,
        StringComparison comparison = StringComparison.OrdinalIgnoreCase)
    {
        // The text is rebuilt from these words, so punctuation is lost and spacing normalised:
        // inserting "dear" after "hi" in "Hi, Bob!" gives "Hi dear Bob".
        List<string> words = FindAllWord(str).ToList();

        for (int i = 0; i < words.Count; i++)
        {
            if (string.Equals(words[i], afterWord, comparison))
            {
                words.Insert(i + 1, targetWord);
                break;
            }
        }

        // Aggregate throws InvalidOperationException when no words remain, as with empty or
        // punctuation-only input.
        return words.Aggregate((x, y) => x + " " + y);
    }

    /// <returns>Length of text(advance) in pixels</returns>
    public static int CalculateLengthOfText(this string message, UnityEngine.UI.Text inputText)
    {
        int totalLength = 0;

        Font myFont = inputText.font;
        foreach (var symbol in message.ToCharArray())
        {
            // Requesting the glyph at this size and style first lets GetCharacterInfo find it in a
            // dynamic font's texture. When the lookup fails, the default info adds an advance of
            // zero.
            myFont.RequestCharactersInTexture(symbol.ToString(), inputText.fontSize, inputText.fontStyle);
            myFont.GetCharacterInfo(symbol, out UnityEngine.CharacterInfo characterInfo, inputText.fontSize);
            totalLength += characterInfo.advance;
        }

        return totalLength;
    }

    public static bool Contains(this string source, string toCheck, StringComparison comparison)
    {
        // With a null source, the null-conditional yields null and null >= 0 is false, so the
        // result is false rather than an exception.
        return source?.IndexOf(toCheck, comparison) >= 0;
    }

    public static bool ContainsIgnoreCase(this string source, string toCheck)
    {
        return source.Contains(toCheck, StringComparison.OrdinalIgnoreCase);
    }

    public static string FirstCharToUpper(this string inputString)
    {
        if (inputString == null) throw new ArgumentNullException(nameof(inputString));
        if (inputString == "") throw new ArgumentException($"{nameof(inputString)} cannot be empty", nameof(inputString));

        return inputString.First().ToString().ToUpper() + inputString.Substring(1);
    }

    public static string ToFormatOnlyFirstUpper(this string inputString)
    {
        if (string.IsNullOrEmpty(inputString))
            return "";

        string result = char.ToUpper(inputString[0]).ToString();

        if (inputString.Length <= 1)
            return result;

        for (int i = 1; i < inputString.Length; i++)
        {
            // Every character after the first is lower-cased, so "hELLO wORLD" becomes "Hello
            // world".
            result += char.ToLower(inputString[i]);
        }

        return result;
    }

    public static void CopyToClipboard(this string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }

    public static System.IO.Stream GenerateStreamFromString(this string str)
    {
        System.IO.MemoryStream stream = new System.IO.MemoryStream();
        // The writer is not disposed because disposing a StreamWriter closes its stream, so the
        // caller owns the returned stream.
        System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);

        writer.Write(str);
        writer.Flush();
        stream.Position = 0;

        return stream;
    }

    public static string SafetyConvertToBase64(this string str)
    {
        // The result is standard Base64 with every '/' swapped for '-': "???" encodes to "Pz8/"
        // and is returned as "Pz8-", while '+' and '=' are kept.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(str)).Replace(SLASH, REPLACEMENT_FOR_SLASH);
    }

    public static string SafetyConvertFromBase64(this string text)
    {
        // Standard Base64 never contains '-', so restoring '/' gives back the exact encoding.
        // Malformed input makes FromBase64String throw FormatException.
        var originalStringBinary = text.Replace(REPLACEMENT_FOR_SLASH, SLASH);
        return Encoding.UTF8.GetString(Convert.FromBase64String(originalStringBinary));
    }

    public static string FilterStaples(this string text)
    {
        return text.CutFromInsideSymbols(OPEN_STAPLE, CLOSING_STAPLE);
    }

    public static string FilterHashTag(this string text)
    {
        return text.CutFromInsideSymbols(HASH_TAG, STAR);
    }

    /// <summary>
    /// The from and to markers and everything between them are removed, and markers do not nest, so
    /// "a(b(c)d)e" gives "ade".
    /// </summary>
    public static string CutFromInsideSymbols(this string text, char from, char to)
    {
        var anotherString = "";
        var charArray = text.ToCharArray();
        var addChar = false;
        foreach (var ch in charArray)
        {
            if (ch == from)
            {
                // An opening marker with no closing one drops the rest of the text.
                addChar = true;
                continue;
            }

            if (ch == to)
            {
                addChar = false;
                continue;
            }

            if (addChar == false)
            {
                anotherString += ch.ToString();
            }
        }
        return anotherString;
    }

    public static string FilterHashTagFromDictionary(this string text)
    {
        return text.GetLocalization().FilterHashTag();
    }

    public static List<int> AllIndexOf(this string text, string str,
        StringComparison comparisonType)
    {
        List<int> indexOfList = new List<int>();
        // Each search resumes one character after the previous hit, so overlapping matches count:
        // "aa" in "aaa" gives 0 and 1.
        for (int index = text.IndexOf(str, comparisonType); index != -1; index = text.IndexOf(str, index + 1, comparisonType))
        {
            indexOfList.Add(index);
        }

        return indexOfList;
    }

    public static string CutOffFromEndAndReplaceEllipsis(this string text, int countBeforeCut)
    {
        if (text.Length <= countBeforeCut)
        {
            return text;
        }

        // The result is exactly countBeforeCut characters including the ellipsis, so "HelloWorld"
        // with 8 becomes "Hello...". A countBeforeCut below three makes Substring throw.
        return text.Substring(0, countBeforeCut - ELLIPSIS.Length) + ELLIPSIS;
    }
}
