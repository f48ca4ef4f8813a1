/*
 * Task settings with a Newtonsoft JSON constructor, a copy constructor and an export through
 * Unity's JsonUtility.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;

[System.Serializable]
public class TaskData : SerializableData
{
    public List<string> speeches;
    public List<double> measurementBorders;
    public int lessonId;
    public string filterType;
    public bool reversed;
    public List<TaskBreakerData> breakers;

    public string GetJson()
    {
        // Uses Unity's JsonUtility, not Newtonsoft, so Newtonsoft attributes on the fields have no
        // effect on this output.
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// speeches, measurementBorders and breakers must be non-null, because ToList and the List copy
    /// constructor throw on null; lessonId, reversed, version and _id keep their defaults.
    /// </summary>
    [JsonConstructor]
    public TaskData(string type, string label, string[] speeches, string filterType, 
        List<double> measurementBorders, List<TaskBreakerData> breakers)
    {
        this.type = type;
        this.speeches = speeches.ToList();
        this.label = label;
        this.filterType = filterType;
        this.measurementBorders = new List<double>(measurementBorders);
        this.breakers = new List<TaskBreakerData>(breakers);
    }


    public TaskData(TaskData data)
    {
        speeches = data.speeches.ToList();
        lessonId = data.lessonId;
        filterType = data.filterType;
        reversed = data.reversed;
        measurementBorders = new List<double>(data.measurementBorders);
        // The list is new, but both instances share the same TaskBreakerData objects.
        breakers = new List<TaskBreakerData>(data.breakers);
        type = data.type;
        label = data.label;
        version = data.version;
        _id = data._id;
    }

    public override string ToString()
    {
        return "label: " + label + " filterType " + filterType;
    }
}
