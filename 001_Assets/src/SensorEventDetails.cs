/*
 * Collects sensor occasions for one auto-committing event. An occasion that equals the previous
 * field is skipped. Adding finalizes the detail once 1200 seconds have passed since the start time
 * or the list reaches MAX_OCCASIONS.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SensorEventDetails : AutoCommitDetails
{
    private SensorOccasion previous;
    [SerializeField] internal List<SensorOccasion> occasions = new List<SensorOccasion>();

    public SensorEventDetails(UserEventType.EventType type, String o) : base(type, o)
    {
    }

    public void AddOccasion(SensorOccasion o)
    {
        if (o.Equals(previous))
            return;

        occasions.Add(o);
        // The occasion is added before the check. Example: with a start time of 10:00:00, an
        // occasion added at 10:20:01 is stored and then triggers Finilize.
        if (DateTime.Now.CompareTo(_startTime.AddSeconds(1200)) > 0 || occasions.Count >= MAX_OCCASIONS)
            Finilize();
    }

    public override string Json
    {
        get
        {
            return JsonUtility.ToJson(this);
        }
    }

    /// <summary>
    /// The base state is reset first, then the collected occasions are dropped.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        occasions.Clear();
    }
}

[Serializable]
public class SensorOccasion : Occasion
{
    public enum Type
    {
        Connected,
        StartReading,
        StopReading,
        Error,
    }

    [SerializeField] internal String sensor;
    [SerializeField] internal string error;

    public SensorOccasion(String sensor)
    {
        this.sensor = sensor;
    }

    /// <summary>
    /// The base stores the occasion type as the enum name, for example "StartReading".
    /// </summary>
    public SensorOccasion(Type type, String sensor) : base(type.ToString())
    {
        this.sensor = sensor;
    }

    public SensorOccasion(Type type, SensorType sensor) : base(type.ToString())
    {
        this.sensor = sensor.ToString();
    }

    public SensorOccasion(Type type, SensorType sensor, String error) : base(type.ToString())
    {
        this.sensor = sensor.ToString();
        this.error = error;
    }
}
