/*
 * Builds a schedule entry from a JSON token into plain fields and converts its times to local
 * time. Also defines ScheduleOptions and a comparer that orders entries by position.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

public class ClassScheduleData
{
    internal long id;
    internal long classId;
    internal long lesson;
    internal ScheduleOptions options;
    internal int position;
    internal DateTime time;
    internal CardsAppLessonData content;
    internal string updated;
    internal int forks;

    public ClassScheduleData(JToken jScheduleResponseObj)
    {
        id = jScheduleResponseObj.Value<long>("id");
        classId = jScheduleResponseObj.Value<long>("classId");
        lesson = jScheduleResponseObj.Value<long>("lesson");
        updated = jScheduleResponseObj.Value<string>("updated");
        position = jScheduleResponseObj.Value<int>("position");
        forks = jScheduleResponseObj.Value<int>("forks");
        time = jScheduleResponseObj.Value<DateTime>("time").ToLocalTime();

        // content stays null when the token has no content object.
        if (jScheduleResponseObj.Value<JObject>("content") != null)
        {
            content = new CardsAppLessonData(jScheduleResponseObj.Value<JObject>("content"));
        }

        JObject jsonOptions = jScheduleResponseObj.Value<JObject>("options");
        // If options are missing, the parameterless constructor is used, so options is never null
        // after construction.
        options = jsonOptions != null ? new ScheduleOptions(jsonOptions) : new ScheduleOptions();
    }
}

[Serializable]
public class ScheduleOptions
{
    public DateTime EndTime;

    /// <summary>
    /// Used when the response has no options object, so EndTime still gets a value.
    /// </summary>
    public ScheduleOptions()
    {
        EndTime = TimeChecker.DateTimeForScheduleDefault;
    }

    public ScheduleOptions(JObject jOptionsObject)
    {
        EndTime = jOptionsObject.Value<DateTime>("EndTime").ToLocalTime();
    }
}

public class ClassScheduleDataComparator : IComparer<ClassScheduleData>
{
    /// <summary>
    /// Sorts ascending by position: positions 2 and 5 give -1, 5 and 2 give +1, and equal positions
    /// give 0.
    /// </summary>
    public int Compare(ClassScheduleData x, ClassScheduleData y)
    {
        if (x.position == y.position)
        {
            return 0;
        }
        else if (x.position <= y.position)
        {
            return -1;
        }
        else
        {
            return +1;
        }
    }
}
