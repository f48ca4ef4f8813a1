/*
 * Timing settings for a task breaker, with a default factory keyed by scene and a validity check.
 */
using UnityEngine;

using Newtonsoft.Json;

[System.Serializable]
public class TaskBreakerData : MongoDbData
{
    public float time;
    public float deltaStart;
    public float deltaStop;
    public float waitTime;

    public static TaskBreakerData GetDefault(string scene)
    {
        return new TaskBreakerData()
        {
            _id = "custom_" + scene + "_breaker",
            version = 0,
            waitTime = 5f,
            time = 20f,
            deltaStop = 500f,
            deltaStart = 0.5f
        };
    }

    [JsonIgnore]
    public bool IsValid
    {
        get
        {
            // deltaStop must exceed deltaStart; the defaults pass: 20 > 0, 5 >= 0, 0.5 > 0 and 500
            // > 0.5.
            return time > 0 && waitTime >= 0 && deltaStart > 0 && deltaStop > 0 && deltaStop > deltaStart;
        }
    }
}
