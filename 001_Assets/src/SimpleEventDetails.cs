/*
 * Base for event details serialized with JsonUtility. It records its creation time and stores a
 * duration in seconds, measured from that time unless a value is passed in.
 */
using System;
using UnityEngine;

/// <summary>
/// Базовый класс для создания деталей события
/// </summary>
[Serializable]
public class SimpleEventDetails
{
    [SerializeField] internal Single duration = 0;
    [SerializeField] internal Boolean unsuccessful = false;

    protected DateTime _startTime;
    public SimpleEventDetails()
    {
        _startTime = DateTime.Now;
    }
    public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }

    protected void SetDuration(Single _duration)
    {
        // NaN marks "no duration given". Example: started at 10:00:00 and finished at 10:00:05
        // with no argument gives 5; passing 2.5 stores 2.5 as is.
        duration = Single.IsNaN(_duration) ? (Single)(DateTime.Now.Subtract(_startTime).TotalSeconds) : _duration;
    }

    public virtual String Json
    {
        get
        {
            return JsonUtility.ToJson(this);
        }
    }

    protected virtual String Finilize(Single _duration = Single.NaN)
    {
        SetDuration(_duration);
        return Json;
    }

    /// <summary>
    /// Sets the duration the same way as Finilize but returns this object instead of its JSON.
    /// </summary>
    public SimpleEventDetails GetFinal(Single _duration = Single.NaN)
    {
        SetDuration(_duration);
        return this;
    }
}
