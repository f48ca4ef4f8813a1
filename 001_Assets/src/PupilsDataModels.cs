/*
 * Turns server JSON into pupil result models. A response wrapper holds an array of records, one
 * per pupil and lesson, and each record holds a list of timed results. Every JSON constructor
 * reads its fields by name from Newtonsoft tokens. Parsing runs top-down, with each level passing
 * its sub-array to the next type's static parser. PupilWithOneResultData pairs one timed result
 * with display names and keeps its own copy of that result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class ResultsPupilResponse : BaseResponse
{
    public PupilResultData[] data;

    public ResultsPupilResponse(JObject jResultsResponseObj)
    {
        value = jResultsResponseObj.Value<string>("value");
        details = jResultsResponseObj.Value<string>("details");
        delay = jResultsResponseObj.Value<int>("delay");
        // The data array is parsed only when value is "ok". For any other status data stays null,
        // so callers must check value before reading data.
        data = value == "ok"? ParseResults(jResultsResponseObj.Value<JArray>("data")) : null;
    }
    
    private PupilResultData[] ParseResults(JArray jResultsArray)
    {
        return jResultsArray.Select(result => new PupilResultData(result)).ToArray();
    }
}

[Serializable]
public class PupilResultBase
{
    public long student;
    public long lesson;
    
    public string name;
}

[Serializable]
public class PupilResultData :  PupilResultBase
{
    public DateTime time;
    public ResultsWithTime[] results;
    
    public PupilResultData(JToken jResultObj)
    {
        student = jResultObj.Value<long>("student");
        lesson = jResultObj.Value<long>("lesson");
        name = jResultObj.Value<string>("name");
        time = jResultObj.Value<DateTime>("time");
        results = ParseResults(jResultObj.Value<JArray>("results"));
    }

    /// <summary>
    /// This is public and static so other code can parse a bare results array without building a
    /// whole record. Each token becomes one ResultsWithTime.
    /// </summary>
    public static ResultsWithTime[] ParseResults(JArray jResultsArray)
    {
        return jResultsArray.Select(result => new ResultsWithTime(result)).ToArray();
    }
    
}

[Serializable]
public class PupilWithOneResultData : PupilResultBase
{
    public ResultsWithTime result;
    public string pupilName;
    public string lessonName;

    /// <summary>
    /// The result is copied through the copy constructor, so this object gets its own
    /// elementResults list, though the element objects themselves are shared.
    /// </summary>
    public PupilWithOneResultData(long student, long lesson, string name, ResultsWithTime result, string pupilName, string lessonName)
    {
        this.student = student;
        this.lesson = lesson;
        this.name = name;
        this.lessonName = lessonName;
        this.result = new ResultsWithTime(result);
        this.pupilName = pupilName;
    }
}

[Serializable]
public class ResultsWithTime
{
    public DateTime time;
    public bool partial;
    public List<LessonPlayerController.PassedElementData> elementResults;

    public ResultsWithTime(DateTime time, bool partial, List<LessonPlayerController.PassedElementData> results)
    {
        this.time = time;
        this.partial = partial;
        // A new list is built from the argument, so later adds or removes on the caller's list
        // leave this result unchanged.
        elementResults = new List<LessonPlayerController.PassedElementData>(results);
    }
   
    [JsonConstructor]
    public ResultsWithTime(JToken jResultObj)
    {
        time = jResultObj.Value<DateTime>("time");
        partial = jResultObj.Value<bool>("partial");
        // elementResults is filled only when the field exists and is not JSON null. Otherwise it
        // stays null, and ResultPupilGUI then shows no result text.
        if (jResultObj.Value<JArray>("elementResults") != null &&
            jResultObj.Value<JArray>("elementResults").Type != JTokenType.Null)
        {
            elementResults = ParseCompletes(jResultObj.Value<JArray>("elementResults"));
        }
    }

    public static List<LessonPlayerController.PassedElementData> ParseCompletes(JArray jCompletes)
    {
        return jCompletes.Select(result => new LessonPlayerController.PassedElementData(result)).ToList();
    }

    public ResultsWithTime(ResultsWithTime resultsWithTime)
    {
        time = resultsWithTime.time;
        partial = resultsWithTime.partial;
        // A null list stays null rather than becoming empty, so the "no element results" state
        // survives the copy.
        elementResults = resultsWithTime.elementResults != null
            ? new List<LessonPlayerController.PassedElementData>(resultsWithTime.elementResults)
            : null;
    }
}
