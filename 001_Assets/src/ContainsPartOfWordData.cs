/*
 * Base for data whose speech phrases can be searched by word beginnings. Subclasses supply
 * PhrasesBySpeechId. WordsListInSpeech splits those phrases with MIN_WORD_LENGTH and the allowed
 * punctuation, lowercases and de-duplicates the words, and caches them. AnyWordStartByPartOfWord
 * matches a search's word parts against that cache. FindAllWordInSearchRequest splits a search
 * string and folds a short word into a preceding merge word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public abstract class ContainsPartOfWordData : SerializableData
{
    protected List<string> wordsListInSpeech;

    [JsonIgnore]
    public List<string> WordsListInSpeech
    {
        get
        {
            if (wordsListInSpeech is null)
                wordsListInSpeech = new List<string>();

            // The list is filled under a lock on itself, so concurrent first reads don't both add
            // words. An empty result is rebuilt on every read, because a count of zero is the
            // refill signal.
            lock (wordsListInSpeech)
            {
                // Duplicates are removed after lowercasing, so "Cat" and "cat" give one entry.
                if (wordsListInSpeech.Count == 0)
                    wordsListInSpeech.AddRange(PhrasesBySpeechId.SelectMany(FindAllWord, (phrase, word) => word.ToLower()).Distinct());
                return wordsListInSpeech;
            }
        }
    }

    [JsonIgnore]
    public abstract List<string> PhrasesBySpeechId { get; }

    /// <summary>
    /// True only when each part can be paired with a different word. Each part consumes the first
    /// unused word it starts, ignoring case, and the consumed count must equal the number of parts.
    /// Example: with words [cat, car], parts [ca, ca] give true, while [ca, ca, ca] consume two
    /// words and give false. An empty parts list gives true.
    /// </summary>
    public bool AnyWordStartByPartOfWord(List<string> partsOfWord)
    {
        // Works on a copy, so consumed words are dropped without changing the cached list.
        var wordsList = new List<string>(WordsListInSpeech);
        var allCount = wordsList.Count;
        foreach (var wordBeginning in partsOfWord)
        {
            for (var i = 0; i < wordsList.Count; i++)
            {
                if (wordsList[i].StartsWith(wordBeginning, StringComparison.OrdinalIgnoreCase))
                {
                    wordsList.RemoveAt(i);
                    break;
                }
            }
        }

        return allCount - wordsList.Count == partsOfWord.Count;
    }

    public static readonly string[] LOGOPEDIA_WORDS_TO_MERGE_PREPOSITIONS = { "Звук", "звук" };
    protected const int MIN_WORD_LENGTH = 3;
    protected static readonly char[] availablePunctuation = new char[] { '[', ']', '_' };

    public static List<string> FindAllWord(string str)
    {
        return StringExtension.FindAllWord(str, MIN_WORD_LENGTH, availablePunctuation);
    }

    /// <summary>
    /// Words shorter than MIN_WORD_LENGTH are dropped unless they follow a merge word, which
    /// absorbs them with an underscore. For example, "звук" then "р" becomes "звук_р". A short word
    /// at the start is dropped. After one merge, a further short word is dropped too, since
    /// "звук_р" is not in the merge list.
    /// </summary>
    public static List<string> FindAllWordInSearchRequest(string request, string[] wordsToMergePrepositions)
    {
        List<string> allWordsList = new List<string>();
        foreach (string foundWord in StringExtension.FindAllWord(request, availablePunctuation))
        {
            if (foundWord.Length < MIN_WORD_LENGTH)
            {
                if (allWordsList.Count > 0)
                {
                    string previousWord = allWordsList[allWordsList.Count - 1];
                    if (wordsToMergePrepositions.Contains(previousWord))
                        allWordsList[allWordsList.Count - 1] = string.Concat(previousWord, "_", foundWord);

                }
            }
            else
            {
                allWordsList.Add(foundWord);
            }

        }

        return allWordsList;
    }

}
