/*
 * Event details that hand themselves to EventProcessor each time they are finalized and then
 * restart their timer, so one instance can report several events in turn. Subclasses set _type
 * before finalizing to choose which event is recorded.
 */
using System;
using UnityEngine;

[Serializable]
public class AutoCommitDetails : SimpleEventDetails
{
    protected UserEventType.EventType _type;
    private string _object;
    
    protected const float MAX_WATCH_TIME = 20 * 60;
    protected const int MAX_OCCASIONS = 500;

    public AutoCommitDetails(UserEventType.EventType type, string o)
    {
        _type = type;
        _object = o;
    }

    private void Commit()
    {
        EventProcessor.Instance.AddEvent(_type, _object, this);
    }
    
    protected virtual void Reset()
    {
        _startTime = DateTime.Now;
    }
    
    public override string Json
    {
        get => JsonUtility.ToJson(this);
    }
    
    /// <summary>
    /// The order matters: the base result is produced first, the commit reads the current _type,
    /// and only then is the start time reset.
    /// </summary>
    protected override string Finilize(float _duration = float.NaN)
    {
        var result = base.Finilize(_duration);
        Commit();
        Reset();
        return result;
    }
}
