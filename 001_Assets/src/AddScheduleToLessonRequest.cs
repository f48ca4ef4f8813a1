/*
 * Holds a schedule id, a time string and schedule options for Newtonsoft JSON, where the
 * JsonProperty attributes make the internal fields serialize.
 */
using Newtonsoft.Json;
using System;

[Serializable]
public class AddScheduleToLessonRequest
{
    
    [JsonProperty]
    internal long id;
    [JsonProperty]
    internal string time;
    [JsonProperty]
    internal ScheduleOptions options;

    public AddScheduleToLessonRequest(long scheduleId, string time, ScheduleOptions options)
    {
        this.id = scheduleId;
        this.time = time;
        this.options = options;
    }
    
}
