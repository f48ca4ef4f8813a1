/*
 * Parses a pupils' schedule JSON response: the status fields and, only when value is "ok", one
 * ScheduleResponseData per element of the data array. Each entry is one scheduled lesson for one
 * student, with its settings and completion history. Equals and GetHashCode both treat the
 * classId, lesson and student triple as the entry's identity. RelevantLessonData wraps one entry
 * with a relevance flag that starts false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class SchedulePupilsResponse : BaseResponse
{
    public ScheduleResponseData[] data;

    public SchedulePupilsResponse()
    {
    }

    public SchedulePupilsResponse(JObject jScheduleResponseObj)
    {
        value = jScheduleResponseObj.Value<string>("value");
        details = jScheduleResponseObj.Value<string>("details");
        delay = jScheduleResponseObj.Value<int>("delay");
        // Any other value leaves data null, so readers must check for null before use.
        data = value == "ok" ? ParseScheduleArray(jScheduleResponseObj.Value<JArray>("data")) : null;
    }

    private ScheduleResponseData[] ParseScheduleArray(JArray jScheduleArray)
    {
        return jScheduleArray.Select(lesson => new ScheduleResponseData(lesson)).ToArray();
    }
}

public class ScheduleResponseData
{
    public readonly long classId;
    public readonly long lesson;
    public readonly long student;
    public DateTime time;
    public string name;
    public string label;
    public string class_name;
    public bool completed;
    public ScheduleOptions settings;
    public List<ResultsWithTime> completions;

    public override int GetHashCode()
    {
        // XOR of the three ids keeps the hash consistent with Equals. Unequal entries can still
        // share a hash, for example when two ids are swapped between classId and lesson.
        return classId.GetHashCode() ^ lesson.GetHashCode() ^ student.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        ScheduleResponseData sch = obj as ScheduleResponseData;
        return sch != null && sch.classId == classId && sch.lesson == lesson && sch.student == student;
    }

    public ScheduleResponseData(JToken jScheduleResponseObj)
    {
        student = jScheduleResponseObj.Value<long>("student");
        classId = jScheduleResponseObj.Value<long>("classId");
        lesson = jScheduleResponseObj.Value<long>("lesson");
        name = jScheduleResponseObj.Value<string>("name");
        label = jScheduleResponseObj.Value<string>("label");
        class_name = jScheduleResponseObj.Value<string>("class_name");
        time = jScheduleResponseObj.Value<DateTime>("time");

        var jSettings = jScheduleResponseObj.Value<JObject>("settings");
        // A missing settings object yields a default ScheduleOptions, so settings is not null
        // after parsing.
        settings = jSettings != null ? new ScheduleOptions(jSettings) : new ScheduleOptions();

        // An explicit JSON null for completed reads as not completed.
        if (jScheduleResponseObj.Value<JToken>("completed").Type != JTokenType.Null)
        {
            completed = jScheduleResponseObj.Value<bool>("completed");
        }
        else
        {
            completed = false;
        }
        // Earlier records come before later ones, and AddNewCompletions appends, so readers take
        // Last() as the newest completion.
        completions = PupilResultData.ParseResults(jScheduleResponseObj.Value<JArray>("completions")).ToList();
    }

    public void UpdateTime(string newTime)
    {
        Debug.Log("Update schedule time: " + lesson + " class: " + class_name + " newTime: " + newTime);
        try
        {
            // The "O" format expects the round-trip ISO 8601 form. On a parse failure the error is
            // logged and time keeps its previous value.
            time = DateTime.ParseExact(newTime, "O", System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error in parse new time for lesson: " + ex.ToString());
        }
    }

    public void AddNewCompletions(List<LessonPlayerController.PassedElementData> elementsResults, bool partial)
    {
        if (completions == null)
        {
            completions = new List<ResultsWithTime>();
        }
        // Each call appends a record stamped with the last server time. Earlier records are never
        // replaced.
        completions.Add(new ResultsWithTime(TimeChecker.LastTimeFromServerWithTicks, partial, elementsResults));
    }
}



public class RelevantLessonData
{
    ScheduleResponseData data;
    bool relevantLesson;

    public ScheduleResponseData Data { get { return data; } }
    public bool RelevantLesson { get { return relevantLesson; } }

    public RelevantLessonData(ScheduleResponseData data)
    {
        this.data = data;
        SetRelevantLesson(false);
    }

    public void SetRelevantLesson(bool relevant)
    {
        relevantLesson = relevant;
    }
}
