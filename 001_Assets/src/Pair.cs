/*
 * A string key/value pair that both Unity serialization and Newtonsoft JSON can store. Equality
 * and hashing use the key only, so two pairs with the same key count as one in sets and as
 * dictionary keys, whatever their values.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;

[Serializable]
public class Pair
{
    [field: SerializeField] [JsonProperty] protected string key;
    [field: SerializeField] [JsonProperty] protected string value;

    [JsonIgnore]
    public string Key => key;
    [JsonIgnore]
    public string Value => value;

    public Pair(string key, string value)
    {
        this.key = key;
        this.value = value;
    }

    /// <summary>
    /// A null token, or a missing or null "key" or "value" field, becomes "", so pairs read from
    /// JSON never hold null.
    /// </summary>
    [JsonConstructor]
    public Pair(JToken jPair)
    {
        if(jPair == null)
        {
            key = "";
            value = "";
            return;
        }

        key = jPair.Value<JToken>("key")?.ToObject<string>() ?? "";
        value = jPair.Value<JToken>("value")?.ToObject<string>() ?? "";
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;

        var pair = obj as Pair;
        
        if (pair == null) return false;

        return key == pair.key;

    }

    public override int GetHashCode()
    {
        // If the string constructor was given a null key, this throws a NullReferenceException.
        return key.GetHashCode();
    }

    /// <summary>
    /// Changing the value leaves equality and the hash code unchanged.
    /// </summary>
    public void SetValue(string value)
    {
        this.value = value;
    }
}
