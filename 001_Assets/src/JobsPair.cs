/*
 * Extends OriginalPair with an integer jobs count, serialized by Json.NET and Unity through its
 * protected field.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class JobsPair : OriginalPair {
    [JsonProperty] [SerializeField]
    protected int jobs = 0;

    [JsonIgnore] public int Jobs => jobs;

    public JobsPair(string key, string value, int jobs, string original) :  base(key, value, original) {
        this.jobs = jobs;
    }
}
