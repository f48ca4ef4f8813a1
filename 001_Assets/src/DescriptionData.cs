/*
 * One description entry with its speech and border lists, a checked flag and a value, built either
 * by Json.NET or by copying another entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public class DescriptionData : SerializableData
{
#pragma warning disable
    [SerializeField]
    internal string description;
    [SerializeField]
    internal List<string> speeches;
    [SerializeField]
    internal List<string> borders;
    [SerializeField]
    internal bool isChecked;
    [SerializeField]
    internal string val;
#pragma warning restore


    /// <summary>
    /// Copies the two lists into new ones and also carries over the inherited label, type, id and
    /// version. The source's speeches and borders must not be null.
    /// </summary>
    public DescriptionData(DescriptionData copyFrom) : base()
    {
        description = copyFrom.description;
        speeches = new List<string>(copyFrom.speeches);
        borders = new List<string>(copyFrom.borders);
        isChecked = copyFrom.isChecked;
        val = copyFrom.val;

        label = copyFrom.label;
        SetType(copyFrom.type);
        _id = copyFrom._id;
        version = copyFrom.version;
    }

    /// <summary>
    /// Takes only the five own fields and keeps the given lists as they are, without copying.
    /// Json.NET fills the public inherited fields from matching JSON members after construction.
    /// </summary>
    [JsonConstructor]
    public DescriptionData(string description, List<string> speeches, List<string> borders, bool isChecked, string val)
    {
        this.description = description;
        this.speeches = speeches;
        this.borders = borders;
        this.isChecked = isChecked;
        this.val = val;
    }
    
}
