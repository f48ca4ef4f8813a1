/*
 * Loads a recorded time series from a TextAsset as JSON at Start. It serves the series as value
 * lists shaped by the emulator slider. Save does nothing, so the data always comes from the asset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class TimeSeriesValue : MongoDbData
{
    [Serializable]
    public struct TimeValue
    {
        [SerializeField] public double time;
        [SerializeField] public double value;
    }
    
    [SerializeField] internal List<TimeValue> values;
}

public class TimeValueRepository : Persistable
{
    [SerializeField] private TextAsset _textAsset;
    private double avverage;
    private TimeSeriesValue _persistentData;
    /// <summary>
    /// Call counter for GetSoundValues; its parity picks the output order.
    /// </summary>
    private int count = 0;

    public override TextAsset TextAsset => _textAsset;

    public override void SetJson()
    {
        _json = JsonUtility.ToJson(_persistentData);
    }

    public override MongoDbData PersistentData => _persistentData;
    public override string Url => null;
    public override string Path => null;

    public override void Parse(string json)
    {
        base.Parse(json);
        _persistentData = JsonUtility.FromJson<TimeSeriesValue>(json);

        // Needs at least one sample, because Aggregate without a seed throws on an empty sequence.
        avverage = _persistentData.values.Select(tv => tv.value).Aggregate((val1, val2) => val1 + val2)
            / _persistentData.values.Count;
    }

    public List<double> Values => _persistentData != null
        ? _persistentData.values.Select(tv => tv.value).Reverse().ToList()
        : new List<double>();

    public List<double> GetSoundValues()
    {
        if (_persistentData != null)
        {
            // The first call (count 0) returns the series reversed, the second returns it in
            // recorded order, and so on alternately.
            return count++ % 2 != 0
                ? _persistentData.values.Select(tv => Scale(tv.value)).ToList()
                : _persistentData.values.Select(tv => Scale(tv.value)).Reverse().ToList();
        }
        return new List<double>();
    }

    public List<double> GetPulseValues()
    {
        if (_persistentData != null)
        {
            return _persistentData.values.Select(tv => DropLow(tv.value)).ToList();
        }

        return new List<double>();
    }

    private double DropLow(double value)
    {
        if (value < PulsEdge)
            return 0;
        return value;
    }

    private double Scale(double value)
    {   
        // Stretches a sample's distance from the mean. Example: mean 10, sample 12, KS 6 gives 10
        // + 2·6 = 22.
        return (avverage + (value - avverage) * KS);
    }

    /// <summary>
    /// A slider value below 1 makes the edge infinite, so every pulse sample becomes 0; a slider
    /// value of 50 gives an edge of 60.
    /// </summary>
    public double PulsEdge => SensorEmulatorController.Instance.Value < 1
        ? Double.MaxValue
        : 3000 / SensorEmulatorController.Instance.Value;

    public double KS => 12 * SensorEmulatorController.Instance.Value;

    /// <summary>
    /// Time of the first recorded sample, or 0 when nothing has been loaded.
    /// </summary>
    public double LastTime => _persistentData?.values[0].time ?? 0;

    void Start() => Load();

    public override void Load() => Parse(TextAsset.text);

    public override void Save()
    {
        
    }
}
