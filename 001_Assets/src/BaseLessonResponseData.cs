using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// What the server tells about a stored lesson besides its content: id, author, school, the time
/// of the last update, whether it is personal, the lesson it was copied from, the number of copies
/// and views, and when a moderator last checked it (TimeChecker.customDateTime when never).
/// </summary>
[Serializable]
public class BaseLessonResponseData
{
    public long id;
    public string author;
    public string school;
    public string updated;
    public bool personal;
    public string origin;
    public int forks;
    public int views;
    public DateTime checkedTime;

    public BaseLessonResponseData()
    {
    }

    /// <summary>
    /// Missing strings stay null, missing numbers are 0 and a missing checkedTime is
    /// TimeChecker.customDateTime.
    /// </summary>
    public BaseLessonResponseData(JToken jResponseObj)
    {
        id = jResponseObj.Value<long?>("id") ?? 0;
        author = jResponseObj.Value<string>("author");
        school = jResponseObj.Value<string>("school");
        updated = jResponseObj.Value<string>("updated");
        personal = jResponseObj.Value<bool?>("personal") ?? false;
        origin = jResponseObj.Value<string>("origin");
        forks = jResponseObj.Value<int?>("forks") ?? 0;
        views = jResponseObj.Value<int?>("views") ?? 0;
        checkedTime = jResponseObj.Value<DateTime?>("checkedTime") ?? TimeChecker.customDateTime;
    }
}
