/*
 * Adds an original string to a key-value Pair and chooses whether original or value serves as the
 * speech link.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class OriginalPair : Pair {
    [JsonProperty] [SerializeField]
    protected string original;

    [JsonIgnore] public string Original => original;

    public OriginalPair(string key, string value, string original) :  base(key, value) {
        this.original = original;
    }

    public string GetSpeechLink() {
        if (!string.IsNullOrEmpty(original)) {
            // Returns original when the key has an extension or original lacks ".ogg"; for
            // example, an extensionless key with original "a.ogg" returns value.
            if (!string.IsNullOrEmpty(PictureRepository.GetExtension(key))
                || !original.Contains(".ogg")) {
                return original;
            }
        }
        return value;
    }
    
    [JsonConstructor]
    public OriginalPair(JToken jPair) :  base(jPair) {
        if (jPair == null) {
            original = "";
            return;
        }
        
        // A missing "original" token, or a null jPair, leaves original empty.
        original = jPair.Value<JToken>("original")?.ToObject<string>() ?? "";
    }
}
