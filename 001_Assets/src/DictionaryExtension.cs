/*
 * Copies the pairs into a new dictionary after ordering them by a fresh random number per pair,
 * leaving the source unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class DictionaryExtension {
    public static Dictionary<M, T> Shuffle<M,T>(this IDictionary<M,T> dictionary) {
        var random = new System.Random();
        return dictionary
                .OrderBy(x => random.Next())
                    .ToDictionary(item => item.Key, item => item.Value);
    }
}
