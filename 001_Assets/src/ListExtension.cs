/*
 * Generic list helpers for random selection, reordering, searching and repeating elements; most
 * work on the list in place, while the filtered random pick and MultiplySequence build new lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

public static class ListExtension {
    /// <summary>
    /// Any out-of-range index makes the swap a silent no-op instead of throwing.
    /// </summary>
    public static void SwapElements<T>(this List<T> list, int index1, int index2) {
        if (index1 < 0 || index1 >= list.Count || index2 < 0 || index2 >= list.Count)
            return;

        (list[index1], list[index2]) = (list[index2], list[index1]);
    }

    /// <summary>
    /// Uses Unity's random generator, whose int upper bound is exclusive, so every index from 0 to
    /// Count-1 can be picked; null or empty gives default(T).
    /// </summary>
    public static T GetRandomElement<T>(this List<T> list) {
        if (list == null || list.Count == 0)
            return default(T);

        var randomIndex = UnityEngine.Random.Range(0, list.Count);
        return list[randomIndex];
    }

    /// <summary>
    /// Draws without replacement from a copy until an element satisfies the predicate; if none
    /// matches, the last element tried is returned even though it failed the predicate.
    /// </summary>
    public static T GetRandomElement<T>(this List<T> list, Predicate<T> predicate) {
        if (list == null || list.Count == 0) {
            return default(T);
        }

        var copy = list.ToList();
        var element = default(T);
        while (copy.Count > 0) {
            element = copy.GetRandomElement();
            copy.Remove(element);
           
            if (predicate(element)) {
                return element;
            }
        }

        return element;
    }

    /// <summary>
    /// Fisher–Yates shuffle in place with a new System.Random per call; for 3 items, slot 2 swaps
    /// with a random index 0..2, then slot 1 with 0..1.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list) {
        var count = list.Count;
        var random = new Random();
        while (count > 1) {
            var next = random.Next(0, count) % count;
            count--;
            (list[count], list[next]) = (list[next], list[count]);
        }

    }

    /// <summary>
    /// Maps each element to its index or -1, then drops the -1s; e.g. [a,b,a] matching a gives
    /// [0,2].
    /// </summary>
    public static int[] FindAllIndex<T>(this List<T> list, Predicate<T> match) {
        return list.Select((value, index) =>
            match(value) ? index : -1).Where(index => index != -1).ToArray();
    }

    /// <summary>
    /// Matches by invariant-culture, case-insensitive equality.
    /// </summary>
    public static bool ContainsIgnoreCase (this List<string> list, string inputString) {
        return list.Any(str => str.Equals (inputString, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Tries every start from 0 to Count minus subsequence Count, e.g. lengths 5 and 2 check starts
    /// 0..3; an empty subsequence always matches.
    /// </summary>
    public static bool ContainsSubsequence<T>(this List<T> sequence, List<T> subsequence) {
        if (sequence.Count < subsequence.Count)
            return false;

        return Enumerable.Range(0, sequence.Count - subsequence.Count + 1)
            .Any(n => sequence.Skip(n)
                .Take(subsequence.Count).SequenceEqual(subsequence));
    }

    public static void ReWrite<T>(this List<T> list, IEnumerable<T> values) {
        list.Clear();
        list.AddRange(values);
    }

    /// <summary>
    /// Appends repetitions-1 copies of each original element after the existing ones, so [a,b] with
    /// 3 becomes [a,b,a,a,b,b]; values below 2 leave the list unchanged.
    /// </summary>
    public static void MultiplyEachElement<T>(this List<T> list, int repetitions) {
        if (repetitions < 2)
            return;
        
        repetitions--;
        int countBeforeAddingElements = list.Count;
        for (int i = 0; i < countBeforeAddingElements; i++) {
            for(int j = 0; j < repetitions; j++)
                list.Add(list[i]);
        }
    }

    /// <summary>
    /// Below 2 returns the same list instance, otherwise a new list such as [a,b,a,b] for [a,b]
    /// with 2.
    /// </summary>
    public static List<T> MultiplySequence<T>(this List<T> list, int repetitions) {
        if (repetitions < 2)
            return list;

        List<T> result = new List<T>();
        for (int i = 0; i < repetitions; i++)
            list.ForEach(element => result.Add(element));
        return result;
    }
}
