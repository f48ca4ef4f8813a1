/*
 * Builds a tree of user event records for upload. Each record stores its type, target, serialized
 * details, local start and end times, and the product, server and app version. Add files incoming
 * records under the currently open In record, recursing through nested open records. As a result,
 * a matching In and Out pair collapses into one Used record that holds everything logged between
 * them. TryFindEvent searches the tree depth first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventRecord : MongoDbData
{
    [SerializeField]
    private string startTime;
    [SerializeField]
    private string endTime;
    
    [SerializeField]
    private string type = null;
    /// <summary>
    /// The enum copy of type; the Type setter keeps both in step, and only the string is
    /// serialized.
    /// </summary>
    UserEventType.EventType _type;

    [SerializeField]
    private string target = null;
    
    [SerializeField]
    private string details;
    
    [SerializeField]
    private string product;
    
    [SerializeField]
    private string server;

    [SerializeField]
    private string appVersion;

    [SerializeField] 
    private List<EventRecord> events = new List<EventRecord>();

    /// <summary>
    /// The open In record at this level; later records are routed into it until its Out arrives.
    /// </summary>
    private EventRecord _current = null;
    private Dictionary<string, EventRecord> _targets = new Dictionary<string, EventRecord>();

    public string Target => target;

    public string Details => details;

    public string TypeString => type;
    
    public UserEventType.EventType Type 
    {
        get { return _type;  } 
        set
        {
            _type = value;
            type = _type.ToString();
        }
    }

    public bool TryFindEvent(UserEventType.EventType type, string target, out EventRecord eventRecord)
    {
        return (eventRecord = TryFindEventRecursive(type, target)) != null;
    }

    /// <summary>
    /// Pre-order search: checks this record, then each child subtree in list order, and returns the
    /// first match or null.
    /// </summary>
    private EventRecord TryFindEventRecursive(UserEventType.EventType type, string target)
    {
        if (this.target == target && Type == type)
        {
            return this;
        }
        for (int i = 0; i < events.Count; i++)
        {
            EventRecord eventRecord = null;
            if ((eventRecord = events[i].TryFindEventRecursive(type, target)) != null)
            {
                return eventRecord;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Details with a positive duration back-date the record: endTime becomes now and startTime
    /// becomes now minus the duration, so 90 seconds starts 90 seconds earlier, with fractions
    /// dropped by the format. Otherwise only startTime is set.
    /// </summary>
    public EventRecord(UserEventType.EventType type, string target, SimpleEventDetails details = null)
    {
        _id = Authorization.AuthorizationController.HardwareId;
        server = Statistics.statistics.BASE_URL;
        Type = type;
        this.target = target;
        this.details = details != null ? details.Json : null;
        if (details != null && details.duration > 0)
        {
            endTime = Now;
            startTime = NowMinsusSeconds(details.duration);
        }
        else
        {
            startTime = Now;
        }

        product = VersionController.Instance.DescribeProduct();
        appVersion = Statistics.statistics.AppVersion.ToString();
    }
    
    string NowMinsusSeconds(float duration)
    {
        DateTime now = DateTime.Now;
        now = now.AddSeconds(-duration);
        return now.ToString("yyyy-MM-ddTHH:mm:ss");
    }

    string Now
    {
        get => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
    }
    
    public void SetEndTime()
    {
        endTime = Now;
    }
    
    /// <summary>
    /// Example: In A, In B, Out B, Out A. A becomes current here, In B is passed to A and becomes
    /// A's current, Out B reaches A and closes B as Used, and Out A closes A, which now holds B.
    /// </summary>
    public void Add(EventRecord record)
    {
        switch (record._type)
        {
            case UserEventType.EventType.In:
                if (_current != null)
                {
                    _current.Add(record);
                    break;
                }
                _current = record;
                events.Add(record);
                // Dictionary.Add throws if this target is already indexed or is null.
                _targets.Add(record.target, record);
                break;
            case UserEventType.EventType.Out:
                if (_current == null)
                {
                    if (_targets.ContainsKey(record.target))
                    {
                        _targets[record.target].Type = UserEventType.EventType.Used;
                        _targets.Remove(record.target);
                    }
                    else
                    {
                        events.Add(record);
                    }
                }
                else
                {
                    if (_current.target == record.target)
                    {
                        _current.Type = UserEventType.EventType.Used;
                        _current.endTime = Now;
                        _targets.Remove(record.target);
                        // The Out record itself is not stored; only its details, when present,
                        // replace those of the opened record.
                        if (record.details != null)
                        {
                            _current.details = record.details;
                        }
                        _current = null;
                    }
                    else
                    {
                        _current.Add(record);
                    }
                }
                break;
            default:
                if (_current != null)
                {
                    _current.Add(record);
                }
                else
                {
                    events.Add(record);
                }
                break;
        }
    }
}
