/*
 * Parses a class schedule JSON response into its status fields and, only when value is "ok", one
 * ClassScheduleData per element of the data array. Any other value leaves data null.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ScheduleResponse : BaseResponse
{
    public ClassScheduleData[] data;

    public ScheduleResponse(JObject jScheduleResponseObj)
    {
        value = jScheduleResponseObj.Value<string>("value");
        details = jScheduleResponseObj.Value<string>("details");
        delay = jScheduleResponseObj.Value<int>("delay");
        data = value == "ok" ? ParseClassScheduleData(jScheduleResponseObj.Value<JArray>("data")) : null;
    }

    private ClassScheduleData[] ParseClassScheduleData(JArray jScheduleArray)
    {
        return jScheduleArray.Select(lesson => new ClassScheduleData(lesson)).ToArray();
    }
}
